/*
 * Mandatory, non-looping animation that locks the UI for its whole duration.
 */
using Engine;

public class BonusFragmentResetAnimation : SlotAnimation
{
	public BonusFragmentResetAnimation(float duration)
	{
		Duration = duration;
		CanLoop = false;
		Mandatory = true;
        UILockTime = duration;
	}
}
