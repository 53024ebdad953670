/*
 * Non-looping animation of a given length whose UI lock is fixed at 0.5 seconds.
 */
using Engine;

public class BonusFragmentTradeAnimation : SlotAnimation
{
	public BonusFragmentTradeAnimation(float duration)
	{
		CanLoop = false;
		Duration = duration;
        UILockTime = 0.5f;
	}
}
