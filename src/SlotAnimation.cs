/*
 * Base record for slot animations. By default it is loopable, not mandatory, with zero duration
 * and lock, no notice text, and not yet run. Subclasses change these in their constructors.
 */
using Engine;

public class SlotAnimation
{
	public SlotAnimation()
	{
		RanOnce = false;
		Mandatory = false;
		BlockSecondaryUI = false;
		CanLoop = true;
		Duration = 0;
		Notif = null;
		UILockTime = 0;    
	}   

	public bool RanOnce {get;set;}
	public bool CanLoop {get;set;}
	public bool Mandatory {get;set;}
	public bool BlockSecondaryUI {get;set;}
	public float Duration {get;set;}
	public string Notif {get;set;}
    public float UILockTime { get; set; }
}
