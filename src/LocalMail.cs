/*
 * Tracks a locally created mailbox entry whose deadline is stored per user. SetDuration either
 * restores ExpiresAt from the user's Dates record keyed by LocalName or computes a new one and
 * saves it. The deadline is mirrored into EndTimestamp as text. Cleanup and HandleDisableMail
 * remove the name from the user's active list, and dismissal also marks it claimed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LocalMail : Mail
{
    public string LocalName = string.Empty;
    public DateTime ExpiresAt;
	public int Duration;

	#region Methods

	public LocalMail()
    {
	}
	
	public override bool IsExpired() {
        // DateTime.MinValue is the default of an unassigned ExpiresAt, so a mail that SetDuration
        // never dated, or one marked with MaxValue, never expires.
        if (ExpiresAt == DateTime.MaxValue || ExpiresAt == DateTime.MinValue)
        {
            return false;
        }
		DateTime convertedNow = Util.ToPST(DateTime.UtcNow);
        return convertedNow >= ExpiresAt;
	}

	/// <summary>
	/// The early returns leave ExpiresAt unset. Example: Duration 60 with no stored date at 10:00
	/// gives 11:00, which is saved so later calls reuse it instead of restarting the clock.
	/// </summary>
	public void SetDuration(int min, List<Condition> conditions)
    {
        Duration = min;
        if (UserManager.Instance.User == null)
            return;
		if (UserManager.Instance.User.LocalMailBoxItemsClaimed.Contains(LocalName))
			return;
		if (!Condition.AreConditionsValid(conditions))
        {
            Cleanup();
			return;
		}
		DateTime now = Util.ToPST(DateTime.UtcNow);
        if (UserManager.Instance.User.Dates.ContainsKey(LocalName))
		{
			ExpiresAt = UserManager.Instance.User.Dates[LocalName];
			EndTimestamp = ExpiresAt.ToString();
			// The stored deadline has already passed, so the entry is dropped from the active list
			// and handed to RequestMail.
			if (now > UserManager.Instance.User.Dates[LocalName]) {
                Cleanup();
				MailboxManager.Instance.RequestMail(null, this);
			}
		} 
		else 
		{
			ExpiresAt = now.AddMinutes(Duration);
			EndTimestamp = ExpiresAt.ToString();
			UserManager.Instance.User.Dates[LocalName] = ExpiresAt;
			UserManager.Instance.Save(true);
		}
	}

	/// <summary>
	/// Restarts the deadline from now without writing User.Dates, so a later SetDuration restores
	/// the stored date.
	/// </summary>
	public override void ResetDuration()
	{
		DateTime now = Util.ToPST(DateTime.UtcNow);
		ExpiresAt = now.AddMinutes(Duration);
		EndTimestamp = ExpiresAt.ToString();
	}

	public override void Cleanup()
	{
		UserManager.Instance.User.ActiveLocalMailBoxItems.RemoveAll(s => s == LocalName);
	}

    public override void HandleDisableMail()
    {
        StatsManager.Instance.LogEvent("LocalMailBoxDismissed", new Dictionary<string, object>() { { "offername", ObjectId } });
        UserManager.Instance.User.ActiveLocalMailBoxItems.RemoveAll(s => s == LocalName);
        UserManager.Instance.User.LocalMailBoxItemsClaimed.Add(LocalName);
    }

    public override void HandleClaimMail()
    {
        StatsManager.Instance.LogEvent("LocalMailBoxClaimed", new Dictionary<string, object>() { { "offername", ObjectId } });
    }

    #endregion
}
