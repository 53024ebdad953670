/*
 * Mandatory, non-looping animation whose UI lock lasts exactly its given duration.
 */
using Engine;

public class BonusFragmentGrantedAnimation : SlotAnimation
{
	public BonusFragmentGrantedAnimation(float duration)
	{
		CanLoop = false;
		Duration = duration;
		Mandatory = true;
        UILockTime = duration;
    }
}
