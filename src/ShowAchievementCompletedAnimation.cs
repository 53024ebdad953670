/*
 * Mandatory, non-looping animation with duration -1 that carries a completed achievement.
 */
using Engine;
using Engine.Config;

public class ShowAchievementCompletedAnimation : SlotAnimation
{
	public ShowAchievementCompletedAnimation()
	{
		Duration = -1;
		Mandatory = true;
		CanLoop = false;
	}

	public Achievement Achievement { get; set; }
}
