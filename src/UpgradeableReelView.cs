using System.Collections.Generic;
using Engine;

/// <summary>
/// A reel of the hourly machines, whose symbols can be upgraded: each symbol shows the art of
/// its level ("_lv2" added from the first upgrade on), kept up as the symbols rotate.
/// </summary>
public class UpgradeableReelView : SimpleReelView
{
    public override void Init(List<WeightedSymbol> reelSymbols, int visibleSymbolHeight, int reelIndex, SlotConfig config, int symbolSortOrderOverride)
    {
        base.Init(reelSymbols, visibleSymbolHeight, reelIndex, config, symbolSortOrderOverride);
        OnSymbolRotation += (reel, symbol) => UpdateSymbol(symbol);
        UpdateSymbols();
    }

    /// <summary>
    /// Shows every symbol of the reel at its current level.
    /// </summary>
    public void UpdateSymbols()
    {
        foreach (SimpleSymbol symbol in GetSymbolViews())
        {
            UpdateSymbol(symbol);
        }
    }

    private void UpdateSymbol(SimpleSymbol symbol)
    {
        if (symbol.Symbol == null)
        {
            return;
        }
        // The level is the count of upgrades plus one, as the symbol dialogs show it.
        double upgrades = UserManager.Instance.User.GetResource(SlotConfig.Name + symbol.SymbolName).Count;
        symbol.SetSpriteSuffix(upgrades > 0 ? "_lv" + (upgrades + 1) : string.Empty);
    }
}
