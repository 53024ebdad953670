/*
 * Init step that loads the game config into GameConfig.Instance, preferring a copy on disk in
 * persistentDataPath over the asset in Resources. The disk copy is used only when it reads without
 * throwing, neither version is a corruption marker, and its version is strictly higher. Otherwise
 * the app asset is loaded. Corrupt or unreadable configs are logged to StatsManager with the game
 * version and app prefix.
 */
using UnityEngine;
using System.Collections;
using Engine;
using System.IO;
using System;
using System.Collections.Generic;

public class LoadGameConfig : IInitStep{
    static string RESOURCE_NAME = "Game";

    private string filename;


    public LoadGameConfig(string filename) {
        this.filename = filename;

    }

    public string GetName() {
        return "LoadGameConfig";
    }

    public IEnumerator Execute()
    {
        if(!TryLoadGameConfigFromDisk())
        {
            LoadGameConfigFromApp();
        }

        yield return null;
    }

    private bool TryLoadGameConfigFromDisk() {
        // Try and load config from external sources
        // if it is newer, then use that
        try {
            if(File.Exists(PathToDiskConfig())) {
                byte[] configBytes = File.ReadAllBytes(PathToDiskConfig());
                if(IsDiskConfigNewerThanAppConfig(configBytes)) {
                    LoadGameConfigFromDisk(configBytes);
                    return true;
                }
            }
        } catch (Exception e) {
            StatsManager.Instance.LogEvent("DiskConfigCorrupted", new Dictionary<string, object>{ {"AppVersion", PlatformConstants.GAME_VERSION}, {"App", PlatformConstants.APP_PREFIX } });
            Debug.LogError("Error in Game.bytes: "+e.Message);
        }
        
        return false;

    }

    private string PathToDiskConfig() {
        return Application.persistentDataPath + "/" + filename;
    }

    private bool IsDiskConfigNewerThanAppConfig(byte[] configBytes) {
        TextAsset textAsset = Resources.Load(RESOURCE_NAME) as TextAsset;
        using (MemoryStream m = new MemoryStream(configBytes))
            using (MemoryStream appConfigStream = new MemoryStream(textAsset.bytes))
            {

            int diskVersion = GameConfig.FindVersionNumber(m);
            int appVersion = GameConfig.FindVersionNumber(appConfigStream);

            // Both the CONFIG_FILE_VERSION_CORRUPTED marker and -1 count as unreadable; either one
            // on the disk side keeps the app config.
            if(diskVersion == GameConfig.CONFIG_FILE_VERSION_CORRUPTED || diskVersion == -1) {
                StatsManager.Instance.LogEvent("DiskConfigCorrupted", new Dictionary<string, object>{ {"AppVersion", PlatformConstants.GAME_VERSION}, {"App", PlatformConstants.APP_PREFIX } });
                return false;
            }
            
            // An unreadable app version also rejects the disk copy, so Execute loads the app asset
            // anyway.
            if(appVersion == GameConfig.CONFIG_FILE_VERSION_CORRUPTED || appVersion == -1) {
                StatsManager.Instance.LogEvent("AppConfigCorrupted",new Dictionary<string, object>{{"AppVersion", PlatformConstants.GAME_VERSION}, {"App", PlatformConstants.APP_PREFIX} } );
                return false;
            }

            // Example: disk 7 against app 5 picks disk; disk 5 against app 5 picks app.
            return diskVersion > appVersion;
        };
    }

    private void LoadGameConfigFromDisk(byte[] configBytes) {
        using (MemoryStream s = new MemoryStream(configBytes)) {
            LoadGameConfigFromSourceStream("Disk",s);
        }
    }

    private void LoadGameConfigFromApp() {
        TextAsset textAsset = Resources.Load(RESOURCE_NAME) as TextAsset;
        // Create a new config manager
        using (MemoryStream s = new MemoryStream(textAsset.bytes)) {
            LoadGameConfigFromSourceStream("App",s);
        }
    }

    private void LoadGameConfigFromSourceStream(string source, Stream s) {
        GameConfig.Instance.LoadConfig(s);
        // Records whether the loaded config came from "Disk" or "App".
        GameConfig.GAME_CONFIG_LOADED_FROM = source;
        GameConfig.GAME_CONFIG_VERSION = GameConfig.FindVersionNumber(s);
    }
}
