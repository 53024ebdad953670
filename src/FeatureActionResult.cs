/// <summary>
/// Holds a feature action's outcome in public, mutable fields: the spin, the changed, previous and
/// primary machines, the current view, a forced-transition flag and mastery data.
/// </summary>
public class FeatureActionResult
{
	public Engine.Spin Spin;
	public Engine.ISlotMachine ChangedMachine;
	public Engine.ISlotMachine PreviousMachine;
	public bool IsPrimaryMachine;
	public SimpleMachineFeature CurrentView;
	public Engine.ISlotMachine PrimaryMachine;
	public bool ForceTransition;
	public bool UpdatedMastery;
	public Engine.MachineMasteryLevel NewMasteryLevel;

	public void SetForceTransition(bool val)
	{
		ForceTransition = val;
	}
}
