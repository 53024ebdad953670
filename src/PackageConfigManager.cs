/*
 * Loads extra purchase package definitions from a versioned config and registers them with the
 * purchase system. One lazily created instance holds the loaded version. LoadFromDisk picks the
 * saved copy when it is newer than the build's bundled copy, or the bundled one otherwise. The
 * LoadFromWeb coroutine applies the remote file only when its version exceeds the one already
 * parsed. Parsing records the version, adds each named package to PurchaseUtils.PackageDataObjects
 * and then initialises the purchase manager's packages.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

public class PackageConfigManager
{
    /// <summary>
    /// This starts at 0, so when LoadFromWeb runs before any load, every web config with a positive
    /// version is accepted.
    /// </summary>
    public int CONFIG_VERSION = 0;
    public const string CONFIG_FILE_NAME = "PackagesConfig.txt";
    public const string CONFIG_FILE_NAME_TEMP = "PackagesConfigTemp.txt";
    public static string PACKAGES_CONFIG_KEY = "PackagesConfig";

    protected static PackageConfigManager instance;

    public bool ConfigLoaded = false;
    public static string LOADED_FROM;

    private readonly RemoteAssetManager AssetManager = new RemoteAssetManager();

    public PackageConfigManager()
    {
    }

    public static PackageConfigManager Instance
    {
        get
        {
            return instance ?? (instance = new PackageConfigManager());
        }
    }

    public IEnumerator LoadFromWeb()
    {
        //deserialize the byte [] from the asset manager
        int timestamp = (int)(DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds;
        // The seconds-since-1970 query value makes each request URL unique, so no cached copy is
        // served.
        var remotePath = PlatformConstants.REMOTE_GAME_BASE + "/Config/" + CONFIG_FILE_NAME + "?t=" + timestamp.ToString();

        using (UnityWebRequest remoteFile = UnityWebRequest.Get(remotePath))
        {
            yield return remoteFile.Send();

            Dictionary<string, object> onWebConfigObject = Util.LoadDeserializedConfigObjectFromWeb(remoteFile, CONFIG_FILE_NAME_TEMP);
            if (onWebConfigObject != null && Util.GetVersionFromObject(onWebConfigObject) > CONFIG_VERSION)
            {
                if (onWebConfigObject.ContainsKey(PACKAGES_CONFIG_KEY))
                {
                    ConfigLoaded = true;
                    LOADED_FROM = "Web";
                    ParseResult(onWebConfigObject);
                }
                // The download is only promoted to the saved file when its version is newer. This
                // happens even when the packages key is absent, which LoadFromDisk then ignores.
                if (System.IO.File.Exists(Application.persistentDataPath + "/" + CONFIG_FILE_NAME))
                    System.IO.File.Delete(Application.persistentDataPath + "/" + CONFIG_FILE_NAME);


                System.IO.File.Move(Application.persistentDataPath + "/" + CONFIG_FILE_NAME_TEMP, Application.persistentDataPath + "/" + CONFIG_FILE_NAME);
            }
        }
    }

    public void LoadFromDisk()
    {
        //deserialize the byte [] from the asset manager
        Dictionary<string, object> build = Util.LoadDeserializedConfigObjectFromApp(CONFIG_FILE_NAME.Split('.')[0]);
        Dictionary<string, object> saved = Util.LoadDeserializedConfigObjectFromDisk(CONFIG_FILE_NAME);

        // If the saved copy is newer but lacks the packages key, nothing loads, because the
        // bundled copy is then not used as a fallback.
        if (saved != null && Util.IsNewerVersionThan(saved, build))
        {
            if (saved.ContainsKey(PACKAGES_CONFIG_KEY))
            {
                LOADED_FROM = "Disk";
                ParseResult(saved);
                return;
            }
        }
        else if (build != null && build.ContainsKey(PACKAGES_CONFIG_KEY))
        {
            LOADED_FROM = "App";
            ParseResult(build);
        }
    }

    private void ParseResult(Dictionary<string, object> onWebConfigObject)
    {
        if (onWebConfigObject.ContainsKey(PACKAGES_CONFIG_KEY))
        {
            Dictionary<string, object> purchaseConfig = null;
            // The version is recorded before the packages are parsed, so later web loads compare
            // against it.
            CONFIG_VERSION = Util.GetVersionFromObject(onWebConfigObject);
            purchaseConfig = onWebConfigObject[PACKAGES_CONFIG_KEY] as Dictionary<string, object>;

            ParsePackages(purchaseConfig);
        }
    }

    private void ParsePackages(Dictionary<string, object> purchaseConfig)
    {
        if (purchaseConfig.ContainsKey("AdditionalPackages"))
        {
            List<object> addPacks = purchaseConfig["AdditionalPackages"] as List<object>;

            // Entries that are not dictionaries, or whose Name is not a string, are skipped.
            foreach (object o in addPacks)
            {
                Dictionary<string, object> package = o as Dictionary<string, object>;
                if (package == null)
                    continue;

                string name = package["Name"] as string;

                if (name == null)
                    continue;

                PurchasePackageDataObject dataObject = new PurchasePackageDataObject(package);
                PurchaseUtils.PackageDataObjects.Add(name, dataObject);
            }

            // InitPackages runs once after all entries are added, and only when the
            // AdditionalPackages key is present.
            PlatformConstants.PurchaseManager.InitPackages();
        }
    }
}
