/// <summary>
/// Contribution tier: a cutoff, plus a bet fraction already divided by 100.
/// </summary>
public class PiggyBankContribution
{
    public double Cutoff;
    public double Percentage;
}
