/*
 * Shows the mailbox inbox button in the lobby when the "Mailbox" experiment is 1, and keeps its
 * badge in step with the mail count. Start wires up the button and hands the badge to
 * MailboxManager. A coroutine then asks for mail every 30 seconds while no MailboxDialog is open,
 * and each answer updates the badge and may offer a limited-time deal from the newest local mail.
 * Clicking the button queues a MailboxDialog unless one is already current.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class MailboxLobbyLogic : MonoBehaviour
{
	public tk2dUIItem InboxButton;
	public UIBadge InboxBadge;
	private static MailboxLobbyLogic m_instance;
	public UILogic UI { get; set; }
	public static MailboxLobbyLogic Instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new MailboxLobbyLogic();
			}
			return m_instance;
		}
	}
	
	void Awake()
	{
		// Awake stores this scene object as the shared instance, so Instance returns it once it
		// has woken.
		m_instance = this;
	}
	
	protected virtual void Start()
	{
		UI = FindObjectOfType<UILogic>();

		if (InboxButton != null)
		{
			if (UserManager.Instance.GetExperiment("Mailbox") == 1)
			{
				InboxButton.gameObject.SetActive(true);
				if (InboxBadge != null)
				{
					MailboxManager.Instance.InboxBadge = InboxBadge;
					InboxBadge.Hide();
					StartCoroutine(CheckUpdateInboxBadge());
				}
				InboxButton.OnClick += InboxButton_OnClick;
			}
			else
			{
				InboxButton.gameObject.SetActive(false);
			}
		}

		// This is an ugly awful hack because we don't have the user data model in place to add mail types dynamically.
		if (UI.CurrentSlotMachineUI == null)
		{
			UserManager.Instance.User.SetResource("mailFreespins", 0);
			UserManager.Instance.User.SetResource("mailFreespinsBetAmountReward", 0);
		}
	}

	protected IEnumerator CheckUpdateInboxBadge()
	{
		while (true)
		{
			// Ends the polling once the badge is gone, so the loop does not outlive it.
			if (InboxBadge == null || InboxBadge.gameObject == null)
			{
				yield break;
			}
						
			// Mail is not requested while a MailboxDialog is open, since that dialog is then
			// showing the mail.
			bool inMainLobby = FindObjectOfType<MailboxDialog>() == null;

			if (inMainLobby)
			{
				RequestInboxBadgeUpdate();
			}

			yield return new WaitForSeconds(30);
		}
	}


	public void RequestInboxBadgeUpdate()
	{
		if (InboxBadge != null &&
			InboxBadge.gameObject != null)
		{
			MailboxManager.Instance.RequestMail(() => 
			    {
					List<Mail> mail = MailboxManager.Instance.GetMail();
					// The badge is checked again here because this callback runs later and the
					// badge may have been destroyed in the meantime; when there is no mail, the
					// badge is left as it was.
					if (mail != null &&
						mail.Count > 0 &&
					    InboxBadge != null &&
						InboxBadge.gameObject != null)
					{
						InboxBadge.Show(mail.Count);

						if (UserManager.Instance.GetExperiment("LocalMailBox") > 0)
						{
							Mail lastMail = mail.FindLast(s => s is LocalMail);

							if (lastMail != null)
							{
								MailboxManager.Instance.TryShowLimitedTimeOfferDialog(UI, lastMail as LocalMail);
							}
						}
					}
				},
				null);
		}
	}

	private void InboxButton_OnClick()
	{
		List<DialogView> dialogs = UI.DialogManager.GetCurrentDialogs();
		// Prevents a second inbox dialog from stacking on one that is already current.
		if (dialogs == null || dialogs.FirstOrDefault(m => m is MailboxDialog) == null)
		{
			MailboxDialog dialog = UI.DialogManager.CreateDialog<MailboxDialog>("MailboxDialog", "DialogPrefabs/");
			dialog.Init("main lobby");
			UI.DialogManager.Queue(dialog);
		}
	}
}
