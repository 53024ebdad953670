/*
 * Record pairing a callback with a time. It is marked valid when created.
 */
using UnityEngine;

public class TimerEntry
{
	public System.Action Callback;
	public float Time;
	public bool Valid;

	public TimerEntry()
	{
		Valid = true;
	}
}
