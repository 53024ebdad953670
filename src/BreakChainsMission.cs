using System;
using System.Collections.Generic;

/// <summary>
/// Break Goal of the chains laid over the reels (the machine's breaking-chains feature, with the
/// layout at ChainLayoutIndex).
/// </summary>
public class BreakChainsMission : Mission
{
    public const string ConfigKey = "BreakChains";

    public BreakChainsMission(Dictionary<string, object> value, Stage stage) : base(value, stage)
    {
        ChainLayoutIndex = value.ContainsKey("ChainLayoutIndex") ? Convert.ToInt32(value["ChainLayoutIndex"]) : 0;
    }

    public int ChainLayoutIndex { get; private set; }
}
