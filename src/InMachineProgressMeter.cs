/*
 * Base for per-machine progress meters. Initialize must run first to store the machine name and
 * build the resource name, and subclasses animate steps, completion and reset.
 */
using UnityEngine;

public abstract class InMachineProgressMeter : MonoBehaviour
{	
	public float StepAnimationTime;
	public float CompletionAnimationTime;
	public float ResetAnimationTime;
	public const string MACHINE_PROGRESSION_RESOURCE_PREFIX = "BonusFragment";
	protected string m_machineName;
	public string NamespacedResource { get; private set; }
	public bool UseAnteResource;
	public DooberEmitter DooberEmitter;
	
	public virtual void Initialize(string machineName)
	{
		m_machineName = machineName;
		// For a machine named X this gives "BonusFragmentX", or "BonusFragmentXAnte" when
		// UseAnteResource is set.
		NamespacedResource = MACHINE_PROGRESSION_RESOURCE_PREFIX + machineName + (UseAnteResource ? "Ante" : string.Empty);
	}

	public abstract void IncrementIndicator();
	public abstract void Complete();
	public abstract void Reset();
}
