/// <summary>
/// Carries a mega symbol's centre reel and row and the local x and y offsets used to place its
/// effects.
/// </summary>
public class VisualPosition
{
    public int reelIndex;
    public float xModifier;
    public int symbolIndex;
    public float yModifier;
}
