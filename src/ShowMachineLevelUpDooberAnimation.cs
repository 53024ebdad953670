/*
 * Non-mandatory, non-looping one-second animation carrying machine level-up data.
 */
using Engine;

public class ShowMachineLevelUpDooberAnimation : SlotAnimation
{
	public ShowMachineLevelUpDooberAnimation()
	{
		Duration = 1;
		Mandatory = false;
		CanLoop = false;
	}

	public MachineLevelUp LevelUp { get; set; }
}
