using Engine;

/// <summary>
/// Shows a resource grant symbol that landed at a visible position (reel, row).
/// </summary>
public class ResouceGrantAnimation : SlotAnimation
{
    public ResouceGrantAnimation()
    {
        CanLoop = false;
        Mandatory = true;
        Duration = 1.0f;
    }

    public Resource Resource { get; set; }
    public int ReelIndex { get; set; }
    public int ReelPos { get; set; }
}
