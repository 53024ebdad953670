/*
 * Runs the slot game's on-screen layer: it loads a machine-specific UI prefab, forwards that UI's
 * button presses to subscribers through events, and builds, initialises and queues dialogs through
 * the DialogManager it creates in Start. It also animates short-lived board elements such as win
 * amounts, text, coin effects, toasters and the modal backdrop, mostly with HOTween sequences that
 * clean up in a final callback. Which sale, purchase, out-of-credits, menu or toaster variant to
 * show is decided from experiment values and flags read through UserManager. State is shared
 * through singletons such as UserManager, StatsManager and SlotsAudioManager, and through scene
 * lookups with FindObjectOfType. Most methods rely on Start having created DialogManager and
 * Toaster and wired the BigWin and RateAppFlow events.
 */
using Talvirio;
using Talvirio.Api;
using Talvirio.Api.Responses;
using Assets.SlotMachineLogic;
using Collapsing;
using Engine;
using Facebook.Unity;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class UILogic : MonoBehaviour
{
	/// <summary>
	/// Symbol names per reel, one inner list per reel in layout order, rebuilt by
	/// InitFinalPositionsOverride from the current SlotConfig.
	/// </summary>
	public List<List<string>> ReelLayouts = new List<List<string>>();

	/// <summary>
	/// Per-reel scroll offsets; InitFinalPositionsOverride adds one Vector2.zero for each reel it
	/// reads.
	/// </summary>
	public List<Vector2> ReelScrollPositions = new List<Vector2>();

	/// <summary>
	/// One stop symbol index per reel, each set to 0 when InitFinalPositionsOverride rebuilds the
	/// lists.
	/// </summary>
	public List<int> ReelStopSymbols = new List<int>();

	public Vector2 HorizontalScrollPosition = Vector2.zero;

	/// <summary>
	/// Objects switched on and off together by ActivateUI and DeactivateUI.
	/// </summary>
	public GameObject[] SlotUI;

	public GameObject ModalBG;

	public GameObject HiddenModalBG;

	/// <summary>
	/// Alpha of ModalBG's sprite colour, captured in Start after Modal has been set to Blocked.
	/// </summary>
	private float ModalBGAlpha = 0f;

	public tk2dTextMesh NotifDisplay;

	public tk2dTextMesh LargeNotifDisplay;

	/// <summary>
	/// Template text mesh: ShowBoardWin and ShowBoardText clone it rather than show it, and use its
	/// parent's position as the anchor for the clone.
	/// </summary>
	public tk2dTextMesh BoardWinDisplay;

	public tk2dFontData BigWinFont;

	public tk2dFontData NormalWinFont;

	public GameObject TransitionDialog;

	public GenericTextDialog GenericTextDialog;

	public GameObject FreeSpinSummaryDialog;

	public BigWin BigWin;

	public GameObject BetReminderDialog;

	public tk2dTextMesh BetReminderAmount;

	public RateAppFlow RateAppFlow;

	public GameObject CoinDropEmitter;

	public GameObject CoinExplosion;

	public AchievementDialog AchievementsDialog;

	public TournamentWindow TournamentWindow;

	public YoloTournamentWindow YoloTournamentWindowPrefab;

	public CrossPromoMachineLogic CrossPromoWindow;

	public FlyupText FlyupTextPrefab;

	public Camera FlipCamera;

	public Camera Camera;

	public Shader FlashingShader;

	public Shader NormalShader;

	public ToasterView ToasterPrefab;

	public ToasterView SlicedToasterPrefab;

	public VIPToasterView VIPToasterPrefab;

	public ChallengeToasterView ChallengeToasterPrefab;

	public ChallengeToasterViewV2 ChallengeToasterPrefabV2;

	public ChallengeToasterViewV2 ChallengeToasterForHTML5;

	/// <summary>
	/// Config of the last challenge toaster queued; ShowChallengeToaster dismisses it before
	/// queueing a new one, so a newer challenge toaster replaces the older.
	/// </summary>
	private ToasterConfig ChallengeToasterConfig;

	/// <summary>
	/// Shared by the ticket and challenge-bundle toasters: each slides at x 315 and z -20 from y
	/// 200 down to y 110, taking 0.5 s in, staying 3 s and taking 0.5 s out.
	/// </summary>
	private const float TOASTER_ANIMATION_IN_OUT_TIME = 0.5f;

	private const float TOASTER_ANIMATION_STAY_TIME = 3f;

	private const float TOASTER_POSITION_X = 315f;

	private const float TOASTER_START_POSITION_Y = 200f;

	private const float TOASTER_END_POSITION_Y = 110f;

	private const float TOASTER_POSITION_Z = -20f;

	public DialogManager DialogManager;

	/// <summary>
	/// Created in Start only when ToasterPrefab is assigned; the queue-based toaster methods return
	/// early while it is null.
	/// </summary>
	public ToasterManager Toaster { get; private set; }

	public GameObject DialogLayer;

	public GameObject ModalPrefab;

	public BaseMachineSpecificUI CurrentSlotMachineUI;

	public GameObject SlotMachineUIParent;

	public List<string> MachinesUnlocked { get; private set; }

	public GameObject PurchaseSweetenerLayer;

	public GameObject PurchaseSweetenerScreen;

	private PurchaseSweetener PurchaseSweetenerScreenInstance;

	public ChatUI ChatUI;

	public GameObject ChatUIPrefab;

	public GameObject ChatUILayer;

	/// <summary>
	/// Clone and sequence of the most recent ShowBoardWin call, kept so DestroyBoardWin can remove
	/// them; an earlier board win stops being reachable once a new one starts.
	/// </summary>
	private UnityEngine.Object BoardWinDisplayObject;

	private Sequence BoardWinDisplaySequence;

	private GameLogic m_game;

	/// <summary>
	/// Found lazily with FindObjectOfType and cached; because Unity's null check treats a destroyed
	/// object as null, the next read after the GameLogic is destroyed searches the scene again.
	/// </summary>
	public GameLogic Game
	{
		get
		{
			if (m_game == null)
			{
				m_game = FindObjectOfType<GameLogic>();
			}
			return m_game;
		}
		private set
		{
			m_game = value;
		}
	}

	private SimpleMachineRoot m_simpleRoot;

	/// <summary>
	/// Same lazy lookup and caching as Game, for the SimpleMachineRoot in the scene.
	/// </summary>
	public SimpleMachineRoot SimpleRoot
	{
		get
		{
			if (m_simpleRoot == null)
			{
				m_simpleRoot = FindObjectOfType<SimpleMachineRoot>();
			}
			return m_simpleRoot;
		}
		private set
		{
			m_simpleRoot = value;
		}
	}

	public bool m_overrideFinalPositions;

	private Sequence BigWinTween;

	/// <summary>
	/// Wires the BigWin, RateAppFlow, hidden-backdrop and challenge events and creates the managers
	/// other methods use; the managers initialised here receive the current user and either the
	/// dialog manager or this component.
	/// </summary>
	private void Start()
	{
		MachinesUnlocked = new List<string>();

		FlipCamera.transparencySortMode = TransparencySortMode.Orthographic;

		FlipCamera.gameObject.SetActive(false);

		BigWin.OnShakeScreen += BigWinShake;
		BigWin.OnMusicPlayed += BigWin_OnMusicPlayed;

		RateAppFlow.OnClose += RateAppFlow_OnClose;
		RateAppFlow.OnCreditUpdate += RateAppFlow_OnCreditUpdate;

		// Blocked hides ModalBG through the Modal setter, so the scene starts with no dimmed
		// background.
		Modal = ModalMode.Blocked;
		ModalBGAlpha = ModalBG.GetComponent<tk2dSprite>().color.a;

		tk2dUIItem hiddenModalItem = HiddenModalBG.GetComponent<tk2dUIItem>();
		if (hiddenModalItem != null)
		{
			hiddenModalItem.OnClick += OnHiddenModalClick;
		}

		// Without a ToasterPrefab no ToasterManager exists, and ShowTopToaster,
		// ShowProgressiveToaster, ShowVIPToaster and ShowChallengeToaster then do nothing.
		if (ToasterPrefab != null)
		{
			Toaster = new ToasterManager(ToasterPrefab);
		}

		DialogManager = new DialogManager(this);

		// From here on every challenge interval reported by ChallengeManager reaches
		// ShowChallengeToaster.
		ChallengeManager.Instance.OnChallengeInterval += ShowChallengeToaster;

		EmailRequestManager.Instance.Init(UserManager.Instance.User, DialogManager);
		MachineEventManager.Instance.Init(UserManager.Instance.User, this);
		ZendeskManager.Instance.GetUserData();

		try
		{
			// A ChatUI assigned in the inspector is kept; otherwise one is instantiated under
			// ChatUILayer at a fixed local position and scale, closed, and handed to ChatManager.
			if (ChatUI == null)
			{
				GameObject chatUI = Util.InstantiateOnParent(ChatUIPrefab, ChatUILayer.transform);
				chatUI.transform.localPosition = new Vector3(107.0f, 10.0f, 0.0f);
				chatUI.transform.localScale = new Vector3(39.0f, 39.0f, 1.0f);
				ChatUI = chatUI.GetComponent<ChatUI>();
				ChatUI.Close(false);
				ChatManager.Instance.Init(ChatUI);
			}
		}
		catch (Exception e)
		{
		}
	}

	/// <summary>
	/// Does nothing when a machine UI already exists, so DestroyMachineUI must run first to switch
	/// machines. The prefab name is a UI type plus "MachineSpecificUI", taken from the given
	/// config, else from the managed game config, else "Default"; a MachineUIType of "Classic"
	/// would load Resources/MachineUI/ClassicMachineSpecificUI.
	/// </summary>
	public void InitMachineUI(SlotConfig config = null)
	{
		if (CurrentSlotMachineUI == null)
		{
			string prefab = "DefaultMachineSpecificUI";
			if (config != null && config.MachineUIType != null)
			{
				prefab = config.MachineUIType + "MachineSpecificUI";
			}
			else if (GameConfig.Instance.ManagedGameConfig.MachineUIType != null)
			{
				prefab = GameConfig.Instance.ManagedGameConfig.MachineUIType + "MachineSpecificUI";
			}

			// A name with no matching prefab under Resources/MachineUI leaves res null, and the
			// Instantiate call then throws.
			var res = Resources.Load("MachineUI/" + prefab) as GameObject;
			var uiRoot = GameObject.Instantiate(res, Vector3.zero, Quaternion.identity);
			var uiScript = uiRoot.GetComponent<BaseMachineSpecificUI>();
			uiScript.SlotConfig = config;
			CurrentSlotMachineUI = uiScript;
			
			// The new UI is parented under SlotMachineUIParent and stored before the reel lists
			// are built, since InitFinalPositionsOverride reads it through CurrentSlotMachineUI.
			CurrentSlotMachineUI.gameObject.SetParent(SlotMachineUIParent);

			// This needs the config set on the line above, so it is skipped when config is null,
			// because it reads SlotConfig.ReelCount.
			if (config != null)
			{
				InitFinalPositionsOverride();
			}
		}
	}

	/// <summary>
	/// Rebuilds ReelLayouts and ReelStopSymbols from CurrentSlotMachineUI.SlotConfig, walking
	/// ReelCount reels and copying each WeightedSymbol's name in layout order. For a five-reel
	/// config this yields five name lists and five stops of 0. It needs a machine UI whose
	/// SlotConfig is not null.
	/// </summary>
	public void InitFinalPositionsOverride()
	{
		ReelLayouts = new List<List<string>>();
		ReelStopSymbols = new List<int>();
		for (int r = 0; r < CurrentSlotMachineUI.SlotConfig.ReelCount; r++)
		{
			List<string> reel = new List<string>();
			foreach (WeightedSymbol ws in CurrentSlotMachineUI.SlotConfig.Layout[r])
			{
				reel.Add(ws.Symbol.Name);
			}
			ReelLayouts.Add(reel);
			ReelScrollPositions.Add(Vector2.zero);
			ReelStopSymbols.Add(0);
		}
	}

	/// <summary>
	/// Destroys the machine UI object and clears the reference, so the next InitMachineUI call
	/// builds a fresh one.
	/// </summary>
	public void DestroyMachineUI()
	{
		if (CurrentSlotMachineUI != null)
		{
			Destroy(CurrentSlotMachineUI.gameObject);
			CurrentSlotMachineUI = null;
		}
	}

	/// <summary>
	/// Refreshes the credit display from the user's balance and plays the credit roll-up clip; it
	/// needs a machine UI to exist.
	/// </summary>
	public void RedeemedCreditsDialog_OnClose()
	{
		CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0f, -1f, null);
	}

	public event System.Action OnDialogBlockComplete;

	/// <summary>
	/// True when any dialog DialogManager currently shows has blockingDialog set.
	/// </summary>
	public bool HasDialogBlock()
	{
		return DialogManager.GetCurrentDialogs().Where(d => d.blockingDialog).ToList().Count > 0;
	}

	/// <summary>
	/// Lets a dialog flow tell subscribers that a blocking sequence has ended; RateAppFlow_OnClose
	/// raises the same event.
	/// </summary>
	public void CompleteDialogBlock()
	{
		if (OnDialogBlockComplete != null)
		{
			OnDialogBlockComplete();
		}
	}

	public event System.Action<string> OnRewardRedeemed;

	/// <summary>
	/// Runs the download as a coroutine so the frame loop keeps going while the reward file is
	/// fetched.
	/// </summary>
	void Instance_OnRewardLink(string rewardID)
	{
		StartCoroutine(RedeemReward(rewardID));
	}

	/// <summary>
	/// Fetches the reward's .bytes file from the remote game base, parses it as a UserMod and tries
	/// to apply it to the current user. Only when TryExecuteMod reports success does it log
	/// Reward_Executed with the mod version, refresh the credit display if a machine UI exists, and
	/// raise OnRewardRedeemed with the mod's message. A failed request or a mod that does not apply
	/// changes nothing visible.
	/// </summary>
	public IEnumerator RedeemReward(string rewardID)
	{
		UnityWebRequest usermodwww = UnityWebRequest.Get(PlatformConstants.REMOTE_GAME_BASE + "/Rewards/" + rewardID + ".bytes");
		yield return usermodwww.Send();
		if (UnityWebRequestEx.IsSuccessfulRequest(usermodwww))
		{
			Stream usermodStream = new MemoryStream(usermodwww.downloadHandler.data);
			UserMod mod = new UserMod(usermodStream);
			bool wasModded = true;
			if (mod.TryExecuteMod(UserManager.Instance.User))
			{
				Debug.Log("Delta Mod found");
				StatsManager.Instance.LogEvent("Reward_Executed", new Dictionary<string, object>() { { "Version", mod.Version } });
				if (CurrentSlotMachineUI != null)
				{
					Debug.Log("Mod Credits Updated");
					CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
				}
				if (OnRewardRedeemed != null)
				{
					Debug.Log("Mod Credits Updated");
					OnRewardRedeemed(mod.Message);
				}
			}
		}
		yield return null;
	}

	/// <summary>
	/// Keeps the machine's credit display in step after the rate-app flow changes the balance; it
	/// needs a machine UI to exist.
	/// </summary>
	private void RateAppFlow_OnCreditUpdate()
	{
		CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
	}

	/// <summary>
	/// Escape counts only while UIAdjustmentsAllowed; it closes every dialog, forces a save and
	/// raises OnGotoLobby directly, without the GameLogic and SecondaryUIEnabled checks made by
	/// GotoLobbyAction.
	/// </summary>
	void Update()
	{
		if (UIAdjustmentsAllowed && Input.GetKeyDown(KeyCode.Escape))
		{
			DialogManager.CloseAllDialogs();

			// Force save prior to lobby
			UserManager.Instance.Save(forceSave: true);

			if (OnGotoLobby != null)
			{
				OnGotoLobby(this, EventArgs.Empty);
			}
		}

		// The toaster queue is advanced once per frame from here.
		if (Toaster != null)
		{
			Toaster.Update();
		}
	}

	/// <summary>
	/// Passes BigWin's music event, with its float argument unchanged, on to OnMusicPlayed
	/// subscribers.
	/// </summary>
	void BigWin_OnMusicPlayed(float obj)
	{
		if (OnMusicPlayed != null)
		{
			OnMusicPlayed(obj);
		}
	}

	/// <summary>
	/// Passes BigWin's shake request on to OnShakeScreen subscribers; Start subscribes it to
	/// BigWin.OnShakeScreen.
	/// </summary>
	public void BigWinShake()
	{
		if (OnShakeScreen != null)
		{
			OnShakeScreen();
		}
	}

	/// <summary>
	/// Shows every object in SlotUI and the machine's progressive UI; DeactivateUI reverses both
	/// steps.
	/// </summary>
	public void ActivateUI()
	{
		foreach (var slot in SlotUI)
		{
			slot.SetActive(true);
		}

		if (CurrentSlotMachineUI != null)
		{
			CurrentSlotMachineUI.ShowProgressiveUI();
		}
	}

	public void DeactivateUI()
	{
		foreach (var slot in SlotUI)
		{
			slot.SetActive(false);
		}

		if (CurrentSlotMachineUI != null)
		{
			CurrentSlotMachineUI.HideProgressiveUI();
		}
	}

	/// <summary>
	/// Tournament UI calls are forwarded only when a machine UI exists, so they are harmless in the
	/// lobby.
	/// </summary>
	public void ActivateTournamentUI()
	{
		if (CurrentSlotMachineUI != null)
		{
			CurrentSlotMachineUI.ShowTournamentUI();
		}
	}

	public void DeactivateTournamentUI()
	{
		if (CurrentSlotMachineUI != null)
		{
			CurrentSlotMachineUI.HideTournamentUI();
		}
	}

	public event System.Action OnUIMenuClicked;
	/// <summary>
	/// Menu presses are ignored unless UIAdjustmentsAllowed is set.
	/// </summary>
	public void UIMenu()
	{
		if (UIAdjustmentsAllowed)
		{
			if (OnUIMenuClicked != null)
			{
				OnUIMenuClicked();
			}
		}
	}

	public event System.Action OnUISpin_Down;
	/// <summary>
	/// The spin press is dropped when the user carries the FeatureSpinLocked flag, so subscribers
	/// never see it.
	/// </summary>
	public void UISpin_Down()
	{
		if (OnUISpin_Down != null && !UserManager.Instance.User.HasFlag("FeatureSpinLocked"))
		{
			OnUISpin_Down();
		}
	}

	public event System.Action OnUISpin_Up;
	/// <summary>
	/// The release is forwarded whatever FeatureSpinLocked says, so subscribers can receive an up
	/// with no matching down.
	/// </summary>
	public void UISpin_Up()
	{
		if (OnUISpin_Up != null)
		{
			OnUISpin_Up();
		}
	}

	/// <summary>
	/// This and the UI methods below raise their matching event only when something has subscribed;
	/// with no subscriber the press has no effect.
	/// </summary>
	public event System.Action OnSetAutoSpin;
	public void SetAutoSpin()
	{
		if (OnSetAutoSpin != null)
		{
			OnSetAutoSpin();
		}
	}

	public event System.Action OnUnsetAutoSpin;
	public void UnsetAutoSpin()
	{
		if (OnUnsetAutoSpin != null)
		{
			OnUnsetAutoSpin();
		}
	}

	public event System.Action OnStopAutoSpin;
	public void StopAutoSpin()
	{
		if (OnStopAutoSpin != null)
		{
			OnStopAutoSpin();
		}
	}

	public event System.Action OnUISpin;
	public void UISpin()
	{
		if (OnUISpin != null)
		{
			OnUISpin();
		}
	}

	public event System.Action OnUIAddBet;
	public void UIAddBet()
	{
		if (OnUIAddBet != null)
		{
			OnUIAddBet();
		}
	}

	public event System.Action OnUISubBet;
	public void UISubBet()
	{
		if (OnUISubBet != null)
		{
			OnUISubBet();
		}
	}

	public event System.Action OnUIMaxBet;
	public void UIMaxBet()
	{
		if (OnUIMaxBet != null)
		{
			OnUIMaxBet();
		}
	}

	public event System.Action OnUITransitionConfirm;
	public void UITransitionConfirm()
	{
		if (OnUITransitionConfirm != null)
		{
			OnUITransitionConfirm();
		}
	}

	/// <summary>
	/// Opens the purchase dialog with addCreditsButton as its source.
	/// </summary>
	public void UIShowPurchaseDialog()
	{
		ShowPurchaseDialog("addCreditsButton");
	}

	/// <summary>
	/// Stores the coupon and the mail's id on the user before the purchase dialog opens, then
	/// updates the dialog's coupon display from the same mail.
	/// </summary>
	public void UIShowPurchaseWithCoupon(Mail mail)
	{
		UserManager.Instance.User.SetResource("mailCoupon", mail.Coupon);
		UserManager.Instance.User.SetString("mailCouponID", mail.TalvirioId);
		VIPPurchaseDialog purchaseDialog = ShowPurchaseDialog("coupon");
		purchaseDialog.UpdateCouponGUI(mail);
	}

	/// <summary>
	/// The picker is created and queued for any mail, but only FreeSpins mail initialises it:
	/// MachineList is split on commas into machine names, the mail is attached, and a FreeSpins
	/// stats event records the mail's key and the machines.
	/// </summary>
	public void UIShowMachinePicker(Mail mail)
	{
		GenericMachinePickerDialog gmp = DialogManager.CreateAndQueueDialog<GenericMachinePickerDialog>("GenericSixSlotMachinePickerDialog");
		if (mail.Type == Mail.MailType.FreeSpins)
		{
			string[] machines = mail.MachineList.Split(',');
			gmp.Init(machines, "https://cdn.example/ClassicSlots/FeatureBackgrounds/mail_freespins.png");
			gmp.MailResource = mail;
			StatsManager.Instance.LogEvent("FreeSpins", new Dictionary<string, object>() { { "key" , mail.StatsKey }, { "machines:", machines } });
		}
	}

	/// <summary>
	/// Expects a FreeSpinCalendarItem; its comma-separated MachineList becomes the picker's
	/// machines and the calendar item is attached to the dialog.
	/// </summary>
	public void UIShowMachinePickerAdvent(CalendarItem calendarItem)
	{
		GenericMachinePickerDialog gmp = DialogManager.CreateAndQueueDialog<GenericMachinePickerDialog>("GenericSixSlotMachinePickerDialog");
		string[] machines = (calendarItem as FreeSpinCalendarItem).MachineList.Split(',');
		gmp.Init(machines, "https://cdn.example/ClassicSlots/FeatureBackgrounds/mail_freespins.png");
		gmp.CalendarItemResource = calendarItem;
	}

	/// <summary>
	/// With the MenuDialogV2 experiment on, this toggles: an open V2 menu is closed and null is
	/// returned, so callers must allow null. Otherwise a new menu of the chosen version is created,
	/// initialised with source, queued, and has its click, sound and tournament events wired to
	/// this class.
	/// </summary>
	public MenuDialog OpenMenu(string source = "lobby")
	{
		MenuDialog menuDialog;

		if (UserManager.Instance.GetExperiment("MenuDialogV2") > 0)
		{
			DialogView currentDialog = DialogManager.GetCurrentDialogOfType(typeof(MenuDialogV2));

			if (currentDialog != null)
			{
				(currentDialog as MenuDialogV2).ExternalClose();
				return null;
			}
			else
			{
				menuDialog = DialogManager.CreateDialog<MenuDialogV2>("MenuDialogV2");
				menuDialog.Init(source);
			}
		}
		else
		{
			menuDialog = DialogManager.CreateDialog<MenuDialog>("MenuDialog");
			menuDialog.Init(source);
		}

		DialogManager.Queue(menuDialog);

		menuDialog.OnClick += MenuDialog_OnClick;
		menuDialog.OnSoundSettingsChanged += NotifySoundSettingsChanged;
		menuDialog.OnTournamentSettingsChanged += NotifyTournamentSettings;

		return menuDialog;
	}

	public event System.EventHandler OnGotoLobby;
	/// <summary>
	/// Close only turns Modal off; Map goes through GotoLobby so any PreGotoLobbyAction subscriber
	/// still runs; Purchase opens the purchase dialog with source "menu".
	/// </summary>
	void MenuDialog_OnClick(object sender, MenuEventArgs e)
	{
		switch (e.ClickAction)
		{
			case ClickAction.Close:
				Modal = ModalMode.Off;
				break;
			case ClickAction.Map:
				GotoLobby();
				break;
			case ClickAction.Purchase:
				ShowPurchaseDialog("menu");
				break;
			case ClickAction.Help:
				ShowHelpDialog();
				break;
			case ClickAction.Support:
				// Support depends on two experiments: with Zendesk and BBSZendeskFlow on it opens
				// the email dialog, with only Zendesk on the FAQ, and otherwise a generic dialog.
				if (UserManager.Instance.GetExperiment("Zendesk") > 0)
				{
					if (UserManager.Instance.GetExperiment("BBSZendeskFlow") > 0)
					{
						ZendeskManager.Instance.ShowEmailDialog("csButton");
					}
					else
					{
						ZendeskManager.Instance.ShowFaq();
					}
				}
				else
				{
					// The fallback shows the support address and the user's id; pressing OK logs
					// UI_Menu_Support and starts the support email from the Menu source.
					var dialog = DialogManager.CreateDialog<GenericDialog>("GenericDialog");
					dialog.Init("", "Press OK to send a support email.\nEmail: " + PlatformConstants.SUPPORT_EMAIL + "\nSupport id: " + UserManager.Instance.User.UserID,
						() => {
							StatsManager.Instance.QuickEvent("UI_Menu_Support", true);
							UserManager.Instance.InvokeSupportEmail("Menu");
						}, true, true);
					DialogManager.Queue(dialog);
				}
				break;
			case ClickAction.TermOfService:
				var tosDialog = DialogManager.CreateDialog<TermsOfServiceDialog>("TermsOfService");
				tosDialog.Init();
				DialogManager.Queue(tosDialog);
				break;
			case ClickAction.Marquee:
				var marqueeDialog = DialogManager.CreateDialog<MarqueeDialog>("MarqueeDialog");
				marqueeDialog.Init(PivStatManager.Instance.GetGameLocation());
				DialogManager.Queue(marqueeDialog);
				break;
		}
	}

	public event Action<System.Action> PreGotoLobbyAction;

	/// <summary>
	/// A PreGotoLobbyAction subscriber receives GotoLobbyAction as a continuation and decides
	/// whether and when to run it; with no subscriber it runs at once. The iOS rate-app check runs
	/// straight away in both cases, before any deferred continuation.
	/// </summary>
	public void GotoLobby()
	{
		if (PreGotoLobbyAction != null)
		{
			PreGotoLobbyAction(GotoLobbyAction);
		}
		else
		{
			GotoLobbyAction();
		}
		UserManager.Instance.CheckShouldShowIOSRateApp();
	}

	/// <summary>
	/// Inside a machine scene it leaves only when SecondaryUIEnabled is set and no dialog is
	/// showing, and then calls GameLogic.LoadLobby instead of raising OnGotoLobby, though an
	/// OnGotoLobby subscriber is still required. Without a GameLogic it raises OnGotoLobby. Either
	/// way the user is force-saved first and UI_Menu_ReturnToMap is logged.
	/// </summary>
	void GotoLobbyAction()
	{
		var slotMachine = (GameLogic)FindObjectOfType(typeof(GameLogic));
		if (slotMachine != null) {
			if (slotMachine.SecondaryUIEnabled && DialogManager.GetCurrentDialogs().Count == 0) {
				StatsManager.Instance.QuickEvent("UI_Menu_ReturnToMap");
				if (OnGotoLobby != null) {
					// Force save prior to lobby
					UserManager.Instance.Save(forceSave: true);
					slotMachine.LoadLobby();
				}
			}
		} else {
			StatsManager.Instance.QuickEvent("UI_Menu_ReturnToMap");
			if (OnGotoLobby != null)
			{
				// Force save prior to lobby
				UserManager.Instance.Save(forceSave: true);
				OnGotoLobby(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// Asks GameLogic for its machine info dialog when one is in the scene, then raises
	/// OnDisplayingHelp in either case.
	/// </summary>
	public void ShowHelpDialog()
	{
		StatsManager.Instance.QuickEvent("UI_Menu_Help");
		var slotMachine = (GameLogic) FindObjectOfType(typeof(GameLogic));
		if (slotMachine != null)
		{
			slotMachine.ShowHelpDialog(IndividualMachineInfoDialog.INFO_BUTTON);
		}

		if (OnDisplayingHelp != null)
		{
			OnDisplayingHelp();
		}
	}

	public event System.Action OnSoundSettingsChanged;
	/// <summary>
	/// Notifies subscribers first, then reapplies the game volume from the user's settings.
	/// </summary>
	public void NotifySoundSettingsChanged()
	{
		if (OnSoundSettingsChanged != null)
		{
			OnSoundSettingsChanged();
		}
		UserManager.Instance.UpdateGameVolume();
	}

	public event System.Action OnTournamentSettingsChanged;
	void NotifyTournamentSettings()
	{
		if (OnTournamentSettingsChanged != null)
		{
			OnTournamentSettingsChanged();
		}
	}

	public event System.Action OnDisplayingHelp;

	/// <summary>
	/// Shows a clone of BoardWinDisplay: after motherDelay it appears, scales to scaleDownTarget
	/// over 0.2 s, holds for tweenTime, then moves over 0.5 s to the machine UI's WinDisplay while
	/// shrinking to scaleUpTarget. The last callback destroys the clone and passes value and delta
	/// to UpdateWin. It needs a GameLogic in the scene and a CurrentSlotMachineUI.
	/// </summary>
	public void ShowBoardWin(double value, float time, bool delta, bool scrolling, bool bigwinmode) {
		GameLogic slotMachine = (GameLogic)FindObjectOfType(typeof(GameLogic));

		tk2dTextMesh boardWinInstance = Instantiate(BoardWinDisplay) as tk2dTextMesh;
		boardWinInstance.transform.position = BoardWinDisplay.transform.position;
		boardWinInstance.gameObject.SetActive(false);

		float motherDelay = 0.5f; // reserving an "intro" spot for unanimated, invisible display so the win lingers longer

		// Classic layout and scrolling both drop the intro wait to zero.
		if (slotMachine.CurrentPrimarySlotConfig.ClassicSlotsLayout) {
			motherDelay = 0f;
		}

		if (scrolling) {
			motherDelay = 0;
		}

		// The hold is what is left of time after the intro, the 0.2 s scale and one more second;
		// for time 3 on a non-classic machine without scrolling, 3 - (0.5 + 0.2 + 1) = 1.3 s, and
		// with scrolling 3 - 1.2 = 1.8 s.
		float tweenTime = time - (motherDelay + 0.2f + 1f);
		
		// If tweening through
		double firstMidwayWin = value;
		// When scrolling, a NumberTweenScript counts the text from 0 up to value over the hold
		// time, starting after motherDelay, so the text first shows 0 rather than the final
		// amount.
		if (scrolling) {
			NumberTweenScript numberTween = boardWinInstance.gameObject.AddComponent<NumberTweenScript>();
			numberTween.Tween(0, value, tweenTime, null, motherDelay);
			firstMidwayWin = 0;
		}

		boardWinInstance.text = Util.CreditFormat(firstMidwayWin, false, false, Util.DecimalFormat.OptionalDecimals);

		// Big-win mode places the clone 160 above the template's parent at half scale, in
		// BigWinFont with the flashing shader; normal mode places it 280 above at triple scale, in
		// NormalWinFont with an orange-to-yellow gradient.
		if (bigwinmode)
		{
			
			tweenTime = tweenTime + 0.5f; // prevent animation from overlapping with scaleDown
			
			var bparent = BoardWinDisplay.transform.parent;
			boardWinInstance.transform.position = bparent.position + new Vector3(15f, 160f, 0f);
			boardWinInstance.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			boardWinInstance.font = BigWinFont;
			boardWinInstance.useGradient = false;
			boardWinInstance.color = Color.white;

			boardWinInstance.GetComponent<Renderer>().material.shader = FlashingShader;
		}
		else
		{
			boardWinInstance.transform.position = BoardWinDisplay.transform.parent.position + new Vector3(0f, 280f, 0f);
			boardWinInstance.transform.localScale = new Vector3(3f, 3f, 3f);
			boardWinInstance.font = NormalWinFont;
			boardWinInstance.useGradient = true;
			boardWinInstance.color = new Color(0.99607843f, 0.6392157f, 0.105882354f);
			boardWinInstance.color2 = new Color(0.81960785f, 0.78039217f, 0.011764706f);

			boardWinInstance.GetComponent<Renderer>().material.shader = NormalShader;
		}

		// scale down size for bonus games
		Vector3 scaleDownTarget = new Vector3(1f, 1f, 1f);
		Vector3 scaleUpTarget = new Vector3(0.5f, 0.5f, 0.5f);
		
		// Classic layout overrides the position and scale set above in both modes and uses smaller
		// targets: 0.4 on arrival and 0.3 on the way to WinDisplay.
		if (slotMachine.CurrentPrimarySlotConfig.ClassicSlotsLayout)
		{
			var bparent = BoardWinDisplay.transform.parent;
			boardWinInstance.transform.position = bparent.position + new Vector3(15f, 96f, 0f);
			boardWinInstance.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
			
			scaleDownTarget = new Vector3(0.4f, 0.4f, 0.4f);
			scaleUpTarget = new Vector3(0.3f, 0.3f, 0.3f);
		}
		
		Sequence sequence = new Sequence ();
		sequence.AppendInterval (motherDelay);
		sequence.AppendCallback (
			delegate {
				boardWinInstance.gameObject.SetActive (true);
			});
		sequence.Append(HOTween.To(boardWinInstance.transform, 0.2f, new TweenParms().Prop("localScale", scaleDownTarget)));
		sequence.AppendInterval(tweenTime);
		// The destination is read from WinDisplay's position when the sequence is built, not when
		// the move starts.
		sequence.Append(HOTween.To(boardWinInstance.transform, 0.5f, new TweenParms().Prop("position", CurrentSlotMachineUI.WinDisplay.transform.position).Prop("localScale", scaleUpTarget)));
		sequence.AppendCallback(delegate {
			Destroy(boardWinInstance.gameObject);
			CurrentSlotMachineUI.UpdateWin(value, delta, false, 0f);
		});
		sequence.Play();
		// Only this latest clone and sequence are kept for DestroyBoardWin.
		BoardWinDisplayObject = boardWinInstance;
		BoardWinDisplaySequence = sequence;
	}

	public event Action OnShakeScreen;

	/// <summary>
	/// Removes the last board win clone and completes its sequence; only the most recent
	/// ShowBoardWin call is tracked.
	/// </summary>
	public void DestroyBoardWin()
	{
		if (BoardWinDisplayObject != null)
		{
			Destroy(BoardWinDisplayObject);
		}
		if (BoardWinDisplaySequence != null)
		{
			BoardWinDisplaySequence.Complete();
		}
	}

	/// <summary>
	/// BigWin is activated before FireBigWin so its own components run while it plays.
	/// </summary>
	public void ShowBoardBigWin(float time, BigWinType type, Action actionOnHit)
	{
		BigWin.gameObject.SetActive (true);
		BigWin.FireBigWin (time, type, actionOnHit);
	}

	public void CancelBigWin()
	{
		if (BigWin != null)
		{
			BigWin.CancelBigWin ();
		}
	}

	/// <summary>
	/// Clears the level UI's animations; it needs a machine UI to exist.
	/// </summary>
	public void ClearLevelAnimation()
	{
		CurrentSlotMachineUI.LevelUI.ClearAnimations();
	}

	/// <summary>
	/// Shows a clone of BoardWinDisplay with the given text, scaling it from 3 to 1 in 0.2 s,
	/// holding for time seconds and then destroying it. Unlike ShowBoardWin it moves the template
	/// itself to local (0, 280, 0) and places the clone there, and it keeps no reference, so
	/// DestroyBoardWin does not affect it.
	/// </summary>
	public void ShowBoardText(string text, float time)
	{
		tk2dTextMesh boardWinInstance = Instantiate(BoardWinDisplay) as tk2dTextMesh;
		boardWinInstance.transform.position = BoardWinDisplay.transform.position;
		BoardWinDisplay.transform.localPosition = new Vector3 (0, 280, 0);
		boardWinInstance.text = text;
		boardWinInstance.Commit();

		boardWinInstance.transform.position = BoardWinDisplay.transform.position;
		boardWinInstance.transform.localScale = new Vector3(3f, 3f, 3f);

		Sequence sequence = new Sequence ();
		// The null checks let the callbacks run safely if the clone was destroyed before the
		// sequence reached them.
		sequence.AppendCallback (
			delegate {
				if (boardWinInstance != null)
					boardWinInstance.gameObject.SetActive(true);
			});
		sequence.Append(HOTween.To(boardWinInstance.transform, 0.2f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f))));
		sequence.AppendInterval(time);
		sequence.AppendCallback (
			delegate {
				if (boardWinInstance != null)
					Destroy(boardWinInstance.gameObject);
			});
		sequence.Play();
	}

	/// <summary>
	/// Commit rebuilds the text mesh at once so the new string shows this frame.
	/// </summary>
	public void UpdateNotif(string text)
	{
		if (NotifDisplay != null)
		{
			NotifDisplay.text = text;
			NotifDisplay.Commit();
		}
	}

	/// <summary>
	/// Changes only the large notice's local y and keeps its x and z.
	/// </summary>
	public void SetLargeNotifLocation(float y)
	{
		if (LargeNotifDisplay != null)
		{
			Vector3 pos = LargeNotifDisplay.transform.localPosition;
			pos.y = y;
			LargeNotifDisplay.transform.localPosition = pos;
		}
	}

	/// <summary>
	/// Null or empty text hides the large notice instead of showing a blank one.
	/// </summary>
	public void UpdateLargeNotif(string text)
	{
		if (LargeNotifDisplay != null)
		{
			if (string.IsNullOrEmpty(text))
			{
				LargeNotifDisplay.gameObject.SetActive(false);
			}
			else
			{
				LargeNotifDisplay.gameObject.SetActive(true);
				LargeNotifDisplay.text = text;
				LargeNotifDisplay.Commit();
			}
		}
	}
 
	/// <summary>
	/// Creates, initialises and queues the machine level-up dialog with the machine's name, new
	/// level, granted credits and daily bonus amount.
	/// </summary>
	public void ShowMachineLevelUpDialog(string machineName, int machineLevel, double grantedCredits, double dailyBonusAmount)
	{
		var machineLevelUpDialog = DialogManager.CreateDialog<MachineLevelUpDialog>("MachineLevelUpDialog");
		machineLevelUpDialog.Init(machineName, machineLevel, grantedCredits, dailyBonusAmount);
		DialogManager.Queue(machineLevelUpDialog);
	}

	/// <summary>
	/// Pressing the dialog's action jumps to the high roller machine by raising OnJumpToMachine
	/// with the config's id, "Local" and true; with no subscriber the press only closes the dialog.
	/// </summary>
	public GenericTextDialog ShowHighRollerUnlockDialog(HighRollerConfig config)
	{
		string highrollerText = "Congratulations, you've unlocked the High Roller Machine! You can access it from the lobby.";
		var dialog = ShowGenericTextDialog(highrollerText, () => 
		                                   {
			if (OnJumpToMachine != null)
			{
				OnJumpToMachine(config.Id, "Local", true);
			}
		});
		return dialog;
	}

	/// <summary>
	/// The generic dialog helpers create a dialog from its prefab name, pass their arguments to
	/// Init, queue it and return it so callers can attach more handlers.
	/// </summary>
	public GenericTextDialog ShowGenericTextDialog(string text, Action actionCallback = null, Action action2Callback = null, bool showHeader = true, bool playSound = true,  bool showXButton = false)
	{
		var dialog = DialogManager.CreateDialog<GenericTextDialog>("GenericTextDialog");
		dialog.Init(text, actionCallback, action2Callback, showHeader, playSound, showXButton);
		DialogManager.Queue(dialog);
		return dialog;
	}

	public GenericYesNoDialog ShowGenericYesNoDialog(string text, Action actionCallback, Action action2Callback = null, bool showHeader = true, string yesText = "", string noText = "")
	{
		var dialog = DialogManager.CreateDialog<GenericYesNoDialog>("GenericYesNoDialog");
		dialog.Init(text, actionCallback, action2Callback, showHeader, yesText, noText);
		DialogManager.Queue(dialog);
		return dialog;
	}

	public GenericDialog ShowGenericDialog(string title, string text, Action actionCallback = null, bool showXButton = false, bool closeOnAction = true)
	{
		// CreateAndQueueDialog queues the dialog before Init runs, unlike the neighbouring
		// helpers, which initialise first and queue last.
		var dialog = DialogManager.CreateAndQueueDialog<GenericDialog>("GenericDialog");
		dialog.Init(title, text, actionCallback, showXButton, closeOnAction);
		return dialog;
	}

	public GenericDialog ShowWideGenericDialog(string title, string text, Action actionCallback, bool showXButton = false, bool closeOnAction = true)
	{
		var dialog = DialogManager.CreateDialog<GenericDialog>("GenericDialog");
		// Wide is set before Init so the layout is chosen with it in place.
		dialog.Wide = true;
		dialog.Init(title, text, actionCallback, showXButton, closeOnAction);
		DialogManager.Queue(dialog);
		return dialog;
	}

	public GenericScrollingTextDialog ShowScrollingGenericDialog(string title, string text, Action actionCallback, bool showXButton = false, bool closeOnAction = true)
	{
		var dialog = DialogManager.CreateDialog<GenericScrollingTextDialog>("GenericScrollingTextDialog");
		dialog.Init(title, text, actionCallback, showXButton, closeOnAction);
		DialogManager.Queue(dialog);
		return dialog;
	}

	/// <summary>
	/// Returns null when the config needs no bet selection or the prefab cannot be created;
	/// otherwise the dialog receives the config and the current machine UI.
	/// </summary>
	public SimpleProgressiveBetDialog ShowProgressiveJackpotDialog(SlotConfig config)
	{
		if (! SimpleProgressiveBetDialog.ShouldShowBetSelect(config))
		{
			return null;
		}

		var dialog = DialogManager.CreateDialog<SimpleProgressiveBetDialog>("SimpleProgressiveBetDialog");

		if (dialog == null)
		{
			return null;
		}

		dialog.Init(config, CurrentSlotMachineUI);

		DialogManager.Queue(dialog);

		return dialog;
	}

	/// <summary>
	/// Returns null when no sale is active. A sale marked SkipToBuyPage opens the purchase dialog
	/// directly, with the sale key plus "_skip" as source and the completion callback, and still
	/// returns null, so a null result does not mean nothing was shown. Otherwise the prefab named
	/// by SaleDialogType is created, initialised and queued.
	/// </summary>
	public SaleDialog ShowSaleDialog(Action onPurchaseComplete = null)
	{
		if (SaleManager.Instance.ActiveSale != null)
		{
			if (!SaleManager.Instance.ActiveSale.SkipToBuyPage)
			{
				SaleDialog dialog = null;

				string saleDialogType = this.SaleDialogType();

				// True for users at level 4 or above, false below.
				bool showUnderLevelFourFrameForSaleC = UserManager.Instance.User.Level.LevelNum >= 4;

				dialog = DialogManager.CreateDialog<SaleDialog>(saleDialogType);

				if (dialog != null)
				{
					dialog.Initialize(onPurchaseComplete, showUnderLevelFourFrameForSaleC);
				}


				if (dialog == null)
				{
					return null;
				}
				else
				{
					DialogManager.Queue(dialog);
					return dialog;
				}
			}
			else
			{
				string skipForwardType = SaleManager.Instance.ActiveSale.Key + "_skip";
				Action actionListenerForSweepstakesV2 = onPurchaseComplete;
				
				ShowPurchaseDialog(
					skipForwardType,
					"",
					actionListenerForSweepstakesV2);
			}
		}
		return null;
	}

	public void ShowHotSeatDialog(double bonusCredit)
	{
		var dialog = DialogManager.CreateDialog<HotSeatDialog>("HotSeatDialog");
		dialog.Init(bonusCredit);
		DialogManager.Queue(dialog);
	}

	/// <summary>
	/// Picks the sale prefab name. SaleDialogB is the default; under FTUESaleDialogPriceTestV2, a
	/// non-payer within 7 days of the first call gets SinglePackageSaleDialog when the experiment
	/// value is above 2, else SaleDialogC. With value 3 and 2 days elapsed the result is
	/// SinglePackageSaleDialog, with value 1 it is SaleDialogC, and after 8 days it is SaleDialogB.
	/// </summary>
	public string SaleDialogType()
	{
		Dictionary<string, DateTime> saleTimestamps = UserManager.Instance.User.SaleTimestamps;

		string dialogTypeString = "SaleDialogB";
		if (UserManager.Instance.GetExperiment("FTUESaleDialogPriceTestV2") > 0)
		{
			String ftueSalePlayedKey = "ftue-sale-dialog-timestamp-start";
			if (!saleTimestamps.ContainsKey(ftueSalePlayedKey))
			{
				// The first call under the experiment writes the current UTC time into the user's
				// SaleTimestamps, so the 7-day window counts from that call.
				saleTimestamps[ftueSalePlayedKey] = DateTime.UtcNow;
			}

			if (Util.DaysSinceDate(saleTimestamps[ftueSalePlayedKey]) < 7 && !UserManager.Instance.User.Stats.PayerStatus)
			{
				if (UserManager.Instance.GetExperiment("FTUESaleDialogPriceTestV2") > 2)	
				{
					dialogTypeString = "SinglePackageSaleDialog";
				}
				else
				{
					dialogTypeString = "SaleDialogC";
				}
			}
			Debug.Log("dialogTypeString " + dialogTypeString);
		}

		return dialogTypeString;
	}

	/// <summary>
	/// The caller's callback is attached to the dialog's OnPurchaseComplete event after Init and
	/// before queueing.
	/// </summary>
	public VIPEducationDialog ShowVIPEducationDialog(Action OnPurchaseComplete)
	{
		var dialog = DialogManager.CreateDialog<VIPEducationDialog>("VIPEducationDialog");
		dialog.Init();
		dialog.OnPurchaseComplete += OnPurchaseComplete;
		DialogManager.Queue(dialog);
		return dialog;
	}
	
	/// <summary>
	/// skipQueue goes straight to DialogManager.Queue, and onOpen is added to OnDialogOpen; the
	/// VIPMemberDialogInfo helper below works the same way with its own prefab.
	/// </summary>
	public VIPMemberDialog ShowVIPMemberDialog(bool showIntro, Vector3 from, string source, VIPMemberDialog.AnimationType openAnimation = VIPMemberDialog.AnimationType.Default, Action onOpen = null, bool skipQueue = false)
	{
		var dialog = DialogManager.CreateDialog<VIPMemberDialog>("VIPMemberDialog");
		dialog.Init(showIntro, from, source, openAnimation);
		dialog.OnDialogOpen += onOpen;
		DialogManager.Queue(dialog, skipQueue);
		return dialog;
	}

	public VIPMemberDialogInfo ShowVIPMemberDialogInfo(bool showIntro, Vector3 from, string source, VIPMemberDialog.AnimationType openAnimation = VIPMemberDialog.AnimationType.Default, Action onOpen = null, bool skipQueue = false)
	{
		var dialog = DialogManager.CreateDialog<VIPMemberDialogInfo>("VIPMemberDialogInfo");
		dialog.Init(showIntro, from, source, openAnimation);
		dialog.OnDialogOpen += onOpen;
		DialogManager.Queue(dialog, skipQueue);
		return dialog;
	}

	/// <summary>
	/// Opens the tier reward dialog from the vip2_tier_dialog prefab for the tier just reached.
	/// </summary>
	public VIP2RewardDialog ShowVIPRewardDialog(VIPTier newTier)
	{
		var dialog = DialogManager.CreateDialog<VIP2RewardDialog>("vip2_tier_dialog");
		dialog.Init(newTier);
		DialogManager.Queue(dialog);
		return dialog;
	}
	
	/// <summary>
	/// Fills the dialog with the user, the user's current VIP tier config and the full tier list
	/// from VIPConfig; OnClose is attached only when given.
	/// </summary>
	public VIP2Dialog ShowVIP2Dialog(Action OnClose = null, bool skipQueue = false)
	{
		User usr = UserManager.Instance.User;
		VIPTier vipLevelConfig = usr.GetVIPTierConfig();
		VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		VIPTier[] tiers = vipConfig.Tiers;
		
		var dialog = DialogManager.CreateDialog<VIP2Dialog>("VIP2Dialog");
		dialog.Init(usr, vipLevelConfig, tiers);
		
		if (OnClose != null)
		{
			dialog.OnDialogClosed+=OnClose;
		}
		
		DialogManager.Queue(dialog, skipQueue);
		return dialog;
	}
	
	/// <summary>
	/// With a ResourceConfig present, the paged purchase dialog opens on the requested page.
	/// Otherwise the sweepstakes doggler is hidden and the deluxe or plain purchase dialog opens,
	/// always on MainPage, so page is used only in the first branch.
	/// </summary>
	public VIPPurchaseDialog ShowPurchaseDialog(string source, string sourceSuffix = "", Action onPurchaseComplete = null, string page = "MainPage")
	{

		if (PlatformConstants.GetConfig<ResourceConfig>() != null)
		{
			var dialog = DialogManager.CreateDialog<VIPPurchaseDialogWithPages>("VIPPurchaseDialogWithPages");
			dialog.Initialize(onPurchaseComplete, source, sourceSuffix, page);
			DialogManager.Queue(dialog);
			return dialog;
		}
		else
		{
			SweepstakesEvent sweepstakes = SweepstakesMananger.Instance.GetActiveSweepstakesOrNull();
			// VIPPurchaseDialog_3 when an active sweepstakes awards tickets on purchase, else
			// VIPPurchaseDialog_2; this name is used only for the deluxe dialog, while the other
			// branch always loads VIPPurchaseDialog.
			var purchaseDialogType = sweepstakes != null && sweepstakes.AwardTicketsOnPurchaseData != null ? "VIPPurchaseDialog_3" : "VIPPurchaseDialog_2";
			HideSweepstakesDoggler();

			VIPPurchaseDialog dialog;
			if (CanShowDeluxeCollectBonusBuyPage())
			{
				dialog = DialogManager.CreateDialog<VIPDeluxePurchaseDialog>(purchaseDialogType);
			}
			else
			{
				dialog = DialogManager.CreateDialog<VIPPurchaseDialog>("VIPPurchaseDialog");
			}
			dialog.Initialize(onPurchaseComplete, source, sourceSuffix, "MainPage");
			DialogManager.Queue(dialog);
			return dialog;
		}
		
	}

	/// <summary>
	/// Shows the Bet_Level_Up dialog as the end of the FTUE. Both FTUE flags are set whether or not
	/// the prefab could be created, so a missing prefab still ends the FTUE.
	/// </summary>
	public void ShowFtueLevelUpDialog()
	{
		var levelUpDialog = DialogManager.CreateDialog<LevelUpDialog>("Bet_Level_Up");
		if (levelUpDialog != null)
		{
			UserManager.Instance.User.Level.DialogType = "FtueEnd";
			levelUpDialog.Init(UserManager.Instance.User.Level, true);
			DialogManager.Queue(levelUpDialog);
		}
		else
		{
			Debug.LogError("Missing Bet_Level_Up dialog for FTUE feature");
		}
		UserManager.Instance.User.SetFlag("HasSeenFtueDialog");
		UserManager.Instance.User.SetFlag("Ftue_Has_Ended");
	}

	/// <summary>
	/// Reuses a LevelUpV3Dialog already in the scene rather than creating one; when none exists,
	/// the completion handler runs at once. Spins are shown when the level has a resource grant
	/// with an amount above 0.
	/// </summary>
	public void ShowLevelUpDialog(Level newLevel, bool hasNewBet = false, double newBet = 0)
	{
		LevelUpV3Dialog levelUpV3Dialog = FindObjectOfType<LevelUpV3Dialog>();
		if (levelUpV3Dialog != null)
		{
			bool shouldShowSpins = false;
			if (newLevel.ResourceGrant != null && newLevel.ResourceGrantAmount > 0)
			{
				shouldShowSpins = true;
			}
			levelUpV3Dialog.Init(newLevel, hasNewBet, newBet, this, shouldShowSpins);
			// Subscribing only when no callback is attached stops repeated level-ups from running
			// the completion handler more than once.
			if (!levelUpV3Dialog.HasLevelUpDialogCallBack())
			{
				levelUpV3Dialog.OnComplete += LevelUpDialog_OnComplete;
			}
		}
		else
		{
			LevelUpDialog_OnComplete(this, EventArgs.Empty);
		}

		// These updates run whether or not a level-up dialog was found; UpdateResource needs a
		// machine UI.
		RocketNetwork.Level = newLevel.LevelNum;
		UserManager.Instance.UpdateVIPData();
		CurrentSlotMachineUI.UpdateResource();
		EmailRequestManager.Instance.AttemptToCollect();

		// Under AggressiveMarquee the user string alternates: missing or "email" shows the marquee
		// dialog and stores "marquee"; "marquee" tries an email collection and stores "email".
		// Successive level-ups therefore give marquee, email, marquee, and so on.
		if (UserManager.Instance.GetExperiment("AggressiveMarquee") > 0)
		{
			User user = UserManager.Instance.User;
			
			if (!user.Strings.ContainsKey("AggressiveMarquee"))
			{
				ShowMarqueeDialog();
				user.Strings["AggressiveMarquee"] = "marquee";
			}
			else if (user.Strings["AggressiveMarquee"] == "email")
			{
				ShowMarqueeDialog();
				user.Strings["AggressiveMarquee"] = "marquee";
			}
			else
			{
				EmailRequestManager.Instance.AttemptToCollect(true);
				user.Strings["AggressiveMarquee"] = "email";
			}
		}
	}

	/// <summary>
	/// Going to the wheel from this dialog goes straight to the lobby through OnGotoLobby, without
	/// the checks made by GotoLobby.
	/// </summary>
	public void ShowLevelUpSpinDialog(int level, int spinsGranted)
	{
		var dialog = DialogManager.CreateDialog<LevelUpSpinDialog>("LevelUpSpinDialog");
		dialog.Init(level, spinsGranted);
		dialog.OnGotoWheel += OnLevelUpSpinDialogLobby;
		DialogManager.Queue(dialog);
	}

	private void OnLevelUpSpinDialogLobby()
	{
		if (OnGotoLobby != null)
		{
			OnGotoLobby(this, EventArgs.Empty);
		}
	}

	public event Action OnLevelUpDialogClosed;

	/// <summary>
	/// When the level's DialogType is "Bet", the machine UI's bet reminder is refreshed with
	/// GameLogic's current bet; subscribers are then told the dialog closed, and a level-up ticket
	/// toaster may follow.
	/// </summary>
	void LevelUpDialog_OnComplete(object sender, EventArgs e)
	{
		// If LevelUpBetDialog is open, update the BetReminder display
		if (UserManager.Instance.User.Level.DialogType == "Bet") {
			var slotMachine = (GameLogic)FindObjectOfType(typeof(GameLogic));
			CurrentSlotMachineUI.ShowBetReminder(false, slotMachine.Bet);
		}
	
		if (OnLevelUpDialogClosed != null)
		{
			OnLevelUpDialogClosed();
		}

		CheckNeedToShowTicketRewardToaster("levelUp");
	}

	/// <summary>
	/// Only acts during an active sweepstakes. The source must be "levelUp" or "spin"; any other
	/// value logs an error and returns without granting anything. When the grant is positive, the
	/// tickets are added before the toaster is built.
	/// </summary>
	public void CheckNeedToShowTicketRewardToaster(string source, String machineName = "", bool isMaxBet = false)
	{
		SweepstakesEvent sweepstakes = SweepstakesMananger.Instance.GetActiveSweepstakesOrNull();
		if (sweepstakes != null)
		{
			int ticketsGranted = 0;

			switch (source)
			{
				case "levelUp":
				ticketsGranted = SweepstakesMananger.Instance.GetSweepstakesEntriesForLevelUp();
				break;
				case "spin":
				ticketsGranted = SweepstakesMananger.Instance.GetSweepstakesEntriesForSpin(machineName, isMaxBet);
				break;
				default:
				Debug.LogError("trying to show ticket reward toaster without source");
				return;
			}


			if (ticketsGranted > 0)
			{
				SweepstakesMananger.Instance.IncreaseTicketCountBy(sweepstakes, ticketsGranted);
				// EndCount is read after IncreaseTicketCountBy, so it already includes the new
				// tickets; Count is the amount just granted.
				ToasterConfig toasterConfig = new ToasterConfig {
					AnimateInTimeInSec = TOASTER_ANIMATION_IN_OUT_TIME,
					AnimateStayOnTimeInSec = TOASTER_ANIMATION_STAY_TIME,
					AnimateOutTimeInSec = TOASTER_ANIMATION_IN_OUT_TIME,
					StartPosition = new Vector3(TOASTER_POSITION_X, TOASTER_START_POSITION_Y, TOASTER_POSITION_Z),
					EndPosition = new Vector3(TOASTER_POSITION_X, TOASTER_END_POSITION_Y, TOASTER_POSITION_Z),
					Count = ticketsGranted,
					EndCount = UserManager.Instance.User.SweepstakeCounts[sweepstakes.Key]
				};
				ShowTicketsAwardedToaster(toasterConfig);
			}
		}
	}

	/// <summary>
	/// Fills a toaster already present in the scene; without one the config is dropped.
	/// </summary>
	private void ShowTicketsAwardedToaster(ToasterConfig config)
	{
		var toaster = FindObjectOfType<TicketsAwardedToaster>();
		if (toaster != null)
		{
			toaster.Populate(config);
		}
	}

	/// <summary>
	/// Fills an existing ChallengeBundlesToasterView with the given sprite and a COMPLETED caption,
	/// using the shared toaster timings and positions.
	/// </summary>
	public void ShowChallengeBundlesToaster(String spriteName)
	{
		ToasterConfig toasterConfig = new ToasterConfig
		{
			AnimateInTimeInSec = TOASTER_ANIMATION_IN_OUT_TIME,
			AnimateStayOnTimeInSec = TOASTER_ANIMATION_STAY_TIME,
			AnimateOutTimeInSec = TOASTER_ANIMATION_IN_OUT_TIME,
			StartPosition = new Vector3(TOASTER_POSITION_X, TOASTER_START_POSITION_Y, TOASTER_POSITION_Z),
			EndPosition = new Vector3(TOASTER_POSITION_X, TOASTER_END_POSITION_Y, TOASTER_POSITION_Z),
			Description = "COMPLETED",
			Image = spriteName,
		};
		var toaster = FindObjectOfType<ChallengeBundlesToasterView>();
		if (toaster != null)
		{
			toaster.Populate(toasterConfig);
		}
	}

	public event Action<string, string, bool> OnJumpToMachine;

	/// <summary>
	/// Turns on coin particles with a payout sound and drops the summary dialog in from local y 400
	/// at the machine's z, easing it to the centre over 0.5 s. After 2.5 s more the dialog hides
	/// and emission stops. Needs a GameLogic in the scene.
	/// </summary>
	public void DisplayFreeSpinDialog(double amount)
	{
		var slotMachine = (GameLogic)FindObjectOfType(typeof(GameLogic));

		float zOffset = slotMachine.MainSlot.transform.position.z;

		if (CoinDropEmitter != null)
		{
			CoinDropEmitter.GetComponent<ParticleSystem>().enableEmission = true;
			CoinDropEmitter.SetActive(true);
			SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip, 1f, 0f, -1f, null);
		}
		FreeSpinSummaryDialog.SetActive(true);
		FreeSpinSummaryDialog.GetComponentInChildren<tk2dTextMesh>().text = "You won " + Util.CreditFormat(amount, false, false, Util.DecimalFormat.OptionalDecimals) + " credits!";
		FreeSpinSummaryDialog.GetComponentInChildren<tk2dTextMesh>().Commit();
		FreeSpinSummaryDialog.transform.localPosition = new Vector3(FreeSpinSummaryDialog.transform.localPosition.x, 400, zOffset);

		var fgBG = new Sequence();
		fgBG.Append(HOTween.To(FreeSpinSummaryDialog.transform, 0.5f, new TweenParms().Prop("localPosition", new Vector3(0, 0, FreeSpinSummaryDialog.transform.localPosition.z)).Ease(EaseType.EaseOutBack)));
		fgBG.AppendInterval(2.5f);
		fgBG.AppendCallback(
			delegate {
				FreeSpinSummaryDialog.SetActive(false);
				if (CoinDropEmitter != null)
				{
					CoinDropEmitter.GetComponent<ParticleSystem>().enableEmission = false;
				}
			});
		fgBG.Play();

		// A separate 4 s timer deactivates the emitter, one second after emission stops at 3 s, so
		// coins already emitted can finish falling.
		var loadingScreenTween = new Sequence();
		loadingScreenTween.AppendInterval(4.0f);
		loadingScreenTween.AppendCallback(
			delegate {
				if (CoinDropEmitter != null)
				{
					CoinDropEmitter.SetActive(false);
				}
			});
		loadingScreenTween.Play();
	}

	/// <summary>
	/// False until set, so Escape and the menu button are ignored until gameplay allows UI changes.
	/// </summary>
	private bool uiAdjustmentsAllowed = false;

	public bool UIAdjustmentsAllowed
	{
		get
		{
			return uiAdjustmentsAllowed;
		}
		set
		{
			uiAdjustmentsAllowed = value;
		}
	}

	private ModalMode modal;
	/// <summary>
	/// Off and Blocked both hide ModalBG; Dialog, UI and Machine show it at a per-mode depth on
	/// local z and leave x and y unchanged.
	/// </summary>
	public ModalMode Modal
	{
		get
		{
			return modal;
		}
		set
		{
			modal = value;

			if (modal == ModalMode.Off || modal == ModalMode.Blocked)
			{
				ModalBG.SetActive(false);
			}
			else
			{
				ModalBG.SetActive(true);
				Vector3 pos = ModalBG.transform.localPosition;
				switch (modal)
				{
					case ModalMode.Dialog:
						pos.z = -18.38f; break;
					case ModalMode.UI:
						pos.z = 237.137f; break;
					case ModalMode.Machine:
						pos.z = 998.077f; break;
				}
				
				ModalBG.transform.localPosition = pos;
			}
		}
	}

	/// <summary>
	/// Only one out-of-credits dialog is allowed in the queue. The prefab starts as
	/// OutOfCreditsDialogV2, becomes the cross-promo variant if a promotion offers an
	/// out-of-credits placement, and becomes the rewarded-video variant if an ad is ready; the
	/// video check runs last, so it wins over cross-promo.
	/// </summary>
	public void DisplayOutOfCreditsDialog(Action onPurchaseComplete = null)
	{
		if (!DialogManager.HasDialogQueued(typeof(OutOfCreditsDialogV2)))
		{
			string oocDialogType = "OutOfCreditsDialogV2";
			if (UserManager.Instance.GetExperiment("XPromoOOC") != 0)
			{
				CrossPromotion promo = CrossPromotionManager.GetCrossPromotion();
				if (promo != null && promo.Placements.ContainsKey(CrossPromotion.Placement.Ooc))
				{
					oocDialogType = "OutOfCreditsDialogXPromo";
				}
			}

			if (UserManager.Instance.GetExperiment("RewardedVideo") != 0)
			{
				bool canShowRewarded = true;
				// A value of 1 for RewardedVideoExcludePayers keeps payers from the rewarded-video
				// variant.
				if (UserManager.Instance.GetExperiment("RewardedVideoExcludePayers") == 1)
				{
					canShowRewarded = !UserManager.Instance.User.Stats.PayerStatus;
				}
				
				MoPubConfig moPubConfig = AdPlatformConstants.GetConfig<MoPubConfig>();
				// Only the first rewarded-video ad unit in MoPubConfig is checked for a ready ad.
				if (canShowRewarded && AdManager.Instance.MoPubListener.HasRewardedVideo(moPubConfig.RewardedVideoAdUnits[0]))
				{
					oocDialogType = "OutOfCreditsDialogRewardVideo";
				}
			}

			var dialog = DialogManager.CreateDialog<OutOfCreditsDialogV2>(oocDialogType);
			
			if (dialog != null) 
			{
				dialog.Init(onPurchaseComplete);
				DialogManager.Queue(dialog);
				// Marks DialogManager as being in the out-of-credits state once the dialog is
				// queued.
				DialogManager.OOC = true;
				if (UserManager.Instance.GetExperiment("Purchase_Protection") > 0)
				{
					if (PlatformConstants.PurchaseManager.IsPurchaseProtected())
					{
						StatsManager.Instance.QuickEvent("PurchaseProtectionQualified");
					}
				}
				SlotsAudioManager.Instance.PlaySound("VO_BuyCredits");
			}
			else
			{
				Debug.LogError("This game/app is missing prefab " + oocDialogType);
			}
		}
	}

	/// <summary>
	/// Ends a blocking dialog sequence only when one is in progress; closing the rate-app flow
	/// otherwise raises nothing.
	/// </summary>
	void RateAppFlow_OnClose()
	{
		if (HasDialogBlock())
		{
			if (OnDialogBlockComplete != null)
			{
				OnDialogBlockComplete();
			}
		}
	}

	// Returns true if rate app dialog flow is valid
	public bool TryRateAppFlow(double winMultiplier)
	{
		// The result reflects only the multiplier check; the dialog also needs ShouldShow, so true
		// does not promise that a dialog opened.
		bool canShow = RateAppDialogV2.CanShowFromMultiplier(winMultiplier);

		if (canShow && RateAppDialogV2.ShouldShow())
		{
			var rateAppDialog = DialogManager.CreateAndQueueDialog<RateAppDialogV2>("RateAppDialog_Step1");
			// On close the credit display is refreshed, since the rate-app dialog may have granted
			// credits.
			rateAppDialog.OnClose += () =>
			{
				SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0f, -1f, null);
				CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
			};
		}

		return canShow;
	}

	/// <summary>
	/// Overwrites the config's positions: the toaster ends at y 151.1 and starts 170 higher, at y
	/// 321.1, on the same x and z, then joins the toaster queue.
	/// </summary>
	public void ShowTopToaster(ToasterConfig config)
	{
		if (Toaster == null || config == null)
		{
			return;
		}
		
		config.EndPosition = new Vector3(0f, 151.1f, 297.2f);
		config.StartPosition = config.EndPosition + new Vector3(0f, 170f, 0f);
		Toaster.Queue(config);
	}
	public event Action<float> OnMusicPlayed;

	/// <summary>
	/// Fills a FiveOfAKindToasterView already in the scene; without one the call does nothing.
	/// </summary>
	public void ShowFiveOfAKindToaster(ToasterConfig config)
	{
		var toaster = FindObjectOfType<FiveOfAKindToasterView>();
		if (toaster != null)
		{
			toaster.Populate(config);
		}
	}

	/// <summary>
	/// Fills an existing MachineUnlockedToaster and passes it the list of unlocked machine names.
	/// </summary>
	public void ShowMachineUnlockedToaster(ToasterConfig config, List<String> machinesUnlocked)
	{
		var toaster = FindObjectOfType<MachineUnlockedToaster>();
		if (toaster != null)
		{
			toaster.Populate(config);
			toaster.SetUnlockedMachines(machinesUnlocked);
		}
	}

	/// <summary>
	/// Progressive toasters use the sliced prefab, stay 3 s, and slide from y 329.1 down to 159.1.
	/// </summary>
	public void ShowProgressiveToaster(ToasterConfig config)
	{
		if (Toaster == null || config == null)
			return;
		
		config.Duration = TimeSpan.FromSeconds(3);
		config.EndPosition = new Vector3(0f, 159.1f, 297.2f);
		config.StartPosition = new Vector3(0f, 329.1f, 297.2f);
		config.ToasterPrefabOverride = SlicedToasterPrefab;
		Toaster.Queue(config);
	}

	/// <summary>
	/// VIP toasters stay 6 s and slide from y 329.1 down to 157; the changed config is returned so
	/// callers can refer to it later.
	/// </summary>
	public ToasterConfig ShowVIPToaster(ToasterConfig config)
	{
		if (Toaster == null || config == null)
			return null;

		config.Duration = TimeSpan.FromSeconds(6);
		config.EndPosition = new Vector3(0f, 157f, 297.2f);
		config.StartPosition = new Vector3(0f, 329.1f, 297.2f);
		config.ToasterPrefabOverride = VIPToasterPrefab;
		Toaster.Queue(config);
		return config;
	}

	/// <summary>
	/// Replaces any pending challenge toaster with a new one that stays 6 s. The prefab is the
	/// HTML5 variant when an HTML5SlotLoader is in the scene, else the V2 or original view
	/// depending on ChallengesV2UI. OnInit fills the view when it is created and logs
	/// challengeToasterView with the machine name and challenge key.
	/// </summary>
	public void ShowChallengeToaster(Challenge challenge, double prevProgress, double currentProgress)
	{
		if (Toaster == null)
		{
			return;
		}

		bool isV2 = UserManager.Instance.GetExperiment("ChallengesV2UI") == 1;
		bool isHTML5 = FindObjectOfType<HTML5SlotLoader>() != null;

		if (ChallengeToasterConfig != null)
		{
			Toaster.DismissToaster(ChallengeToasterConfig);
		}

		ToasterConfig toasterConfig = new ToasterConfig
		{
			Duration = TimeSpan.FromSeconds(6),
			EndPosition = new Vector3(0f, 157f, 297.2f),
			StartPosition = new Vector3(0f, 329.1f, 297.2f),
			ToasterPrefabOverride = isHTML5 ? ChallengeToasterForHTML5 : (isV2 ? (ToasterView)ChallengeToasterPrefabV2 : ChallengeToasterPrefab),
			AnimationTime = 1,
			OnInit = (ToasterView toaster) =>
			{
				if (isV2)
				{
					var v2Toaster = toaster as ChallengeToasterViewV2;
					if (v2Toaster != null)
					{
						v2Toaster.InitToaster(challenge, currentProgress);
					}	
				}
				else
				{
					var challengeToaster = toaster as ChallengeToasterView;
					if (challengeToaster != null)
					{
						challengeToaster.InitBar(challenge, prevProgress, currentProgress);
					}
				}

				var slotMachine = (GameLogic)FindObjectOfType(typeof(GameLogic));
				// Stats fall back to this fixed name when no machine or machine config is loaded.
				string machineName = "SentinelPlaceholder";
				if (slotMachine != null && slotMachine.CurrentSlotMachine != null && slotMachine.CurrentSlotMachine.Config != null)
				{
					machineName = slotMachine.CurrentSlotMachine.Config.Name;
				}

				StatsManager.Instance.LogEvent("challengeToasterView", new Dictionary<string, object>()
				{
					{ "source", machineName },
					{ "challengeName", challenge.Key }
				});

			}
		};

		Toaster.Queue(toasterConfig);
		ChallengeToasterConfig = toasterConfig;
	}

	/// <summary>
	/// Shows the marquee dialog only when the feature is on, the account is not yet linked, a
	/// MarqueeRewardsConfig exists and the prefab can be created.
	/// </summary>
	public void ShowMarqueeDialog()
	{
		if (MarqueeRewardsManager.Instance.IsFeatureEnabled() && !MarqueeRewardsManager.Instance.IsLinked())
		{
			var config = PlatformConstants.GetConfig<MarqueeRewardsConfig>();
			if (config != null)
			{
				var dialog = DialogManager.CreateDialog<MarqueeDialog>("MarqueeDialog");
				if (dialog != null)
				{
					dialog.Init(PivStatManager.Instance.GetGameLocation());
					DialogManager.Queue(dialog);
				}
			}
		}
	}

	/// <summary>
	/// The backdrop sits at z 1, or at z -380 while an AchievementInfoDialog is among the current
	/// dialogs; ShowHiddenModalBG uses the same rule.
	/// </summary>
	public void ShowModalBG()
	{
		ModalPrefab.SetActive(true);

		float z = 1;
		if (DialogManager.GetCurrentDialogs().Exists(d => d is AchievementInfoDialog))
		{
			z = -380;
		}

		ModalPrefab.transform.localPosition = new Vector3(ModalPrefab.transform.localPosition.x, ModalPrefab.transform.localPosition.y, z);
	}

	public void HideModalBG()
	{
		if (ModalPrefab != null)
		{
			ModalPrefab.SetActive(false);
		}
	}

	public void ShowHiddenModalBG()
	{
		HiddenModalBG.SetActive(true);

		float z = 1;
		if (DialogManager.GetCurrentDialogs().Exists(d => d is AchievementInfoDialog))
		{
			z = -380;
		}

		HiddenModalBG.transform.localPosition = new Vector3(HiddenModalBG.transform.localPosition.x, HiddenModalBG.transform.localPosition.y, z);
	}

	public void HideHiddenModalBG()
	{
		if (HiddenModalBG != null)
		{
			HiddenModalBG.SetActive(false);
		}
	}

	/// <summary>
	/// Any click on the hidden backdrop closes every dialog.
	/// </summary>
	private void OnHiddenModalClick()
	{
		DialogManager.CloseAllDialogs();
	}

	/// <summary>
	/// Returns false when the real-time tournament manager reports it can show, and also when
	/// tournaments are off for the user, the machine has no tournament config, TournamentsV2 is not
	/// exactly 1, or the machine's bundle disables tournaments.
	/// </summary>
	public static bool CanShowTournamentUI(string machineName)
	{
		if (RTTournamentManager.Instance.CanShow(UserManager.Instance))
		{
			return false;
		}

		// Disabled tournament setting
		bool bundleDisabledTournaments = false;
		BundleDescription bundleDescription = ConfigManager.Instance.Bundles.Find(b => b.Name == machineName);
		if (bundleDescription != null)
		{
			bundleDisabledTournaments = bundleDescription.DisableTournaments;
		}
		if (UserManager.Instance.User.TournamentsDisabled || !GameConfig.Instance.HasTournamentConfigForMachine(machineName) || UserManager.Instance.GetExperiment("TournamentsV2") != 1 ||
			bundleDisabledTournaments)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Cross-promo UI needs a promotion with a machine placement, XPromoMachine above 0, and no
	/// tournament UI for the machine, so the two never show together.
	/// </summary>
	public static bool CanShowCrossPromoUI(string machineName)
	{
		CrossPromotion promo = CrossPromotionManager.GetCrossPromotion();
		if (promo == null)
		{
			return false;
		}

		return !CanShowTournamentUI(machineName) &&
			   UserManager.Instance.GetExperiment("XPromoMachine") > 0 &&
			   promo.Placements.ContainsKey(CrossPromotion.Placement.Machine);
	}

	/// <summary>
	/// Both layer toggles ignore a missing DialogLayer.
	/// </summary>
	public void ShowDialogLayer()
	{
		if (DialogLayer != null)
		{
			DialogLayer.SetActive(true);
		}
	}

	public void HideDialogLayer()
	{
		if (DialogLayer != null)
		{
			DialogLayer.SetActive(false);
		}
	}

	/// <summary>
	/// Activates the coin explosion and deactivates it after 4 s, skipping that step if the object
	/// has been destroyed by then.
	/// </summary>
	public void ShowCoinExplosion()
	{
		CoinExplosion.SetActive(true);
		var loadingScreenTween = new Sequence();
		loadingScreenTween.AppendInterval(4.0f);
		loadingScreenTween.AppendCallback(
			delegate {
				if (CoinExplosion != null)
				{
					CoinExplosion.SetActive(false);
				}
			});
		loadingScreenTween.Play();
	}

	/// <summary>
	/// True when more than DailyBonusMinuteDuration minutes have passed since LastCollection, using
	/// local time; with a duration of 1440 and a collection 23 hours ago this is false. When a
	/// MissionAppConfig exists, an HourlyBonusSession resource count above 0 also makes it true.
	/// </summary>
	public bool CanCollectDailyBonus()
	{
		User userData = UserManager.Instance.User;
		if (PlatformConstants.GetConfig<MissionAppConfig>() != null)
		{
			return ((DateTime.Now - userData.LastCollection) > TimeSpan.FromMinutes(userData.DailyBonusMinuteDuration)) || UserManager.Instance.User.GetResource("HourlyBonusSession").Count > 0;
		}
		else
		{
			return ((DateTime.Now - userData.LastCollection) > TimeSpan.FromMinutes(userData.DailyBonusMinuteDuration));
		}
	}

	/// <summary>
	/// True when the DeluxeUpdatedPurchasePage experiment is above 0; ShowPurchaseDialog uses it to
	/// choose the deluxe purchase dialog.
	/// </summary>
	public bool CanShowDeluxeCollectBonusBuyPage()
	{
		return UserManager.Instance.GetExperiment("DeluxeUpdatedPurchasePage") > 0;
	}

	/// <summary>
	/// These mastery calls go straight to the machine UI and need one to exist.
	/// </summary>
	public void ShowMasteryToaster(MachineMasteryLevel masteryLevel)
	{
		CurrentSlotMachineUI.ShowMasteryToaster(masteryLevel);
	}

	public void UpdateMastery(MachineMasteryLevel masteryLevel)
	{
		CurrentSlotMachineUI.UpdateMastery(masteryLevel);
	}

	public void HideMasteryToaster()
	{
		CurrentSlotMachineUI.HideMasteryToaster(false);
	}

	/// <summary>
	/// Instantiates the sweetener screen under its layer at local zero, hides the dialog layer and
	/// pauses lobby music and credit view; OnPurchaseSweetenerComplete undoes each step when the
	/// sweetener reports completion.
	/// </summary>
	public void OnPurchaseSweetener(bool showStartupAnimation = false)
	{
		if (PurchaseSweetenerScreen)
		{
			GameObject go = (GameObject) GameObject.Instantiate(PurchaseSweetenerScreen);
			PurchaseSweetenerScreenInstance = go.GetComponent<PurchaseSweetener>();
			PurchaseSweetenerScreenInstance.transform.parent = PurchaseSweetenerLayer.transform;
			Vector3 CachedPosition = Vector3.zero;
			PurchaseSweetenerScreenInstance.transform.localPosition = CachedPosition;
			PurchaseSweetenerManager.Instance.SetupPurchaseSweetener(PurchaseSweetenerScreenInstance, OnPurchaseSweetenerComplete, showStartupAnimation);
			HideDialogLayer();

			LobbyBaseBehaviour lobby = (LobbyBaseBehaviour)FindObjectOfType(typeof(LobbyBaseBehaviour));
			if (lobby)
			{
				lobby.StopMusic();
				lobby.PauseCreditView();
			}
		}
	}

	/// <summary>
	/// Destroys the sweetener, restores the dialog layer and lobby, plays the payout sounds and
	/// refreshes credits when a machine UI exists.
	/// </summary>
	private void OnPurchaseSweetenerComplete()
	{
		Destroy(PurchaseSweetenerScreenInstance.gameObject);
		ShowDialogLayer();
		
		LobbyBaseBehaviour lobby = (LobbyBaseBehaviour)FindObjectOfType(typeof(LobbyBaseBehaviour));
		if (lobby)
		{
			lobby.StartMusic();
			lobby.StartCreditView();
		}
		
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0f, -1f, null);
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip, 1f, 0f, -1f, null);

		if (CurrentSlotMachineUI)
		{
			CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
		}
	}

	public void HideSweepstakesDoggler()
	{
		LobbyBaseBehaviour lobby = FindObjectOfType<LobbyBaseBehaviour>();
		if (lobby)
		{
			lobby.HideSweepstakesDoggler();
		}
	}

	/// <summary>
	/// HOTween.From animates from the given uniform x/y scale back to the object's current scale,
	/// keeping z.
	/// </summary>
	public void ZoomScaleFrom(GameObject zoomItem, float scale, float scaleSpeed )
	{
		if( zoomItem != null )
		{
			HOTween.From(zoomItem.transform, scaleSpeed, new TweenParms().Prop("localScale", new Vector3(scale, scale, zoomItem.transform.localScale.z)).Ease (EaseType.EaseInBack));
		}
	}

	/// <summary>
	/// Scales to the target, then on completion sets the active state to setActive and restores the
	/// original scale, so a hidden object comes back at its normal size next time.
	/// </summary>
	public void ZoomScaleTo(GameObject zoomItem, float scale, float scaleSpeed, bool setActive = false)
	{
		if (zoomItem != null)
		{
			Vector3 originalScale = new Vector3(zoomItem.transform.localScale.x, zoomItem.transform.localScale.y, zoomItem.transform.localScale.z);
			Vector3 targetScale = new Vector3(scale, scale, zoomItem.transform.localScale.z);
			
			HOTween.To(zoomItem.transform, scaleSpeed, new TweenParms().Prop("localScale", targetScale).Ease(EaseType.EaseInBack).OnComplete(
			delegate()
			{
				zoomItem.SetActive(setActive);
				zoomItem.transform.localScale = originalScale;
			}));
		}
	}

	/// <summary>
	/// Toggles chat: an open chat closes; otherwise, when chat is online, the first open shows an
	/// intro image and sets SeenVIPChatFTUE, and when offline an inactive-chat image is shown
	/// instead.
	/// </summary>
	public void OpenChatUI()
	{
		if (ChatUI != null)
		{
			if (ChatUI.IsChatOpen())
			{
				ChatUI.Close(true);
			}
			else
			{
				if (ChatManager.Instance.IsChatOnline())
				{
					if (!UserManager.Instance.User.HasFlag("SeenVIPChatFTUE"))
					{
						Util.ShowGenericImageDialog(PlatformConstants.REMOTE_GAME_BASE + "/VIPChatAssets/GameChat_Intro_Dialog.png");
						UserManager.Instance.User.SetFlag("SeenVIPChatFTUE");
					}
					ChatUI.Open(true);
				}
				else
				{
					Util.ShowGenericImageDialog(PlatformConstants.REMOTE_GAME_BASE + "/VIPChatAssets/GameChat_Inactive.png");
				}
			}
		}
	}

	/// <summary>
	/// The dialog is queued before Init; it starts from the admin override date when one is in use,
	/// else from the server time passed in.
	/// </summary>
	public void ShowAdventCalendarDialog(DateTime serverTime)
	{
		var adventCalendarDialog = DialogManager.CreateDialog<AdventCalendarDialog>(AdventCalendarManager.Instance.PrefabToUse);
		DialogManager.Queue(adventCalendarDialog);

		if (AdventCalendarManager.Instance.UsingAminOverrideTime)
		{
			adventCalendarDialog.Init(AdventCalendarManager.Instance.CalendarItems, AdventCalendarManager.Instance.OverrideDate);
		}
		else
		{
			adventCalendarDialog.Init(AdventCalendarManager.Instance.CalendarItems, serverTime);
		}
	}

	/// <summary>
	/// Asks the server for its time, then works out which calendar day it is to decide whether to
	/// open the advent calendar. An admin load closes all dialogs and always opens it; a normal
	/// load opens it unless loadingPage is set and today's collection flag already exists. Nothing
	/// opens when no AdventCalendar event is found.
	/// </summary>
	public void LoadAdventCalendar(bool loadingPage = false, bool isLoadingFromAdmin = false)
	{
		var onServerTime = new TalvirioHandler(response =>
		{
			var serverTimeResponse = (ServerTimeResponse)response;
			var currentServerTime = serverTimeResponse.currentTime;

			GameEvent gameEvent = GameEventManager.Instance.GetEvent("AdventCalendar");
			if (gameEvent != null)
			{
				var eventStartDate = gameEvent.GetNextStartDate();
				// Whole days since the event start, truncated: 2.7 days gives 2, so the flag
				// checked is AdventCollectedOnDay3.
				var daysIn = (int)(currentServerTime - eventStartDate).TotalDays;
				var collectionFlag = "AdventCollectedOnDay" + (daysIn + 1).ToString();

				if (!isLoadingFromAdmin)
				{
					if (!UserManager.Instance.User.HasFlag(collectionFlag) || !loadingPage)
					{
						ShowAdventCalendarDialog(currentServerTime);
					}
				}
				else
				{
					DialogManager.CloseAllDialogs();
					ShowAdventCalendarDialog(currentServerTime);
				}
			
			}

			Debug.Log($"Current Server Time {serverTimeResponse.currentTime}");
		}, error =>
		{
			// A 404 is only logged. Other errors are logged unless cancelled, and show the
			// no-internet dialog unless loadingPage is set.
			switch (error.Code)
			{
				case 404:
					Debug.Log("ServerTime not found");
					break;
				default:
					if (!error.Cancelled)
					{
						Debug.LogError("Failed to fetch ServerTime: " + error.Error);
					}

					if (!loadingPage)
					{
						var dialog = DialogManager.CreateDialog<NoInternetDialog>("NoInternetDialog");
						if (dialog != null)
						{
							dialog.Init();
							DialogManager.Queue(dialog);
						}
					}
					break;
			}
		}, error => { });

		TalvirioCore.Api.GetServerTime(onServerTime, 5);
	}
}
