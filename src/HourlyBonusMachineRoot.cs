/// <summary>
/// The root of the hourly bonus machines, whose reels show the player's symbol upgrades.
/// </summary>
public class HourlyBonusMachineRoot : SimpleMachineRoot
{
}
