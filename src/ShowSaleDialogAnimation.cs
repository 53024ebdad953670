/*
 * Non-looping animation with duration -1 and no data of its own.
 */
using Engine;

public class ShowSaleDialogAnimation : SlotAnimation
{
	public ShowSaleDialogAnimation()
	{
		CanLoop = false;
		Duration = -1;
	}
}
