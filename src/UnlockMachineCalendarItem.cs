/*
 * Calendar entry that unlocks a machine. MachineName comes from the entry's own config when
 * present, non-null and non-empty, otherwise from the matching award config, and is null when
 * neither supplies one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Engine;

public class UnlockMachineCalendarItem : CalendarItem
{
	public const string ItemType = "UnlockMachine";
	public string MachineName;

	public UnlockMachineCalendarItem (Dictionary<string, object> value) : base (value)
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
