/*
 * Tracks one shared running energy cost: a reset sets it to the configured starting cost, and each
 * increment adds the configured step; without a config, neither call changes it.
 */
using System;
using Engine;
using UnityEngine;
using IComparable = System.IComparable;

internal static class MissionUtil
{
    /// <summary>
    /// Stays -1 until a reset finds a config, so an earlier increment of 5 would give 4.
    /// </summary>
    private static double s_currentEnergyCost = -1;

    public static double CurrentEnergyCost
    {
        get
        {
            return s_currentEnergyCost;
        }
    }

    public static void ResetCurrentEnergyCost()
    {
        var config = PlatformConstants.GetConfig<MissionAppConfig>();
        if (config != null)
        {
            s_currentEnergyCost = config.StartingEnergyCost;
        }
    }

    public static void IncrementCurrentEnergyCost()
    {
        var config = PlatformConstants.GetConfig<MissionAppConfig>();
        if (config != null)
        {
            s_currentEnergyCost += config.EnergyCostIncrement;
        }
    }
}
