/*
 * Non-looping animation with duration -1 carrying a level and whether a new bet came with it.
 */
using Engine;

public class ShowLevelUpDialogAnimation : SlotAnimation
{
	public ShowLevelUpDialogAnimation()
	{
		CanLoop = false;
		Duration = -1;
	}

	public Level Level { get; set; }

    public bool HasNewBet { get; set; }
    public double NewBet { get; set; }
}
