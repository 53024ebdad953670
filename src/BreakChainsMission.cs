using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// Break Goal of the chains laid over the reels by the machine's breaking-chains feature: Layout
/// ("ChainLayout": per reel, per row, the index of the symbol that breaks the cell's chain, -1 for
/// none) is where a started mission's chains begin.
/// </summary>
public class BreakChainsMission : Mission
{
    public const string ConfigKey = "BreakChains";

    public BreakChainsMission(Dictionary<string, object> value, Stage stage) : base(value, stage)
    {
        ChainLayoutIndex = value.ContainsKey("ChainLayoutIndex") ? Convert.ToInt32(value["ChainLayoutIndex"]) : 0;
        Layout = new ChainLayout();
        if (value.ContainsKey("ChainLayout"))
        {
            Layout.Grid = (value["ChainLayout"] as List<object>).Select(reel => (reel as List<object>).Select(Convert.ToInt32).ToList()).ToList();
        }
    }

    public int ChainLayoutIndex { get; private set; }
    public ChainLayout Layout { get; private set; }
}
