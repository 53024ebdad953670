/// <summary>
/// Modifier carrying a cooldown multiplier and a credits multiplier, both set once by the
/// constructor.
/// </summary>
public class HourlyBonusModifier : Modifier
{
	public double CooldownMultiplier;

	public double CreditsMultiplier;

	public const string ConfigKey = "HourlyBonus";

	public HourlyBonusModifier(double cooldownMultiplier, double creditsMultiplier)
	{
		CooldownMultiplier = cooldownMultiplier;
		CreditsMultiplier = creditsMultiplier;
	}
}
