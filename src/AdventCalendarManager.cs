/*
 * Keeps advent calendar settings in one shared instance that is created the first time Instance is
 * read. ParseConfig turns a list of dictionaries into typed calendar items, choosing the item
 * class from each entry's "Type" value. SetAdminOverride stores a date together with a flag. The
 * layout strings start out empty rather than null.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

#region Ad Manager

public class AdventCalendarManager
{
	// Manager members
	public List<CalendarItem> CalendarItems;
	public List<object> AwardsConfigs;
	/// <summary>
	/// 1440 minutes is 24 hours.
	/// </summary>
	public long TimeIntervalInMinutes = 1440;

	// Layout members
	public string PrefabToUse = string.Empty;
	public string CalendarTitleText = string.Empty;
	public string CollectPrefabToUse = string.Empty;
	public string CollectDialogBGImage = string.Empty;
	public string TagImage = string.Empty;
	public string LobbyButtonImageUrl = string.Empty;

	//Layout State
	public bool UsingAminOverrideTime = false;
	public DateTime OverrideDate;

	public List<object> CellStateIcons;

	#region Singleton

	static AdventCalendarManager instance;
	public static AdventCalendarManager Instance
	{
		get
		{
			// The instance is built on first access, and every later read returns that same
			// object.
			if (instance == null)
				instance = new AdventCalendarManager();
			return instance;
		}
	}

	#endregion

	public void ParseConfig(List<object> calendarConfig)
	{
		// Each call starts a fresh list, so items from an earlier parse are dropped rather than
		// merged.
		CalendarItems = new List<CalendarItem>();
		string awardTypeString;
		foreach (object item in calendarConfig)
		{
			Dictionary<string, object> itemDict = item as Dictionary<string, object>;
			// Any "Type" outside the six cases adds nothing. An entry with no "Type" key throws
			// KeyNotFoundException. An item that is not a Dictionary<string, object> leaves
			// itemDict null, and the indexer then throws.
			awardTypeString = itemDict["Type"] as string;
			switch (awardTypeString)
			{
				case "FreeCredits":
					CalendarItems.Add(new FreeCreditsCalendarItem(itemDict));
					break;
				case "OneTimePurchase":
					CalendarItems.Add(new OneTimePurchaseCalendarItem(itemDict));
					break;
				case "FreeSpin":
					CalendarItems.Add(new FreeSpinCalendarItem(itemDict));
					break;
				case "MailBoxOffer":
					CalendarItems.Add(new MailBoxOfferCalendarItem(itemDict));
					break;
				case "UnlockMachine":
					CalendarItems.Add(new UnlockMachineCalendarItem(itemDict));
					break;
				case "Event":
					CalendarItems.Add(new EventCalendarItem(itemDict));
					break;
			}
		}
	}

	public void SetAdminOverride(DateTime time)
	{
		// Nothing here ever clears the flag once it has been set.
		UsingAminOverrideTime = true;
		OverrideDate = time;
	}
}

#endregion
