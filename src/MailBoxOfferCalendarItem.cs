/*
 * Calendar entry for a mailbox offer that carries only the fields shared by every calendar entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class MailBoxOfferCalendarItem : CalendarItem
{
	public const string ItemType = "MailBoxOffer";

	public MailBoxOfferCalendarItem (Dictionary<string, object> value) : base (value)
	{		
	}
}
