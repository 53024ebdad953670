public enum TriggerPoint
{
    StartBonusEntrance, StartProgressiveEntrance, StartFreeSpinEntrance, StartFreeSpinExit, StartBonusExit, StartProgressiveExit
}
