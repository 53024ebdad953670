/*
 * Non-looping, non-mandatory animation with duration -1 and no data.
 */
using Engine;

public class ShowEmailRequestDialogAnimation : SlotAnimation
{
	public ShowEmailRequestDialogAnimation()
	{
		CanLoop = false;
		Duration = -1;
	}
}
