using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// This is the data class that is going to be populated from JSON
/// This will be used by the Storyboard Manager to create the proper
/// ScalingProgressive objects by the ScalingProgressiveManager
/// </summary>
public class ScalingProgressiveData
{
    [JsonProperty("id")]
    public int ID;
    [JsonProperty("isScaling")]
    public bool IsScaling;
    [JsonProperty("minimumValue")]
    public float MinimumValue;
    [JsonProperty("maximumValue")]
    public float MaximumValue;
    [JsonProperty("minimumTime")]
    public float MinimumTime;
    [JsonProperty("maximumTime")]
    public float MaximumTime;
    [JsonProperty("minimumBet")]
    public float MinimumBet;

    public ScalingProgressiveData()
    {
        // -1 marks data that never had an id set.
        ID = -1;
    }

    public ScalingProgressiveData(int id, bool scaling, float minVal, float maxVal, float minTime, float maxTime, float minBet)
    {
        ID = id;
        IsScaling = scaling;
        MinimumValue = minVal;
        MaximumValue = maxVal;
        MinimumTime = minTime;
        MaximumTime = maxTime;
        MinimumBet = minBet;
    }
}
