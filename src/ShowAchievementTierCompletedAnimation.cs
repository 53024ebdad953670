/*
 * Mandatory, non-looping animation with duration -1 that carries an achievement group reward.
 */
using Engine;
using Engine.Config;

public class ShowAchievementTierCompletedAnimation : SlotAnimation
{
	public ShowAchievementTierCompletedAnimation()
	{
		Duration = -1;
		Mandatory = true;
		CanLoop = false;
	}

	public AchievementGroupReward AchievementReward { get; set; }
}
