/*
 * Shows a dialog for one advent calendar reward and delivers that reward when its action button is
 * pressed. Init fills the title, body and images from the given calendar item. It then uses the
 * item's Type string to choose which handler the action button gets. Each handler closes the
 * dialog, does its reward-specific work and then calls ClaimAward, which marks the day as
 * collected on the user and logs an analytics event with the parameters gathered in Init. Init
 * must run before any handler, since the handlers read the stored item, the UILogic and the event
 * parameter dictionary that Init sets.
 */
using System;
using System.Collections.Generic;
using Assets.Payments;
using UnityEngine;

public class CalendarCollectDialog : DialogView
{
	public tk2dSprite Icon;

	public tk2dSprite TagIcon;

	public tk2dSprite BGImage;

	public tk2dTextMesh TitleText;

	public tk2dTextMesh BodyText;

	public tk2dUIItem ActionButton;

	public tk2dUIItem XButton;

	private Action ClickAction;

	private bool CloseOnAction;

	private UILogic UI;

	private CalendarItem CalendarItem;

	private Dictionary<string, object> eventParams;

	/// <summary>
	/// Unity calls Start, which wires the close button here; the action button is wired per item
	/// type in Init instead.
	/// </summary>
	private void Start()
	{
		this.XButton.OnClick += this.XButton_Click;
	}

