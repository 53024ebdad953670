using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Names split on ':' form an any-of set, e.g. "WILD:SEVEN".
/// </summary>
public class SymbolCondition : SpinResultCondition
{
    public const string ConfigKey = "Symbol";

    public SymbolCondition(string symbolName, int count)
    {
        this.SymbolNames = symbolName.Split(':');
        this.Count = count;
    }

    public string[] SymbolNames { get; private set;}
    public int Count;

    public override bool IsValid()
    {
        bool isValidForSymbol = false;
        int validCount = 0;
        List<string> symbolNames = new List<string>();


        // Note: since we are fetching symbol names differently from VerifySpin Method,
        // when multiple winning combinations exist(winningline and winningscatters).
        // If validate "Scatter" symbol, winningline should not be counted.
        // Also, When winning combinations exist with same symbol, it can validate differently.
        // Need to adjust code accordingly when needed.

        foreach (Engine.Winning winnings in this.SpinResultObj.Winnings)
        {
            if (winnings is Engine.WinningLine)
            {
                // Only winning lines are counted; scatter wins add nothing.
                foreach (Engine.SymbolWithPosition symbols in (winnings as Engine.WinningLine).Symbols)
                {
                    // add symbol name to the list
                    symbolNames.Add(symbols.Symbol.Name);
                }
            }
        }

        // The same symbol on several lines is counted each time, so overlapping lines can reach
        // Count.
        foreach (string symbol in symbolNames)
        {
            if (SymbolNames.Contains(symbol))
            {
                validCount++;
            }
        }

        if (validCount >= this.Count)
        {
            isValidForSymbol = true;
        }

        return isValidForSymbol;
    }
}
