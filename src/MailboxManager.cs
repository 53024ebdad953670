/*
 * Fetches the player's mailbox from the server, merges it with locally configured mail, and
 * applies claim and hide actions to it. RequestMail starts the download. One of OnSuccess, OnError
 * or OnTimeOut then sets the status, marks the manager initialized and calls the stored completion
 * callback. OnSuccess builds m_mailList through ParseMailbox, which turns each server record into
 * a RemoteMail, replays any stored "Mailbox_<id>" action, creates incentives for some timed mail
 * and appends local mail. HideMail and ClaimMail notify the server or the local mail object, drop
 * the mail from m_mailList and refresh InboxBadge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Talvirio.Api;
using Talvirio.Api.Responses;

public class MailboxManager
{
	public const string MAIL_BOX_EXPERIMENT = "Mailbox";
	public const string LOCAL_MAIL_BOX_EXPERIMENT = "LocalMailBox"; 
	protected const int MAIL_BOX_TIMEOUT = 5;
	
	/// <summary>
	/// RequestMail resets this to false and each of the three response handlers sets it to true, so
	/// IsInitializing reports a request still in flight.
	/// </summary>
	protected bool m_initialized;
	protected MailboxStatus m_status;
	/// <summary>
	/// Each successful parse replaces this whole list; HideMail and ClaimMail remove single entries
	/// from it.
	/// </summary>
	protected List<Mail> m_mailList = new List<Mail>();

	/// <summary>
	/// Holds only the latest RequestMail callback, so a second request made before the first one
	/// answers replaces it.
	/// </summary>
	private Action OnRequestComplete;

	/// <summary>
	/// Optional; when assigned, it is shown with the current mail count after each parse, hide and
	/// claim.
	/// </summary>
	public UIBadge InboxBadge;
	/// <summary>
	/// When null, GetLocalMail adds no local mail.
	/// </summary>
	public LocalMailboxSettings LocalMailBoxSettings;
	
	//
	// Singleton
	//
	
	private static MailboxManager m_instance;
	
	/// <summary>
	/// Created on first access and reused afterwards.
	/// </summary>
	public static MailboxManager Instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new MailboxManager();
			}
			return m_instance;
		}
	}
	
	public bool IsInitializing()
	{
		return m_initialized == false;
	}
	
	public MailboxStatus GetStatus()
	{
		return m_status;
	}
	
	public void RequestMail(Action onComplete = null, Mail specificMail = null)
	{
		// With the experiment off, nothing is requested and onComplete is never invoked.
		if (UserManager.Instance.GetExperiment(MAIL_BOX_EXPERIMENT) == 1)
		{
			OnRequestComplete = onComplete;
			m_initialized = false;
			
			// Fire off a download
			TalvirioCore.Api.GetMailbox(new TalvirioHandler(OnSuccess,OnError,OnTimeOut),MAIL_BOX_TIMEOUT);

			//limited time offer test
			if (UserManager.Instance.GetExperiment(LOCAL_MAIL_BOX_EXPERIMENT) == 1 && specificMail != null && specificMail is LocalMail)
			{
				// Only a LocalMail passed in while the local experiment is on is offered as a
				// limited time dialog. This runs right after the download starts, without waiting
				// for its answer.
				LocalMail  testLocalMail = (LocalMail)specificMail;
				TryShowLimitedTimeOfferDialog(MailboxLobbyLogic.Instance.UI ,testLocalMail);
			} 

		}
	}
	
	
	protected  List<Mail> ParseMailbox( List<MailResult> mailboxData)
	{
		List<Mail> parsedMailList = new List<Mail>();
		
		foreach (var mailData in mailboxData)
		{
			Mail RMNmail = ParseMail(mailData);
			if (RMNmail != null)
			{
				// A stored "Mailbox_<id>" string marks an earlier action that the server has not
				// yet confirmed. A value of "hide" or "claim" is sent again, and the mail is left
				// out of the list whatever the value is. The server success callbacks remove the
				// string.
				if (UserManager.Instance.User.Strings.ContainsKey("Mailbox_" + RMNmail.TalvirioId))
				{
					switch (UserManager.Instance.User.Strings["Mailbox_" + RMNmail.TalvirioId])
					{
						case "hide":
							HideMail (RMNmail);
							break;
						case "claim":
							ClaimMail (RMNmail);
							break;
						default:
							break;
					}
				}
				else
				{
					parsedMailList.Add(RMNmail);

					// The incentive is considered only for mail whose end timestamp falls in the
					// target window and whose type is UpgradeApp, Coupon or FreeSpins.
					if(!string.IsNullOrEmpty(RMNmail.EndTimestamp))
					{

						if(CheckMailIncentiveTargetDate(RMNmail.EndTimestamp))
						{

							if(RMNmail.Type == Mail.MailType.UpgradeApp | RMNmail.Type == Mail.MailType.Coupon | RMNmail.Type == Mail.MailType.FreeSpins)
							{
								// The "Mailbox_Incentive_<id>" flag makes this run once per mail
								// across fetches; ClaimMail clears the flag when the claim
								// succeeds.
								if(!UserManager.Instance.User.HasFlag("Mailbox_Incentive_" + RMNmail.TalvirioId))
								{
									IncentiveManager.Instance.CreateLocalMailboxIncentive(RMNmail.EndTimestamp, RMNmail.Title, RMNmail.TalvirioId, 5000);
									UserManager.Instance.User.SetFlag("Mailbox_Incentive_" + RMNmail.TalvirioId);

									Debug.Log("MailBoxIncentive Created:" + RMNmail.Title +" "+5000);
								}
							}
						}
					}
				}
			}

		}

		// Local mail is placed after the remote mail in the list.
		parsedMailList.AddRange(GetLocalMail()); 
		return parsedMailList;
	}

	protected  List<Mail> GetLocalMail()
	{
		List<Mail> localMail = new List<Mail>();

		if(LocalMailBoxSettings != null)
		{
			// The settings' new local mail is returned only when its conditions pass; otherwise
			// the result is the empty list.
			if(Condition.AreConditionsValid(LocalMailBoxSettings.Conditions))
			{
				return LocalMailBoxSettings.GetNewLocalMail();
			}
		}

		return localMail;
	}
	
	/// <summary>
	/// Returns a RemoteMail built from the JSON payload, or null when anything in parsing throws.
	/// Null strings become empty, and zero or negative ResourceAmount and BetAmount become 0.0, so
	/// a BetAmount of -5 yields 0.0.
	/// </summary>
	protected  Mail ParseMail( MailResult mailData)
	{
		try
		{
			// Deserialize the payload json
			var parsedPayload = JsonConvert.DeserializeObject<MailPayload>(mailData.payload);

			// Create the MailObject
			var mail = new RemoteMail
			{
				// Copy Data from mailData
				TalvirioId = mailData.id == null ? string.Empty : mailData.id,
				ObjectId = parsedPayload.ObjectId == null ? string.Empty : parsedPayload.ObjectId,
				Title = parsedPayload.Title == null ? string.Empty : parsedPayload.Title,
				CustomIconLink = parsedPayload.CustomIconLink == null ? string.Empty : parsedPayload.CustomIconLink,
				FullImageLink = parsedPayload.FullImageLink == null ? string.Empty : parsedPayload.FullImageLink,
				Message = parsedPayload.Message == null ? string.Empty : parsedPayload.Message,
				FreeCredits = parsedPayload.FreeCredits,
				Coupon = parsedPayload.Coupon,
				PackageName = parsedPayload.PackageName == null ? string.Empty : parsedPayload.PackageName,
				PackageAmountOverride = parsedPayload.PackageAmountOverride,
				PackageMultiplier = parsedPayload.PackageMultiplier,
				EndTimestamp = string.IsNullOrEmpty(parsedPayload.EndTimestampString) ? string.Empty : parsedPayload.EndTimestampString,
				IsRemote = true,

                ResourceAmount = (parsedPayload.ResourceAmount > 0) ?parsedPayload.ResourceAmount : 0.0,
                MachineList = parsedPayload.MachineList == null ? string.Empty: parsedPayload.MachineList,
                BetAmount = (parsedPayload.BetAmount> 0) ? parsedPayload.BetAmount : 0.0	,
                StatsKey= parsedPayload.StatsKey == null ? string.Empty: parsedPayload.StatsKey,
                IsUseBonusValue = parsedPayload.IsUseBonusValue

        };
			
			// Special Type conversion
			switch (parsedPayload.Type)
			{
				// Maps the payload's Type text to the enum; any text not listed here falls to the
				// default Message case.
				case "Message":
					mail.Type = Mail.MailType.Message;
					break;
				case "FreeCredits":
					mail.Type = Mail.MailType.FreeCredits;
					break;
				case "OneTimePurchase":
					mail.Type = Mail.MailType.OneTimePurchase;
					break;
				case "UpgradeApp":
					mail.Type = Mail.MailType.UpgradeApp;
					break;
				case "Coupon":
					mail.Type = Mail.MailType.Coupon;
					break;
				case "FreeSpins":
					mail.Type = Mail.MailType.FreeSpins;
					break;
				default:
					mail.Type = Mail.MailType.Message;
					break;
			}

			// Expiry timestamp
			if ((mail.EndTimestamp != null) && (mail.EndTimestamp != string.Empty))
			{
				// A timestamp that DateTime.Parse cannot read throws here, so that mail goes to
				// the catch block and is hidden on the server instead of being listed.
				DateTime expireTimestamp = DateTime.Parse(mail.EndTimestamp);
			}
				
			return mail;
		}
		catch (Exception e)
		{
			// After logging, the broken mail is hidden on the server, and on success its stored
			// "Mailbox_<id>" action is removed. Server errors and timeouts are ignored.
			Debug.LogError("Mailbox : Mail Parsing Error + " + e.ToString() + " " + e.StackTrace);
			
			// Something went terrible wrong! Try to delete it.
			TalvirioCore.Api.HideMail(mailData.id, new TalvirioHandler(
				(ITalvirioResponse response) =>
				{
					if (UserManager.Instance.User.Strings.ContainsKey("Mailbox_" + mailData.id))
					{
						UserManager.Instance.User.Strings.Remove("Mailbox_" + mailData.id);
					}
				},
				(ErrorResponse response) =>
				{
					// Don't Care
				},
				(ErrorResponse response) =>
				{
					// Don't Care
				}));
		}
		
		// ParseMailbox skips null results.
		return null;
	}
	
	public List<Mail> GetMail()
	{
		// Expired mail is collected first and hidden in a second loop, because HideMail removes
		// from m_mailList, and changing a List while a foreach walks it throws
		// InvalidOperationException.
		List<Mail> expiredMailList = new List<Mail>();
		
		//Check for expired mail
		foreach (var mail in m_mailList)
		{
			// Mail whose package is no longer valid is handled the same way as expired mail.
			if (mail.IsExpired() || (!mail.IsPackageValid()))
			{

				//Remove limited time offer items
				if(mail is LocalMail)
				{
					LocalMail expiredMail = mail as LocalMail;

					// For an expired local offer: if the ready-for-viewing flag is set, its
					// duration is reset and it is removed from the claimed set; otherwise it is
					// removed from the active set.
					if(UserManager.Instance.User.HasFlag("LimitedTimeOfferReadyForViewing"))
					{	
						expiredMail.ResetDuration();
						UserManager.Instance.User.LocalMailBoxItemsClaimed.Remove(expiredMail.LocalName);
					}
					else
					{
						UserManager.Instance.User.ActiveLocalMailBoxItems.Remove(expiredMail.LocalName); 
					}
				}

				expiredMailList.Add(mail);
			}
		}
		
		//Remove expired mail
		foreach (var mail in expiredMailList)
		{
			HideMail(mail);
		}
		
		// Returns the field's list itself. A later successful fetch assigns a new list, which
		// callers holding this one do not see.
		return m_mailList;
	}
	
	public void RedeemCouponMail(Mail redeemedMail)
	{
		if (redeemedMail != null)
		{
			// The coupon state is cleared only when this is the recorded coupon mail, but the mail
			// is claimed either way.
			CouponMailRedeemed(redeemedMail);
			
			ClaimMail(redeemedMail);
		}
	}
	
	private bool CouponMailRedeemed(Mail mail)
	{
		// All four conditions must hold: a positive coupon, the redeemed flag set, a non-empty
		// stored coupon id, and that id equal to this mail's TalvirioId. When they do, the coupon
		// id, the coupon resource and the flag are all reset.
		if (mail.Coupon > 0 && UserManager.Instance.User.HasFlag("mailCouponRedeemed"))
		{
			string mailId = UserManager.Instance.User.GetString("mailCouponID");
			
			if(!string.IsNullOrEmpty(mailId) && mailId == mail.TalvirioId)
			{
				UserManager.Instance.User.SetString("mailCouponID", string.Empty);
				UserManager.Instance.User.SetResource("mailCoupon", 0);
				UserManager.Instance.User.UnsetFlag("mailCouponRedeemed");
				return true;
			}
		}
		return false;
	}
	
	public void HideMail(Mail mail)
	{
		// Remote mail is hidden on the server, and the pending "Mailbox_<id>" string is removed
		// only when that call succeeds. If the string exists and the call fails, ParseMailbox
		// sends the action again on the next fetch.
		if (mail.IsRemote)
		{
			TalvirioCore.Api.HideMail(mail.TalvirioId, new TalvirioHandler(
				(ITalvirioResponse response) =>
				{
					if (UserManager.Instance.User.Strings.ContainsKey("Mailbox_" + mail.TalvirioId))
					{
						UserManager.Instance.User.Strings.Remove("Mailbox_" + mail.TalvirioId);
					}
				},
				(ErrorResponse response) =>
				{
					// Don't Care
				},
				(ErrorResponse response) =>
				{
					// Don't Care
				}));
		}
		else if(mail is LocalMail)
		{
			mail.HandleDisableMail();
		}
			
		
		// The mail leaves the local list at once, whatever the server answers.
		m_mailList.Remove(mail);
		
		if(InboxBadge != null)
		{
			InboxBadge.Show(m_mailList.Count);
		}
	}
	
	public void TryShowLimitedTimeOfferDialog(UILogic ui, LocalMail localMail)
	{	

		// Requires the ready-for-viewing flag and the offer being among the player's active local
		// items.
		if(UserManager.Instance.User.HasFlag("LimitedTimeOfferReadyForViewing") && UserManager.Instance.User.ActiveLocalMailBoxItems.Contains(localMail.LocalName))
		{
			if(ui != null)
			{
				// The flag is cleared before the dialog is created, so the offer is attempted once
				// even if no dialog comes back.
				UserManager.Instance.User.UnsetFlag("LimitedTimeOfferReadyForViewing");
				LimitedTimeOfferDialog dialog = ui.DialogManager.CreateDialog<LimitedTimeOfferDialog>("LimitedTimeOfferDialog", "DialogPrefabs/");

				if(dialog != null)
				{
					dialog.Init(LocalMailBoxSettings.LimitedTimeOfferImageURL, ui, localMail);
					ui.DialogManager.Queue(dialog);
				}
			}
		}
	}
	
	public void ClaimMail(Mail mail)
	{
		// Follows the same pattern as HideMail. On success it also clears any outstanding
		// incentive flag for this mail and refreshes incentives.
		if (mail.IsRemote)
		{
			TalvirioCore.Api.ClaimMail(mail.TalvirioId, new TalvirioHandler(
				(ITalvirioResponse response) =>
				{
					if (UserManager.Instance.User.Strings.ContainsKey("Mailbox_" + mail.TalvirioId))
					{
						UserManager.Instance.User.Strings.Remove("Mailbox_" + mail.TalvirioId);
					}

					//check for misiing incentive
					if(UserManager.Instance.User.HasFlag("Mailbox_Incentive_" + mail.TalvirioId))
					{
						UserManager.Instance.User.UnsetFlag("Mailbox_Incentive_" + mail.TalvirioId);
						IncentiveManager.Instance.RefreshIncentives();
					}
				},
				(ErrorResponse response) =>
				{
					// Don't Care
				},
				(ErrorResponse response) =>
				{
					// Don't Care
				}
			
			));
		}
		else if(mail is LocalMail)
		{
			mail.HandleClaimMail();
		}

		m_mailList.Remove(mail);
		
		if(InboxBadge != null)
		{
			InboxBadge.Show(m_mailList.Count);
		}
	}
	
	private void OnSuccess(ITalvirioResponse obj)
	{
		// A response of any other type is logged and dropped. The manager is not marked
		// initialized and the callback is not called, so IsInitializing stays true.
		var response = obj as GetMailboxResponse;
		
		if (response == null)
		{
			Debug.LogError("Unrecognized response to GetCrossGameConfig: " + obj.GetType());
			return;
		}
		
		//
		// Parse the Mailbox
		//
		try
		{
			// If parsing throws, the previous list is kept and the status is still set to Success
			// below.
			m_mailList = ParseMailbox(response.messages);
			if (InboxBadge != null)
			{
				InboxBadge.Show(m_mailList.Count);
			}	
		}
		catch (Exception e)
		{
			Debug.LogError("Mailbox : Parsing Error + " + e.ToString() + " " + e.StackTrace);
		}
		m_status= MailboxStatus.Success;
		m_initialized = true;
		
		if (OnRequestComplete != null)
		{
			OnRequestComplete();
		}
		
		// Logging
		Dictionary<string, object> paramMap = new Dictionary<string, object>();
		paramMap["status"] = "success";
		paramMap["mailCount"] = m_mailList.Count;
		
		// Each mail id is logged under its index; for example, two mails give mail_0 and mail_1
		// beside a mailCount of 2.
		for (int i = 0; i < m_mailList.Count; i++)
		{
			paramMap["mail_" + i] = m_mailList[i].TalvirioId;
		}
		
		StatsManager.Instance.LogEvent("mailboxRequest", paramMap); 
		PivStatManager.Instance.LogEvent("gameplay", "mailbox_request", new Dictionary<string, object>() 
		{ 
            { "value1", m_mailList.Count }
		});
	}
	
	private void OnError(ErrorResponse obj)
	{
		// Error and timeout leave the current mail list unchanged.
		m_status = MailboxStatus.Error;
		m_initialized = true;
		
		if (OnRequestComplete != null)
		{
			OnRequestComplete();
		}
		
		// Logging
		StatsManager.Instance.LogEvent("mailboxRequest", new Dictionary<string, object>
		{
			{"status", "error"},
			{"code", obj.Code}
		});
	}
	
	private void OnTimeOut(ErrorResponse obj)
	{
		m_status = MailboxStatus.Timeout;
		m_initialized = true;
		
		if (OnRequestComplete != null)
		{
			OnRequestComplete();
		}
		
		// Logging
		StatsManager.Instance.LogEvent("mailboxRequest", new Dictionary<string, object>
		{
			{"status", "timeout"},
			{"code", obj.Code}
		});
	}

	//if mail falls within target date; approx 2pm to 10pm in PST = gmt - 8
	private bool CheckMailIncentiveTargetDate(string endTimeStamp)
	{

		// The parsed end time is shifted back eight hours and passes when its hour is 14 to 21.
		// For example, an end hour of 23 becomes 15 and passes, while 07 becomes 23 and fails.
		DateTime mailEndTime = DateTime.Parse(endTimeStamp);
		mailEndTime += TimeSpan.FromHours(-8);

		if(mailEndTime.Hour >= 14 && mailEndTime.Hour < 22)
		{
			Debug.Log("MailBoxIncentive passed");
			return true;
		}

		Debug.Log("MailBoxIncentive was not created");
		return false;
	}
}