	public void Init(CalendarItem calendarItem)
	{
		this.CalendarItem = calendarItem;
		this.UI = UnityEngine.Object.FindObjectOfType<UILogic>();
		this.TitleText.text = calendarItem.Title;
		this.BodyText.text = calendarItem.Description;
		// The dictionary is shared with ClaimAward, which sends it with the collected event;
		// GrantCredits adds a credits entry to it before that happens.
		this.eventParams = new Dictionary<string, object>();
		this.eventParams["awardType"] = calendarItem.Type;
		string calendarCollectDialogBGImage = AdventCalendarManager.Instance.CollectDialogBGImage;
		// A sprite from the local collection is used when the collection contains that name, since
		// GetSpriteIdByName returns -1 when it does not. Otherwise the name is handed to
		// Util.LoadRemoteAsset, run as a coroutine on this dialog.
		if (this.BGImage.Collection != null && this.BGImage.Collection.GetSpriteIdByName(calendarCollectDialogBGImage, -1) != -1)
		{
			this.BGImage.SetSprite(calendarCollectDialogBGImage);
		}
		else
		{
			base.StartCoroutine(Util.LoadRemoteAsset(this.BGImage, calendarCollectDialogBGImage, 0.4f, 0.4f, 1, 0f));
		}
		string tagImage = AdventCalendarManager.Instance.TagImage;
		if (this.TagIcon.Collection != null && this.TagIcon.Collection.GetSpriteIdByName(tagImage, -1) != -1)
		{
			this.TagIcon.SetSprite(tagImage);
		}
		else
		{
			base.StartCoroutine(Util.LoadRemoteAsset(this.TagIcon, tagImage, 0.25f, 0.25f, 1, 0f));
		}
		// Without an action button, no type-specific icon, title substitution or handler is set
		// up, so only the close button does anything. A Type matching no case also leaves the
		// button without a handler.
		if (this.ActionButton != null)
		{
			string type = calendarItem.Type;
			switch (type)
			{
			case "FreeCredits":
				if (this.Icon.Collection != null && this.Icon.Collection.GetSpriteIdByName(calendarItem.BigIcon, -1) != -1)
				{
					this.Icon.SetSprite(calendarItem.BigIcon);
				}
				else
				{
					base.StartCoroutine(Util.LoadRemoteAsset(this.Icon, calendarItem.BigIcon, 0.35f, 0.35f, 1, 0f));
				}
				// Replaces the <count> placeholder in the title with the credit amount: a title
				// "Collect <count>" with Credits 500 becomes "Collect 500". The cast requires a
				// FreeCredits item to be a FreeCreditsCalendarItem.
				this.TitleText.text = calendarItem.Title.Replace("<count>", ((FreeCreditsCalendarItem)calendarItem).Credits.ToString());
				this.ActionButton.OnClick += this.GrantCredits;
				break;
			case "OneTimePurchase":
				if (this.Icon.Collection != null && this.Icon.Collection.GetSpriteIdByName(calendarItem.BigIcon, -1) != -1)
				{
					this.Icon.SetSprite(calendarItem.BigIcon);
				}
				else
				{
					base.StartCoroutine(Util.LoadRemoteAsset(this.Icon, calendarItem.BigIcon, 0.35f, 0.35f, 1, 0f));
				}
				this.ActionButton.OnClick += this.OpenSalePage;
				break;
			case "FreeSpin":
				if (this.Icon.Collection != null && this.Icon.Collection.GetSpriteIdByName(calendarItem.BigIcon, -1) != -1)
				{
					this.Icon.SetSprite(calendarItem.BigIcon);
				}
				else
				{
					base.StartCoroutine(Util.LoadRemoteAsset(this.Icon, calendarItem.BigIcon, 0.35f, 0.35f, 1, 0f));
				}
				// Same placeholder substitution as for credits, using the free spin item's
				// ResourceAmount.
				this.TitleText.text = calendarItem.Title.Replace("<count>", ((FreeSpinCalendarItem)calendarItem).ResourceAmount.ToString());
				this.ActionButton.OnClick += this.ApplyFreeSpinResource;
				break;
			case "MailBoxOffer":
				if (this.Icon.Collection != null && this.Icon.Collection.GetSpriteIdByName(calendarItem.BigIcon, -1) != -1)
				{
					this.Icon.SetSprite(calendarItem.BigIcon);
				}
				else
				{
					base.StartCoroutine(Util.LoadRemoteAsset(this.Icon, calendarItem.BigIcon, 0.33f, 0.33f, 1, 0f));
				}
				this.ActionButton.OnClick += this.OpenMailBox;
				break;
			case "UnlockMachine":
			{
				// Machine-based items use the machine name as the sprite name. If the local
				// collection lacks it, a lobby card PNG is fetched from a URL built from the
				// remote game base and that name.
				string machineName = ((UnlockMachineCalendarItem)calendarItem).MachineName;
				if (this.Icon.Collection != null && this.Icon.Collection.GetSpriteIdByName(machineName, -1) != -1)
				{
					this.Icon.SetSprite(machineName);
				}
				else
				{
					string url = PlatformConstants.REMOTE_GAME_BASE + "/Content/LobbyCards/" + machineName + ".png";
					base.StartCoroutine(Util.LoadRemoteAsset(this.Icon, url, 0.26f, 0.26f, 1, 0f));
				}
				// Places the icon at a fixed world position, which is done only for the two
				// machine-based types.
				this.Icon.transform.position = new Vector3(-128f, 0f, 399f);
				this.ActionButton.OnClick += this.LoadMachine;
				break;
			}
			case "Event":
			{
				string machineName = ((EventCalendarItem)calendarItem).MachineName;
				if (this.Icon.Collection != null && this.Icon.Collection.GetSpriteIdByName(machineName, -1) != -1)
				{
					this.Icon.SetSprite(machineName);
				}
				else
				{
					string url = PlatformConstants.REMOTE_GAME_BASE + "/Content/LobbyCards/" + machineName + ".png";
					base.StartCoroutine(Util.LoadRemoteAsset(this.Icon, url, 0.26f, 0.26f, 1, 0f));
				}
				this.Icon.transform.position = new Vector3(-128f, 0f, 399f);
				this.ActionButton.OnClick += this.LoadEventMachine;
				break;
			}
			}
		}
	}

	/// <summary>
	/// Hides the dialog's GameObject, then closes it.
	/// </summary>
	private void XButton_Click()
	{
		base.gameObject.SetActive(false);
		base.Close();
	}

	private void ActionButton_Click()
	{
		base.Close();
		Debug.Log("collect!");
	}

	protected void GrantCredits()
	{
		base.Close();
		// The credit amount is converted to double and added to the user's balance. The user is
		// saved before the slot machine UI, if one is open, is refreshed with the new total.
		double credits = Convert.ToDouble(((FreeCreditsCalendarItem)this.CalendarItem).Credits);
		UserManager.Instance.User.Credits += credits;
		UserManager.Instance.Save(true);
		if (this.UI.CurrentSlotMachineUI != null)
		{
			this.UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
		}
		// Stored before ClaimAward so the logged event carries the granted amount.
		this.eventParams["credits"] = credits;
		this.ClaimAward();
	}

