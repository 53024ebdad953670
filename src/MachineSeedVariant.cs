using System.Collections.Generic;

using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Defines the names of machines that can have seeds, along with each seed that can.
/// Also the cooldown duration for how long seeding is active before expiring.
/// </summary>
public class MachineSeedVariant 
{
    [JsonProperty("cooldown")]
    public double Cooldown { get; set; }

    [JsonProperty("spinLimit")]
    public int SpinLimit { get; set; }

    [JsonProperty("machines")]
    public Dictionary<    string,
                          Dictionary<   string,           // Machine Name
                                        List<uint>>       // Feature Name , SeedValue[]
          > Machines { get; set; }

    /// <summary>
    /// Returns a new array copied from the config list, or null when the machine or feature has no
    /// entry.
    /// </summary>
    public uint[] GetFeatureSeeds(string machineName, string featureName)
    {
        // Machines must be non-null; a config without "machines" throws here.
        if (!Machines.ContainsKey(machineName) || !Machines[machineName].ContainsKey(featureName)) {
            return null;
        }
        return Machines[machineName][featureName].ToArray();
    }
}
