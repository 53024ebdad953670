/*
 * Three-second animation for a set of triggering symbols. It stays loopable through the base
 * default.
 */
using System.Collections.Generic;
using Engine;

public class BonusSymbolSetTriggeredAnimation : SlotAnimation
{
    public BonusSymbolSetTriggeredAnimation(List<Symbol> symbols)
	{
        SetSymbols = symbols;
		Duration = 3.0f;
	}

    public List<Symbol> SetSymbols { get; set; }
}
