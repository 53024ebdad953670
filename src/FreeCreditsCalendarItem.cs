/*
 * Calendar entry that grants credits. The Credits string comes from the entry's own config unless
 * it is missing or empty, otherwise from the award config, else null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FreeCreditsCalendarItem : CalendarItem
{
	public const string ItemType = "FreeCredits";
	public string Credits;

	public FreeCreditsCalendarItem (Dictionary<string, object> value) : base (value)
	{
		if (value.ContainsKey ("Credits") && !value["Credits"].Equals (string.Empty))
		{
			Credits = value ["Credits"] as string;
		}
		else
		{
			Credits = AwardConfig.ContainsKey ("Credits") ? AwardConfig ["Credits"] as string : null;
		}
	}
}
