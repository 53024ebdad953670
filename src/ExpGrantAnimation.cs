/*
 * Non-looping animation data for an experience grant from a scatter item. It locks the UI for 0.5
 * seconds and carries flags for the bar and for doubling.
 */
using Engine;

public class ExpGrantAnimation : SlotAnimation
{
	public ExpGrantAnimation()
	{
		CanLoop = false;
        UILockTime = 0.5f;
	}

	public WinningIndependantScatter Item { get; set; }
	public double Count { get; set; }
	public double FromBetAmount { get; set; }
	public bool TriggerExpBar { get; set; }
    public bool DoubleExp { get; set; }
}
