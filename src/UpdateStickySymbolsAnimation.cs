using System.Collections.Generic;
using Engine;

/// <summary>
/// Shows the sticky symbols that stay on the reels through the coming spins.
/// </summary>
public class UpdateStickySymbolsAnimation : SlotAnimation
{
    public UpdateStickySymbolsAnimation()
    {
        CanLoop = false;
        Mandatory = true;
    }

    public List<StickySymbolBuff> Stickies { get; set; }
}
