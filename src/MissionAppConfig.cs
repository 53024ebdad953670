/*
 * Serializable mission settings: a leveling toggle and energy cost growth values.
 */
using System;


[Serializable]
public class MissionAppConfig
{
    
    public bool DisableLeveling;
    public double StartingEnergyCost;
    public double EnergyCostIncrement;
    public double EnergyExtendRatio;
    
}
