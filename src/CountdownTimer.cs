using System;
using UnityEngine;

/// <summary>
/// Component used to count-down 
/// </summary>
public class CountdownTimer : MonoBehaviour
{
	public tk2dTextMesh Text;
	public bool ShowThirds;

	private DateTime m_endTime;

	public Action OnComplete;

	/// <summary>
	/// Component used to count-down 
	/// </summary>
	public CountdownTimer( DateTime end )
	{
		m_endTime = end;
	}

	public void SetEnd( DateTime end )
	{
		m_endTime = end;
	}

	public TimeSpan GetTimeRemaining()
	{
		return m_endTime - DateTime.UtcNow;
	}

	/// <returns>
	/// <c>true</c>, if the countdown has completed, <c>false</c> otherwise.
	/// </returns>
	public bool UpdateTimer()
	{
		// This compares against UtcNow, so m_endTime must be in UTC. A local time would shift the
		// countdown by the UTC offset.
		var timeRemaining = m_endTime - DateTime.UtcNow;
		// Once time is up, OnComplete fires on every call, not just once, so callers should stop
		// calling after the first true.
		if (timeRemaining.TotalSeconds <= 0) {
			if (OnComplete != null) {
				OnComplete ();
			}
			return true;
		} else {
			// if we have days display days and hours
			if (timeRemaining.Days > 0) {
				Text.text = string.Format ("{0} Day {1} Hr", timeRemaining.Days, timeRemaining.Hours);
			}  
			// if we have hours, display hh:mm:ss
			else if (timeRemaining.Hours > 0) {
				Text.text = string.Format ("{0:00}:{1:00}:{2:00}", timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);
			} else {
				// display mm:ss
				if (ShowThirds) {
					// Milliseconds times .06 scales 0-999 ms to 0-59 sixtieths of a second, so 500
					// ms shows as 30.
					if (timeRemaining.Minutes > 0) {
						//mm:ss:thths
						Text.text = string.Format ("{0:00}:{1:00}:{2:00}", timeRemaining.Minutes, timeRemaining.Seconds, (int)(timeRemaining.Milliseconds * .06f));
					} else {
						//ss:thths
						Text.text = string.Format ("{0:00}:{1:00}", timeRemaining.Seconds, (int)(timeRemaining.Milliseconds * .06f));
					}
				} else {
					Text.text = string.Format ("{0:00}:{1:00}", timeRemaining.Minutes, timeRemaining.Seconds);
				}
			}

			return false;
		}
	}
}
