/// <summary>
/// Immutable holder for a jackpot's drain time, set only through the constructor.
/// </summary>
public class JackpotVisualConfig
{
    public int JackpotDrainTime { get; private set; }

    public JackpotVisualConfig( int jackpotDrainTime )
    {
        JackpotDrainTime = jackpotDrainTime;
    }
}
