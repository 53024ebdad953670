/*
 * Three-second animation for one symbol, left loopable by the base default.
 */
using Engine;

public class BonusSymbolTriggeredAnimation : SlotAnimation
{
	public BonusSymbolTriggeredAnimation(Symbol symbol)
	{
        Symbol = symbol;
		Duration = 3.0f;
	}

    public Symbol Symbol { get; set; }
}
