/*
 * Init step that chooses the bundle config. It uses the copy on disk in persistentDataPath when
 * that copy's version is higher than the one in Resources, and the bundled asset otherwise. The
 * parsed BundleConfig goes onto the user, and its source is recorded in
 * PreLobbyLogic.CONFIG_LOADED_FROM. Execute first records "App", then runs the disk check as a
 * coroutine on unityRunner and waits for it. It falls back to the bundled asset only when
 * loadedFromRemote is still false.
 */
using UnityEngine;
using System.Collections;
using Engine;
using System.IO;

public class LoadBundleConfig : IInitStep{
    static string RESOURCE_NAME = "Bundles";

    private MonoBehaviour unityRunner;
    private string filename;
    /// <summary>
    /// True only after the disk copy has been parsed and stored on the user.
    /// </summary>
    private bool loadedFromRemote = false;

    public LoadBundleConfig(MonoBehaviour unityRunner, string filename) {
        this.unityRunner = unityRunner;
        this.filename = filename;
    }

    public string GetName() {
        return "LoadBundleConfig";
    }

    public IEnumerator Execute() {
        SetConfigLoadedFrom("App");
        yield return unityRunner.StartCoroutine(TryLoadBundleConfigFromExternal());
        Debug.Log("Bundles loaded from remote: "+loadedFromRemote);
        if (!loadedFromRemote) {
            LoadBundleConfigFromApp();
        }

        yield return null;
    }

    private IEnumerator TryLoadBundleConfigFromExternal() {
        // Try and load config from external sources
        // if it is newer, then use that
        if(File.Exists(PathToDiskConfig())) {
            // Reading the whole file into memory lets the same bytes serve both the version check
            // and the load.
            byte[] configBytes = File.ReadAllBytes(PathToDiskConfig());
            // Example: disk version 12 against app version 10 loads the disk file. 10 against 10
            // keeps the app copy, since only a strictly higher number wins.
            if(IsDiskConfigNewerThanAppConfig(configBytes)) {
                LoadBundleConfigFromDisk(configBytes);
                loadedFromRemote = true;
            }
        }
        yield return null;

    }

    private string PathToDiskConfig() {
        return Application.persistentDataPath + "/" + filename;
    }

    private bool IsDiskConfigNewerThanAppConfig(byte[] configBytes) {
        TextAsset textAsset = Resources.Load(RESOURCE_NAME) as TextAsset;

        using (MemoryStream m = new MemoryStream(configBytes))
            using (MemoryStream appConfigStream = new MemoryStream(textAsset.bytes))
            {

            int diskVersion = BundleConfig.FindVersionNumber(m);
            int appVersion = BundleConfig.FindVersionNumber(appConfigStream);

            return diskVersion > appVersion;
        };
    }

    private void LoadBundleConfigFromDisk(byte[] configBytes) {
        using (MemoryStream s = new MemoryStream(configBytes)) {
            LoadBundleFromSourceStream("Disk",s);
        }
    }

    private void LoadBundleConfigFromApp() {
        TextAsset textAsset = Resources.Load(RESOURCE_NAME) as TextAsset;
        // Create a new config manager
        using (MemoryStream s = new MemoryStream(textAsset.bytes)) {
            LoadBundleFromSourceStream("App",s);
        }
    }

    private void LoadBundleFromSourceStream(string source, Stream s) {
        BundleConfig bundleConfig = new BundleConfig(s);
        UserManager.Instance.User.LastBundleConfig = bundleConfig;
        // Overwrites the "App" value recorded at the start of Execute when the disk copy is
        // loaded.
        SetConfigLoadedFrom(source);
        Debug.Log("Bundle loaded locally from app");
    }

    private void SetConfigLoadedFrom(string source) {
        PreLobbyLogic.CONFIG_LOADED_FROM = source;
    }
}
