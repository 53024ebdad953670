/// <summary>
/// One possible daily bonus wheel outcome: its selection weight, its credit reward and whether it
/// is the jackpot.
/// </summary>
public class DailyBonusResult
{
    public float Weight;
    public double CreditReward;
    public bool IsJackpot;

    public DailyBonusResult()
    {
    }
}
