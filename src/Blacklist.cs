/*
 * Holds, for each machine, a list of feature names that may not be played, loaded from a remote
 * config file. A coroutine runner calls LoadFromWeb, which downloads the file under the remote
 * base path and passes the parsed dictionary to PopulateExclusionDict. CanPlayFeature then checks
 * queries against the static map. Until data has loaded, or whenever the map is empty, every
 * feature is allowed. BlacklistFeature supplies the feature-name strings that the lists are
 * matched against.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

public class Blacklist
{
    private static Blacklist instance;

	/// <summary>
	/// Static map from machine name to its excluded feature names. An empty map means nothing is
	/// blocked.
	/// </summary>
	private static Dictionary<string, List<object>> machineToFeatureExclusionDict;
    
    public const string FileName = "MachineFeatureBlacklist.txt";

    public Blacklist()
	{
		machineToFeatureExclusionDict = new Dictionary<string, List<object>>();
    }

    public static Blacklist Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Blacklist();
            }
            return instance;
        }
    }

    public IEnumerator LoadFromWeb()
    {
        // Prevent load from web running multiple times
        if (machineToFeatureExclusionDict.Count == 0)
        {
            string remotePath = PlatformConstants.REMOTE_BASE +
            "/Blacklist/" + Blacklist.FileName;

            using (UnityWebRequest remoteFile = UnityWebRequest.Get(remotePath))
            {
                yield return remoteFile.SendWebRequest();

                // If the response does not parse to a dictionary, nothing is stored and the map
                // stays empty, so a later call will request the file again.
                Dictionary<string, object> onWebConfigObject = Util.LoadDeserializedConfigObjectFromWeb(remoteFile, string.Empty);

                if (onWebConfigObject != null)
                {
                    try
                    {
                        PopulateExclusionDict(onWebConfigObject);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError("Failed to populate Blacklist data: " + e.Message);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Expects a "Machines" list whose entries each carry "Name" and "FeaturesToExclude". A later
    /// entry with the same name overwrites an earlier one, and a missing "Machines" key leaves the
    /// map untouched.
    /// </summary>
    public void PopulateExclusionDict(Dictionary<string, object> exclusionList)
	{
        if (!exclusionList.ContainsKey("Machines"))
        {
            return;
        }

        List<object> machineInfoList = exclusionList["Machines"] as List<object>;

        if (machineInfoList != null)
		{
			foreach (object machineInfo in machineInfoList)
			{
				Dictionary<string, object> machineDict = machineInfo as Dictionary<string, object>;

                List<object> featureToExcludeList = machineDict["FeaturesToExclude"] as List<object>;

                machineToFeatureExclusionDict[(string)machineDict["Name"].ToString()] = featureToExcludeList;
			}
		}
	}
    
    public bool CanPlayFeature(string machineName, string featureName)
	{
        if (machineToFeatureExclusionDict.Count == 0)
        {
            return true;
        }
        
        List<object> featureToExcludeList = new List<object>();

        if (machineToFeatureExclusionDict != null && machineToFeatureExclusionDict.ContainsKey(machineName))
        {
            featureToExcludeList = machineToFeatureExclusionDict[machineName];

            // Matching uses List.Contains on the stored objects, so featureName must equal a
            // stored string. For example, "HotSeat" checked against a list holding "HotSeat"
            // returns false.
            return !featureToExcludeList.Contains(featureName);
        }

        return true;
        
    }
}

public static class BlacklistFeature
{
	public static string FreePlay
	{
		get
		{
			return "FreePlay";
		}
	}

	public static string HotSeat
	{
		get
		{
			return "HotSeat";
		}
	}
}
