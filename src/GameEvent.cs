/*
 * Holds one game event's definition: display data, notification text, the conditions that gate it,
 * the modifiers it applies, and priority, cooldown and dialog-override settings. After
 * construction the values are only read, apart from the dialog-override trio, which subclasses may
 * replace. The conditions also give the event's next start date and the per-event key used to
 * remember that its dialog was shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameEvent {
	public GameEvent(
		string key,
		string imageURL,
		Color fontColor,
		string comingSoon,
		string notifTitle,
		string notifSubtitle,
		List<Condition> conditions,
		List<Modifier> modifiers,
		int priority = 0,
		TimeSpan cooldown = new TimeSpan(),
		bool useCountdownTimer = false,
		string overrideDialogPrefab = "",
		string overrideDialogClass = "",
		System.Collections.Generic.Dictionary<string, object> overrideDialogData = null
		)
	{
		Key = key;
		ImageURL = imageURL;
		FontColor = fontColor;
		ComingSoon = comingSoon;
		StartNotifTitle = notifTitle;
		StartNotifSubtitle = notifSubtitle;
		Conditions = conditions;
		Modifiers = modifiers;
		Priority = priority;
		Cooldown = cooldown;
		UseCountdownTimer = useCountdownTimer;
		OverrideDialogPrefab = overrideDialogPrefab;
		OverrideDialogClass = overrideDialogClass;
		OverrideDialogData = overrideDialogData;
	}
	#region properties
	public string Key { get; private set; }
	public string ImageURL { get; private set; }

	public string OverrideDialogPrefab { get; protected set; }
	public string OverrideDialogClass { get; protected set; }
	public System.Collections.Generic.Dictionary<string, object> OverrideDialogData { get; protected set; }

	public Color FontColor { get; private set; }
	public string ComingSoon { get; private set; }
	public string StartNotifTitle { get; private set; }
	public string StartNotifSubtitle { get; private set; }
	public List<Condition> Conditions { get; private set; }
	public List<Modifier> Modifiers { get; private set; }
	public int Priority { get; private set; }
	public TimeSpan Cooldown { get; private set; }
	public bool UseCountdownTimer { get; private set; }	
	#endregion
	/// <summary>
	/// For example, key "abc" gives "Event_abc_DialogSeen", so each distinct key gets its own flag.
	/// </summary>
	public string GetDialogSeenKey()
	{
		return string.Format ("Event_{0}_DialogSeen", Key);
	}

	/// <summary>
	/// The first date-range or day-of-week condition in list order decides the result; any later
	/// ones are ignored.
	/// </summary>
	public virtual DateTime GetNextStartDate () {
		foreach (var c in Conditions)
		{
			if (c is DateRangeCondition || c is DayOfTheWeekCondition)
			{
				if (c is DateRangeCondition)
				{
					var drc = c as DateRangeCondition;
					// The range's start is returned as is, even when it has already passed.
					return drc.StartDate;

				}
				else if (c is DayOfTheWeekCondition)
				{
					var dotw = c as DayOfTheWeekCondition;

					return dotw.GetNextValidDate(DateTime.Now);
				}
				
			}
			
		}

		// With no date-based condition, the event counts as starting now.
		return DateTime.Now;

	}
}
