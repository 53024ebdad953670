/// <summary>
/// A pause between animations, of duration seconds; a blocking one keeps the secondary UI off.
/// </summary>
public class DelayAnimation : SlotAnimation
{
    public DelayAnimation(float duration, bool blockSecondaryUI)
    {
        CanLoop = false;
        Duration = duration;
        BlockSecondaryUI = blockSecondaryUI;
    }
}
