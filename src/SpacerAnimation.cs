/// <summary>
/// Non-looping animation with no content whose only setting is the given duration.
/// </summary>
public class SpacerAnimation : SlotAnimation 
{
	public SpacerAnimation(float time)
	{
		CanLoop = false;
		Duration = time;
	}
}
