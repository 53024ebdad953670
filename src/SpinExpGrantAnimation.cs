/*
 * Non-looping animation that keeps the other base defaults, including zero duration.
 */
using Engine;

public class SpinExpGrantAnimation : SlotAnimation
{
	public SpinExpGrantAnimation()
	{
		CanLoop = false;
	}
}
