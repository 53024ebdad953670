/*
 * Calendar entry for an event. The machine name comes from the entry's own config when present,
 * non-null and non-empty, otherwise from the matching award config, and is null when neither has
 * one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EventCalendarItem : CalendarItem
{
	public const string ItemType = "Event";
	public string MachineName;

	public EventCalendarItem (Dictionary<string, object> value) : base (value)
	{		
		if (value.ContainsKey ("MachineName") && value["MachineName"] != null && !value["MachineName"].Equals (string.Empty))
		{
			MachineName = value ["MachineName"] as string;
		}
		else
		{
			MachineName = AwardConfig.ContainsKey ("MachineName") ? AwardConfig ["MachineName"] as string : null;
		}
		
	}
}
