/*
 * Loads a versioned config that is shared across app versions and hands its Zendesk and Whitelists
 * sections to their managers. LoadFromDisk chooses between the config bundled with the app and a
 * copy saved on disk. LoadFromWeb is a coroutine that downloads a config and, when the download
 * applies, replaces the saved copy with it. Both methods record in static fields where the active
 * config came from and its version. LoadFromWeb only applies a download whose version is above the
 * recorded one, so the order in which the two are called matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class CrossVersionConfigManager
{   
    public const string CONFIG_VERSION = "V_2.0";
    public const string CONFIG_NAME = "CrossVersionConfig.txt";
    public const string CONFIG_NAME_TEMP = "CrossVersionConfigTemp.txt";
    public bool CrossVersionConfigLoaded = false;
    public static string CROSS_VERSION_CONFIG_LOADED_FROM;
    /// <summary>
    /// This starts at 0 until a load sets it, so if LoadFromWeb runs before LoadFromDisk, any
    /// download with a positive version applies.
    /// </summary>
    public static int CROSS_VERSION_CONFIG_VERSION;

    protected static CrossVersionConfigManager instance = null;

    // Tier Spots
    public Dictionary<int, int> TierSpots;

    #region Singleton
    /// <summary>
    /// Instance
    /// </summary>
    /// <value>The instance.</value>
    public static CrossVersionConfigManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new CrossVersionConfigManager();
            }
            return CrossVersionConfigManager.instance;
        }
    }
    #endregion
    
    public IEnumerator LoadFromWeb()
    {
        // Seconds since the Unix epoch, sent as the t query value so that each request URL
        // differs.
        int timestamp = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        string configpath = PlatformConstants.REMOTE_GAME_BASE + "/Content/CrossVersionConfig/" + CONFIG_VERSION + "/" + CONFIG_NAME + "?t=" + timestamp;
        
        using (UnityWebRequest www = UnityWebRequest.Get(configpath)) {
            yield return www.Send();

            try
            {
                Dictionary<string, object> config = Util.LoadDeserializedConfigObjectFromWeb(www, CONFIG_NAME_TEMP);
                // A null result, or a version not strictly above the recorded one, leaves the
                // active config and the saved file as they are.
                if (config != null && Util.GetVersionFromObject(config) > CROSS_VERSION_CONFIG_VERSION)
                {
                    this.ParseConfig(config);
                    CROSS_VERSION_CONFIG_LOADED_FROM = "Web";
                    CROSS_VERSION_CONFIG_VERSION = Util.GetVersionFromObject(config);
                    // The saved file is deleted first because File.Move throws when the
                    // destination already exists.
                    if (File.Exists(Application.persistentDataPath + "/" + CONFIG_NAME))
                    {
                        File.Delete(Application.persistentDataPath + "/" + CONFIG_NAME);
                    }
                    // Move the file 
                    File.Move(Application.persistentDataPath + "/" + CONFIG_NAME_TEMP, Application.persistentDataPath + "/" + CONFIG_NAME);
                }
            }
            catch (Exception e)
            {
                // Any exception is only logged, including one from the file swap after the config
                // has already been parsed and recorded, and the coroutine then ends normally.
                Debug.LogError("CrossVersionConfigManager.cs LoadFromWeb: " + e.Message);
            }
        }
    }

    public void LoadFromDisk()
    {
        // Start default
        Dictionary<string, object> configFromApp = Util.LoadDeserializedConfigObjectFromApp("CrossVersionConfig");

        // Attempt Disk
        Dictionary<string, object> configFromDisk = Util.LoadDeserializedConfigObjectFromDisk(CONFIG_NAME);
        // The disk copy wins only when it exists and Util.IsNewerVersionThan reports it newer than
        // the bundled one. If both are null, nothing is parsed and the static fields keep their
        // values.
        if (configFromDisk != null && Util.IsNewerVersionThan(configFromDisk, configFromApp))
        {
            this.ParseConfig(configFromDisk);
            CROSS_VERSION_CONFIG_LOADED_FROM = "Disk";
            CROSS_VERSION_CONFIG_VERSION = Util.GetVersionFromObject(configFromDisk);
        }
        else if (configFromApp != null)
        {
            this.ParseConfig(configFromApp);
            CROSS_VERSION_CONFIG_LOADED_FROM = "App";
            CROSS_VERSION_CONFIG_VERSION = Util.GetVersionFromObject(configFromApp);
        }
    }

    /// <summary>
    /// Each section is optional, so a missing key is skipped. A value of the wrong type reaches the
    /// manager as null through the as cast.
    /// </summary>
    private void ParseConfig(Dictionary<string, object> config)
    {
        // Zendesk
        if (config.ContainsKey("Zendesk"))
        {
            ZendeskManager.Instance.ParseConfig(config["Zendesk"] as Dictionary<string, object>);
        }
        
        // Whitelists
        if (config.ContainsKey("Whitelists"))
        {
            WhitelistManager.Instance.ParseCrossVersionWhitelists(config["Whitelists"] as List<object>);
        }
    }
}
