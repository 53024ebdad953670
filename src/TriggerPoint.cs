/// <summary>
/// The moments of a machine's screen transitions at which the background plays its effects.
/// </summary>
public enum TriggerPoint
{
    StartBonusEntrance,
    StartProgressiveEntrance,
    StartFreeSpinEntrance,
    StartFreeSpinExit,
    StartBonusExit,
    StartProgressiveExit
}
