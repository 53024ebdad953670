using Engine;

/// <summary>
/// A machine event's resource dropped by a spin: its Payout names the resource (RewardType) and
/// the count (Amount), not scaled by the bet.
/// </summary>
public class GenericMachineEventWinning : Winning
{
    public GenericMachineEventWinning(string resource, double amount, double betAmount)
    {
        Payout = new Payout { Type = "MachineEvent", RewardType = resource, Amount = amount, StaticPayout = true };
        BetAmount = betAmount;
    }
}
