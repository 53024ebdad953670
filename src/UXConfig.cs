/*
 * Serializable spin and presentation tuning: float timings and speeds for spins, shifts,
 * anticipation and big wins, plus on/off switches and a level-up music name. Fields that are not
 * set stay at zero, false or null.
 */
using System;

[Serializable]
public class UXConfig
{
	public float SpinLossPause;
	public float SpinStandardWinPause;
	public float SpinBigWinPause;
	public float SpinAcceleration;
	public float ShiftDelay;
	public float ShiftSymbolSpeed;
	public float ShiftStepDelay;
	public float AnticipationSpeed;
	public float AnticipationTime;
	public float BigWinMaxDuration;
	public float LockedReelSpinDelayDuration;
	public bool VariableWinSpeed;
	public bool FadeoutTransitionToLobby;
	public bool DeluxeProgressives;
    public bool VIPUpsell;
    public string LevelUpMusic;
    public bool UnskippableBigWins;
    public bool DisableAmbientMusic;
}
