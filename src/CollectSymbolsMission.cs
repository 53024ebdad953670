using System;
using System.Collections.Generic;

/// <summary>
/// Collect Goal of a symbol: every one that lands, or with OnlyOnWin only those on winning lines.
/// </summary>
public class CollectSymbolsMission : Mission
{
    public const string ConfigKey = "CollectSymbols";

    public CollectSymbolsMission(Dictionary<string, object> value, Stage stage) : base(value, stage)
    {
        Symbol = value["Symbol"] as string;
        OnlyOnWin = value.ContainsKey("OnlyOnWin") && Convert.ToBoolean(value["OnlyOnWin"]);
    }

    public string Symbol { get; private set; }
    public bool OnlyOnWin { get; private set; }
}
