/*
 * Mandatory, non-looping animation with duration -1 carrying a machine name, its level-up data and
 * a rarity number.
 */
using Engine;

public class ShowMachineLevelUpDialogAnimation : SlotAnimation
{
	public ShowMachineLevelUpDialogAnimation()
	{
		Duration = -1;
		Mandatory = true;
		CanLoop = false;
	}

	public string MachineName { get; set; }
	public MachineLevelUp LevelUp { get; set; }
	public int Rarity { get; set; }
}
