/*
 * Non-looping two-second animation carrying a free-spin winnings total.
 */
using Engine;

public class ShowFreeSpinSummaryDialogAnimation : SlotAnimation
{
	public ShowFreeSpinSummaryDialogAnimation()
	{
		CanLoop = false;
		Duration = 2.0f;
	}

	public double TotalWinnings
	{
		get;
		set;
	}
}