	protected void ApplyFreeSpinResource()
	{
		// When UILogic was found, this closes all dialogs and opens the advent machine picker for
		// this item; the award is claimed either way.
		if (this.UI != null)
		{
			this.UI.DialogManager.CloseAllDialogs();
			this.UI.UIShowMachinePickerAdvent(this.CalendarItem);
		}
		this.ClaimAward();
	}

	protected void PurchasePackage()
	{
		OneTimePurchaseCalendarItem oneTimePurchaseCalendarItem = (OneTimePurchaseCalendarItem)this.CalendarItem;
		PurchasePackage packageByName = PlatformConstants.PurchaseManager.GetPackageByName(oneTimePurchaseCalendarItem.PackageName);
		if (oneTimePurchaseCalendarItem.PackageAmountOverride > 0f || oneTimePurchaseCalendarItem.PackageMultiplier > 1f)
		{
			float creditGrantAmount = oneTimePurchaseCalendarItem.GetCreditGrantAmount();
			CurrencyModule module = new CurrencyModule("Credits", creditGrantAmount, creditGrantAmount, false);
			PackageModuleList overridePackageModuleList = new PackageModuleList(new List<IPackageModule>
			{
				module
			});
			packageByName.OverridePackageModuleList(overridePackageModuleList);
		}
		string src = string.Empty;
		if (this.UI != null)
		{
			base.Close();
			PurchaseExecutor purchaseExecutor = this.UI.DialogManager.CreateDialog<PurchaseExecutor>("PurchaseExecutor", "DialogPrefabs/");
			PurchaseExecutor purchaseExecutor2 = purchaseExecutor;
			purchaseExecutor2.OnSuccess = (Action)Delegate.Combine(purchaseExecutor2.OnSuccess, new Action(delegate()
			{
				this.ClaimAward();
			}));
			purchaseExecutor.Init(packageByName, "adventCalendar", src, true, null);
			this.UI.DialogManager.Queue(purchaseExecutor, true);
		}
	}

	protected void OpenSalePage()
	{
		base.Close();
		// The award is claimed as soon as the purchase dialog is shown, with no wait for a
		// completed purchase.
		this.UI.UIShowPurchaseDialog();
		this.ClaimAward();
	}

	protected void OpenMailBox()
	{
		base.Close();
		MailboxDialog mailboxDialog = this.UI.DialogManager.CreateDialog<MailboxDialog>("MailboxDialog", "DialogPrefabs/");
		mailboxDialog.Init("calendar_collect_dialog");
		this.UI.DialogManager.Queue(mailboxDialog, false);
		this.ClaimAward();
	}

	protected void LoadMachine()
	{
		base.Close();
		UnlockMachineCalendarItem unlockMachineCalendarItem = (UnlockMachineCalendarItem)this.CalendarItem;
		// Loads the machine's slot level from the "Remote" source and consumes its unlock token
		// before the award is recorded.
		Util.LoadSlotLevel(unlockMachineCalendarItem.MachineName, "Remote", false, 0);
		Util.ConsumeUnlockToken(unlockMachineCalendarItem.MachineName);
		this.ClaimAward();
	}

	protected void LoadEventMachine()
	{
		base.Close();
		EventCalendarItem eventCalendarItem = (EventCalendarItem)this.CalendarItem;
		Util.LoadSlotLevel(eventCalendarItem.MachineName, "Remote", false, 0);
		Util.ConsumeUnlockToken(eventCalendarItem.MachineName);
		this.ClaimAward();
	}

	public void ClaimAward()
	{
		// The flag name is a fixed prefix plus the day count: DayCount 3 gives
		// "AdventCollectedOnDay3".
		UserManager.Instance.User.SetFlag("AdventCollectedOnDay" + this.CalendarItem.DayCount);
		StatsManager.Instance.LogEvent("adventCalendarCollected", this.eventParams, false, 0L, false, 0.0);
	}
}
