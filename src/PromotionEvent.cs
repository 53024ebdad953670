/*
 * Promotion event whose state lives in the current user's resources and dates, keyed by Key plus a
 * suffix. The _active and _scheduled flags hold 1.0 or 0.0, and _StartDate/_EndDate hold the
 * window. Schedule and Activate write these and move Key between the user's scheduled and active
 * lists; Activate also logs an analytics event. HasBeenScheduled and IsActive read the flags back.
 * The static Expire zeroes both flags by key but leaves the lists and dates alone.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class PromotionEvent : GameEvent
{
	public Promotion Promotion { get; set; }

	public bool UsesTopBar { get; set; }

	public DateTime ScheduledStartDate { get; set; }

	public DateTime ScheduledEndDate { get; set; }

	public string TargetedMachine { get; set; }

	public string BuyActionPackage { get; set; }

	public PromotionEvent(string key, string imageURL, Color fontColor, string comingSoon, string notifTitle, string notifSubtitle, List<Condition> conditions, List<Modifier> modifiers, int priority = 0, TimeSpan cooldown = default(TimeSpan), bool useCountdownTimer = false, string targetedMachine = "", string buyActionPackage = "", Promotion promo = null, bool usesTopBar = false)
		: base(key, imageURL, fontColor, comingSoon, notifTitle, notifSubtitle, conditions, modifiers, priority, cooldown, false, string.Empty, string.Empty, null)
	{
		Promotion = promo;
		UsesTopBar = usesTopBar;
		TargetedMachine = targetedMachine;
	}

	public void Activate()
	{
		// SetTimeBox below also sets _scheduled, so an activated event reports HasBeenScheduled
		// true even if Schedule never ran.
		UserManager.Instance.User.SetResource(Key + "_active", 1.0);
		if (!UserManager.Instance.User.ActivePromotionalEvents.Contains(Key))
		{
			UserManager.Instance.User.ActivePromotionalEvents.Add(Key);
		}
		// Moving the key keeps it out of the scheduled list once active. The Contains checks make
		// repeated Activate calls add no duplicates.
		if (UserManager.Instance.User.ScheduledPromotionalEvents.Contains(Key))
		{
			UserManager.Instance.User.ScheduledPromotionalEvents.Remove(Key);
		}
		SetTimeBox();
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["Key"] = Key;
		dictionary["ScheduledStartDate"] = ScheduledStartDate;
		dictionary["ScheduledEndDate"] = ScheduledEndDate;
		// Each modifier is logged under an indexed key as its ToString text, e.g. EventModifier0,
		// EventModifier1.
		if (Modifiers != null)
		{
			for (int i = 0; i < Modifiers.Count; i++)
			{
				dictionary["EventModifier" + i] = Modifiers[i].ToString();
			}
		}
		if (Promotion != null && Promotion.Modifiers != null)
		{
			for (int j = 0; j < Promotion.Modifiers.Count; j++)
			{
				dictionary["PromotionModifier" + j] = Promotion.Modifiers[j].ToString();
			}
		}
		if (!string.IsNullOrEmpty(BuyActionPackage))
		{
			dictionary["BuyActionPackage"] = BuyActionPackage;
		}
		if (!string.IsNullOrEmpty(TargetedMachine))
		{
			dictionary["TargetedMachine"] = TargetedMachine;
		}
		StatsManager.Instance.LogEvent("activatePromotionEvent", dictionary, false, 0L, false, 0.0);
	}

	private void SetTimeBox()
	{
		UserManager.Instance.User.SetResource(Key + "_scheduled", 1.0);
		// Dates are written only when both are set. If either is MinValue, any dates stored
		// earlier for this key stay as they were.
		if (ScheduledStartDate != DateTime.MinValue && ScheduledEndDate != DateTime.MinValue)
		{
			UserManager.Instance.User.SetDate(Key + "_StartDate", ScheduledStartDate);
			UserManager.Instance.User.SetDate(Key + "_EndDate", ScheduledEndDate);
		}
	}

	public void Schedule()
	{
		UserManager.Instance.User.SetResource(Key + "_scheduled", 1.0);
		// No Contains check precedes Add here, so each call appends one more entry.
		UserManager.Instance.User.ScheduledPromotionalEvents.Add(Key);
		SetTimeBox();
	}

	public bool HasBeenScheduled()
	{
		Resource resource = UserManager.Instance.User.GetResource(Key + "_scheduled");
		// A missing resource or a count of zero both read as not scheduled; Expire writes 0.0.
		return resource != null && resource.Count > 0.0;
	}

	public virtual bool IsActive()
	{
		Resource resource = UserManager.Instance.User.GetResource(Key + "_active");
		return resource != null && resource.Count > 0.0;
	}

	public override DateTime GetNextStartDate()
	{
		// Casting the nullable result throws InvalidOperationException when GetDate returns no
		// value for this key.
		return (DateTime)UserManager.Instance.User.GetDate(Key + "_StartDate");
	}

	public static DateTime? GetStartDateByPromoEventKey(string key)
	{
		return UserManager.Instance.User.GetDate(key + "_StartDate");
	}

	public static DateTime? GetEndDateByPromoEventKey(string key)
	{
		return UserManager.Instance.User.GetDate(key + "_EndDate");
	}

	/// <summary>
	/// These read the stored dates that SetTimeBox last wrote, not the
	/// ScheduledStartDate/ScheduledEndDate properties.
	/// </summary>
	public DateTime? StartDate => GetStartDateByPromoEventKey(Key);

	public DateTime? EndDate => GetEndDateByPromoEventKey(Key);

	public static void Expire(string key)
	{
		// Only the flags are reset; the key stays in the user's active or scheduled lists.
		UserManager.Instance.User.SetResource(key + "_active", 0.0);
		UserManager.Instance.User.SetResource(key + "_scheduled", 0.0);
	}
}
