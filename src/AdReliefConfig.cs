/*
 * Builds a map from ad unit id to relief time: each entry of the "ReliefTimes" list adds its
 * "AdUnit" string as the key and its "ReliefTime", converted to int, as the value.
 */
using System;
using System.Collections.Generic;

public class AdReliefConfig
{
    public Dictionary<string, int> AdReliefList;

    public AdReliefConfig()
    {
    }

    public Dictionary<string, int> ParseConfig(Dictionary<string, object> dataObject)
    {
        // Rebuilt on each call, so the previous map is discarded.
        AdReliefList = new Dictionary<string, int>();
        if (dataObject.ContainsKey("ReliefTimes"))
        {
            var reliefTimes = dataObject["ReliefTimes"] as List<object>;
            // Each item must be a string-keyed dictionary; a repeated AdUnit id makes Add throw,
            // and empty ids are skipped.
            foreach (Dictionary<string, object> adReliefEntry in reliefTimes)
            {
                string uniqueAdId = (string)adReliefEntry["AdUnit"];
                if (!String.IsNullOrEmpty(uniqueAdId))
                {
                    AdReliefList.Add(uniqueAdId, Convert.ToInt32(adReliefEntry["ReliefTime"]));
                }
            }
        }
        return AdReliefList;
    }
}
