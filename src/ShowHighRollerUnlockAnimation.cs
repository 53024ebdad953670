/*
 * Mandatory, non-looping animation with duration -1 carrying a high roller configuration.
 */
using Engine;

public class ShowHighRollerUnlockAnimation : SlotAnimation
{
	public ShowHighRollerUnlockAnimation()
	{
		Duration = -1;
		Mandatory = true;
		CanLoop = false;
	}

	public HighRollerConfig Config { get; set; }
}
