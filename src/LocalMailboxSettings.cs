/*
 * Collects the mail to show from LocalMailOptions, capped at MaxActiveLocalItems. GetNewLocalMail
 * first walks the user's active item names, dropping names with no matching option and adding
 * active mail that is not yet claimed. It then offers the remaining options through ShouldDeliver.
 * GetLocalMailBoxItemFromName matches on MailObject.LocalName and returns null when nothing
 * matches.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Engine;
using System;

public class LocalMailboxSettings
{
	public List<LocalMailOption> LocalMailOptions = new List<LocalMailOption>();
	public List<Condition> Conditions;

	public int MaxActiveLocalItems;
	public string LimitedTimeOfferImageURL;
	public bool IsImageOnlyOfferDialog;
    public string LocalOfferStat = "LocalMailboxLimitedTimeOffers";

	public LocalMailboxSettings ()
	{
	}

	public List<Mail> GetNewLocalMail ()
	{
		List<Mail> mail = new List<Mail> ();

		// One counter is shared by both passes, and claimed active items count toward the cap too.
		// With a cap of 2 and three active names, the third name returns early, which also skips
		// the stale-name removal below.
		int numActiveItems = 0;
		
		List<string> NamesToRemove = new List<string> ();
		foreach (var name in UserManager.Instance.User.ActiveLocalMailBoxItems) {
			var option = GetLocalMailBoxItemFromName (name);
			if (option == null) {
				NamesToRemove.Add (name);
			}
			else
			{
				numActiveItems++;
				if (MaxActiveLocalItems >= numActiveItems)
				{
			if (UserManager.Instance.User.LocalMailBoxItemsClaimed != null && 
                !UserManager.Instance.User.LocalMailBoxItemsClaimed.Contains(option.MailObject.LocalName))
    			    mail.Add(option.MailObject);
    			}
				else
				{
					return mail;
				}
			}
		}
		// Removal happens after the loop because changing the list while enumerating it throws
		// InvalidOperationException.
		foreach (var stale in NamesToRemove) {
			UserManager.Instance.User.ActiveLocalMailBoxItems.RemoveAll (s => s == stale); 
		}

		foreach (var option in LocalMailOptions) {
			// ShouldDeliver has side effects (drops and date writes), so it runs only for options
			// whose mail is not already collected.
			if (!mail.Contains (option.MailObject) && option.ShouldDeliver(option.MailObject.LocalName)) {
				numActiveItems++;
				if (MaxActiveLocalItems >= numActiveItems)
				{
					mail.Add (option.MailObject);
				}
				else
				{
				    return mail;
				}
			}
		}

		return mail;					
	}

	public LocalMailOption GetLocalMailBoxItemFromName (string name)
	{
		return LocalMailOptions.Where (s => s.MailObject.LocalName == name).FirstOrDefault ();
		
	}
}
