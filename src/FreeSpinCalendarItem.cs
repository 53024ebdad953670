/*
 * Calendar entry for free spins. Bet amount, resource amount and machines each come from the
 * entry's own config when present and not an empty string, otherwise from the matching award
 * config. The defaults are 0 and no machines.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Engine;

public class FreeSpinCalendarItem : CalendarItem
{
	public const string ItemType = "FreeSpin";
	public string MachineList;
	public double BetAmount;
	public double ResourceAmount;

	public FreeSpinCalendarItem (Dictionary<string, object> value) : base (value)
	{
		if (value.ContainsKey ("BetAmount") && !value["BetAmount"].Equals (string.Empty))
		{
			BetAmount =  Convert.ToDouble(value["BetAmount"]) ;
		}
		else
		{
			BetAmount = AwardConfig.ContainsKey ("BetAmount") ? Convert.ToDouble(AwardConfig["BetAmount"]) : 0;
		}

		if (value.ContainsKey ("ResourceAmount") && !value["ResourceAmount"].Equals (string.Empty))
		{
			ResourceAmount =  Convert.ToDouble(value["ResourceAmount"]) ;
		}
		else
		{
			ResourceAmount = AwardConfig.ContainsKey ("ResourceAmount") ? Convert.ToDouble(AwardConfig["ResourceAmount"]) : 0;
		}
		List<object> machineList = new List<object> ();

		if (value.ContainsKey ("Machines") && !value["Machines"].Equals (string.Empty))
		{
			machineList =  value["Machines"] as List<object>;
		}
		else
		{
			machineList = AwardConfig.ContainsKey ("Machines") ? AwardConfig ["Machines"] as List<object> : null;
		}
		// Joins the machines with a trailing comma, so machines A and B give "A,B,". MachineList
		// stays null when no list is found.
		for (int iLoop = 0; machineList != null && iLoop < machineList.Count; iLoop++) {
			MachineList = MachineList + machineList[iLoop] + ","; 
		}
	}
}
