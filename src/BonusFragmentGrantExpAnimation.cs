/*
 * Non-looping animation data for a bonus-fragment experience grant. It locks the UI for half a
 * second.
 */
using Engine;

public class BonusFragmentGrantExpAnimation : SlotAnimation
{
	public BonusFragmentGrantExpAnimation()
	{
		CanLoop = false;
        UILockTime = 0.5f;
	}

	public Winning Winning { get; set; }
	public double Count { get; set; }
	public double FromBetAmount { get; set; }
	public bool TriggerExpBar { get; set; }
}
