/*
 * A component that survives scene loads. It fetches a newer game configuration file at most once
 * per session and answers questions about the machine bundles listed in
 * ConfigManager.Instance.Bundles. Bundle URLs and versions come from each BundleDescription, so
 * the cache lookups here use the same URL and version that SlotLoader requests.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using System.IO;
using UnityEngine.Networking;
using Engine;

public class AssetBundleManager : MonoBehaviour {
    private readonly string platformFolder;
    /// <summary>
    /// Keyed by bundle description; GetProgress reads download progress from it.
    /// </summary>
    private readonly Dictionary<BundleDescription, WWW> CurrentDownloads;

    private static AssetBundleManager instance = null;
    public bool PromotedDownloadFailure;
    bool attemptedDownloadThisSession;

    private AssetBundleManager() {
        this.platformFolder = "Android/";
        this.PromotedDownloadFailure = false;
        this.CurrentDownloads = new Dictionary<BundleDescription, WWW>();
    }

    /// <summary>
    /// Returns the stored instance if there is one. Otherwise it uses an existing one in the scene,
    /// and failing that it creates a new GameObject carrying the component.
    /// </summary>
    public static AssetBundleManager Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType(typeof(AssetBundleManager)) as AssetBundleManager
                         ?? new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
            }
            return instance;
        }
    }

    private void Awake() {
        // Keeps the manager and its running coroutines alive across scene changes.
        DontDestroyOnLoad(gameObject);
    }

    private void Start() {
        DontDestroyOnLoad(gameObject);
    }

	public event Action OnLoadError;

    public void DownloadNewData() {
        StartCoroutine(this.DownloadNewGameDataAndLobbyCards());
    }

    public IEnumerator DownloadNewGameDataAndLobbyCards() {
        if (Application.internetReachability != NetworkReachability.NotReachable && !this.attemptedDownloadThisSession) {
            // Set before the request goes out, so a failed download is not tried again in the same
            // session. While offline the flag stays false, which leaves room for a later attempt.
            this.attemptedDownloadThisSession = true;
            using (UnityWebRequest gamewww = UnityWebRequest.Get(PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/Game.bytes")) {
                yield return gamewww.Send();

                if (gamewww.IsSuccessfulRequest()) {
                    Stream webGameStream = new MemoryStream(gamewww.downloadHandler.data);
                    Debug.Log("Game file loaded from Net");
                    try {
                        GameConfigTracker tracker = GameObject.Find("GameConfigTracker").GetComponent<GameConfigTracker>();
                        // The downloaded bytes are checked before anything is written. A corrupted
                        // marker or -1 rejects the file and leaves the copy on disk untouched.
                        int webVersion = GameConfig.FindVersionNumber(webGameStream);

                        if (webVersion == GameConfig.CONFIG_FILE_VERSION_CORRUPTED || webVersion == -1) {
                            StatsManager.Instance.LogEvent("WebConfigCorrupted", new Dictionary<string, object>() { { "AppVersion", PlatformConstants.GAME_VERSION }, { "App", PlatformConstants.APP_PREFIX } });
                            Debug.LogError("Error in Game.bytes: corrupted");
                        }
                        else {
                            // Saves the raw bytes in persistent storage under PreLobbyLogic's game
                            // file name, replacing any earlier copy.
                            tracker.addExtraInfo("Found web version: " + webVersion);
                            // Store web game data
                            File.WriteAllBytes(Application.persistentDataPath + "/" + PreLobbyLogic.DISK_GAME_BYTES_NAME, gamewww.downloadHandler.data);
                        }
                    } catch (Exception e) {
                        // Any exception, including a missing GameConfigTracker object, is logged
                        // and swallowed, so the coroutine always ends normally.
                        Debug.LogError("Error in Game.bytes: " + e.Message);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True only when the bundle is listed in the config and that exact version is in Unity's
    /// cache.
    /// </summary>
    public bool IsMachineLoaded(string name) {
        BundleDescription bundle = ConfigManager.Instance.Bundles.Find(b => b.Name == name);
        if (bundle != null) {
            string bundleName = GetBundleUrl(bundle);
            return Caching.IsVersionCached(bundleName, bundle.Version);
        }
        return false;
    }

    public float GetProgress(string name) {
        foreach (BundleDescription b in this.CurrentDownloads.Keys) {
            if (b.Name == name) {
                // The first key with a matching name wins; if nothing matches, the result is 0.
                return this.CurrentDownloads[b].progress;
            }
        }
        return 0;
    }

    public static string GetBundleUrl(BundleDescription bundle) {
        // The platform folder and version segments are passed with trailing slashes.
        return bundle.GetURL("Android/", PlatformConstants.GAME_VERSION + "/");
    }

    public static string GetMachineBundleUrl(string machineName) {
        BundleDescription bundle = ConfigManager.Instance.Bundles.Find(b => b.Name == machineName);
        if (bundle == null) {
            Debug.LogError("Couldnt find bundle description for slot " + machineName);
            // Callers receive null for a machine that has no bundle description.
            return null;
        }
        return GetBundleUrl(bundle);
    }

    public static uint GetMachineBundleVersion(string machineName) {
        BundleDescription bundle = ConfigManager.Instance.Bundles.Find(b => b.Name == machineName);
        if (bundle == null) {
            Debug.LogError("Couldnt find bundle description for slot " + machineName);
            // An unknown machine falls back to version 1 instead of failing.
            return 1;
        }
        return (uint)bundle.Version;
    }
}
