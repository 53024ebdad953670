using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;
using Engine.Machine;
using Holoville.HOTween;
using Object = UnityEngine.Object;

public class LobbyOrthoLogic : LobbyBaseBehaviour
{
	private float NextActionTime = 0.0f;
	private float NextActionTimeShimmer = 0.0f;
	private const float UpdatePeriod = 0.1f;
	private const string NOTIF_DATE_REMINDER_KEY = "NotifDateReminderKey";
	private const string NOTIF_SHOWN_KEY = "NotifShownKey";
	private const int DEFAULT_EVENT_DIALOG_COOLDOWN_HOURS = 4;

	public LobbyCarousel Carousel = null;
	public Transform CenterLeftAnchor = null;
	public tk2dUIItem NextPageButton = null;
	public tk2dUIItem PrevPageButton = null;
	public tk2dUIItem DailyBonusButton = null;
	public bool EnableDailyBonusBounce = true;
	public GameObject HourlyBonusContainer = null;
	public tk2dUIItem MenuButton = null;
	public tk2dUIItem MenuButtonSM = null;
	public UIBadge MenuBadge = null;
	public tk2dUIItem ChallengeButton = null;
	public GameObject ChallengeButtonDefault = null;
	public tk2dUIItem OfferWallButton = null;
	public DooberEmitter DailyBonusCoinEmitter = null;
	public GameObject DailyBonusAnimationPrefab = null;
	public FlyupText FlyupTextPrefab = null;
	public LobbyPage LobbyPagePrefab = null;
	protected LobbyPage Page = null;


	// containers	
	public Transform PageContainer = null;
	public float PageOffset = 0f;
	public tk2dUIScrollableArea ScrollArea = null;
	public int WheelBonusCollectRequirement = 0;
	public CreditView CreditView = null;
	public LevelView LevelView = null;
	public ResourceView ResourceView = null;
	public LobbyWheel LobbyWheelPrefab = null;
	public Transform WheelContainer = null;
	public GameObject UIContainer = null;

	public tk2dTextMesh DailyBonusText = null;
	public bool ShowTimerThirds = false;
	public tk2dSprite DailyBonusImage = null;
	public tk2dSlicedSprite DailyBonusButtonSprite = null;
	public GameObject DailyBonusActiveLayer = null;
	public GameObject DailyBonusInctiveLayer = null;
	public tk2dSprite DailyTitleSprite = null;
	public GameObject DailyBonusTimerSprite = null;
	public tk2dUIItem RateAppPostBonusUI = null;
	public GameObject RateAppContainer = null;
	public tk2dUIItem RewardVideoPostBonusUI = null;

	public GameObject DailyBonusEventRoot = null;
	public tk2dSprite DailyBonusEventIcon = null;
	public tk2dSprite DailyBonusEventDescription = null;
	public tk2dTextMesh ChallengeCountdownText = null;
	public tk2dTextMesh DailyChallengeCompletedText = null;
	public tk2dTextMesh DailyChallengeEndStartText = null;

	public AudioClip Music;
	AudioSource BackgroundMusic { get; set; }
	public GameObject DailyBonusVFX = null;
	public GameObject BackgroundShimmerVFX = null;
	public GameObject GiftingVFX = null;
	public GameObject VIPVFX = null;
	public MusicIdleFade MusicFader;
	//lobby filters
	public tk2dUIItem LobbyTab_All;
	public tk2dUIItem LobbyTab_Classic;
	public tk2dUIItem LobbyTab_Video;
	public tk2dUIItem LobbyTab_Favorites;
	public tk2dUIItem VIPChatButton;
	public GameObject VIPChatButtonNotif;
	public tk2dTextMesh VIPChatButtonNotifText;
	#region META GAME LOGIC
	#region UNITY_METHODS
	public bool DisableBottomHourlyBonusUpdateGUI { get; set; }

	public override tk2dUIScrollableArea BaseScrollArea { get { return ScrollArea; } }
	public string CurrentFavoriteMachinesString;

	// reusable
	List<LobbyItem> Layout { get; set; }
	
	bool AnimatingPage { get; set; }
	LobbyWheel WheelInstance { get; set; }
	LobbyDailyBonusWheelMachine WheelMachine { get; set; }

	protected float PageUnitWidth { get; set; }
	protected tk2dCamera TK2DCamera { get; set; }
	public UILogic UI { get; set; }

	Sequence DailyBonusBounce { get; set; }
	Vector3 DailyBonusBounceStartingPosition;
	GameObject[] VFXShimmerPool { get; set; }

	bool PageBuilt;
	bool CanShowRewardedVideo;
	UserModNotif ModNotif { get; set; }
	tk2dTextMesh RateAppTimerText { get; set; }
	int CurrentColumn {get; set;}
	private int RewardedVideoDelayCounter  { get; set; }
	#region RANDOM_LOBBY
	List<LobbyItem> GetNewRandomLobbyItemNames()
	{
		List<string> namesToPersistToUser = new List<string>();
		var layoutCopy = ConfigManager.Instance.LobbyLayout;
		layoutCopy.Shuffle(new System.Random());
		foreach (var item in layoutCopy)
		{
			namesToPersistToUser.Add(item.Name);
		}

		UserManager.Instance.User.RandomizedPersistedLobbyOrdering = namesToPersistToUser;
		return layoutCopy;
	}

	List<LobbyItem> GetPersistedLobbyItems()
	{
		var orderedMachinesToReturn = new List<LobbyItem>();
		var user = UserManager.Instance.User;
		var persistedMachineNamesInOrder = user.RandomizedPersistedLobbyOrdering;
		var defaultLobbyConfig = ConfigManager.Instance.LobbyLayout;
		foreach (var machineName in persistedMachineNamesInOrder)
		{
			var item = defaultLobbyConfig.FirstOrDefault(s => s.Name == machineName);
			orderedMachinesToReturn.Add(item);
		}

		return orderedMachinesToReturn;
	}
	#endregion

	public override void Start()
	{
		base.Start();
		UserManager.Instance.MigrateToKeys(UserManager.Instance.User);

		UI = Object.FindObjectOfType<UILogic>();
		
		if (UserManager.Instance.GetExperiment("ShuffleLobbyOrder") > 1 || UserManager.Instance.GetExperiment("BigHitLobbyMaster") == 1)
		{
			var usr = UserManager.Instance.User;
			if (usr.RandomizedPersistedLobbyOrdering != null)
			{
				var persistedRandomizedLobbyList = usr.RandomizedPersistedLobbyOrdering;
				var configLayout = ConfigManager.Instance.LobbyLayout;
				bool configLayoutHasNewItem = configLayout.Any(s => !persistedRandomizedLobbyList.Contains(s.Name));
				if (configLayoutHasNewItem || configLayout.Count != persistedRandomizedLobbyList.Count)
				{
					Layout = GetNewRandomLobbyItemNames();
				}
				else
				{
					Layout = GetPersistedLobbyItems();
				}
			}
			else
			{
				Layout = GetNewRandomLobbyItemNames();

				// randomize the list in config and persist it to user
			}
		}
		else
		{
			Layout = ConfigManager.Instance.LobbyLayout;
		}

		#region NOTIF_SHOW_LOGIC
		if (UI != null)
		{
			if (UI.DialogManager.GetCurrentDialogs().Count == 0)
			{
				UI.HideModalBG();
			}

			if (UserManager.Instance.GetExperiment("AppNotifFlow") == (int)AppNotifFlowExperimentGroup.Default)
			{
				EnableNotif();
			}
			else
			{
				InitNotifDialog(UI);
			}

			ModNotif = UI.DialogManager.CreateDialog<UserModNotif>("UserModNotif", "DialogPrefabs/");
			if (ModNotif != null)
			{
				ModNotif.CloseOnReload = true;
				ModNotif.gameObject.SetActive(false);
				ModNotif.transform.localPosition = new Vector3(0f, 0f, -388.2f);
			}
		}
		#endregion NOTIF_SHOW_LOGIC

		TK2DCamera = Camera.main.GetComponent<tk2dCamera>(); 
		PageUnitWidth = TK2DCamera.nativeResolutionWidth / TK2DCamera.CameraSettings.orthographicSize;

		TK2DCamera.gameObject.SetActive(false);
		TK2DCamera.gameObject.SetActive(true);
		
		InitProgressives();

		if (UserManager.Instance.GetExperiment("XPromoLobbyDialog") != (int)XPromoLobbyDialogGroup.Default && !UserManager.Instance.SeenPromoDialogInSession)
		{
			var promo = CrossPromotionManager.GetCrossPromotion();
			if (promo != null && promo.Placements.ContainsKey(CrossPromotion.Placement.LobbyDialog))
			{
				UserManager.Instance.SeenPromoDialogInSession = true;
				var dialog = UI.DialogManager.CreateDialog<CrossPromoDialog>("XPromoDialog", "DialogPrefabs/");
				dialog.Init(CrossPromotion.Placement.LobbyDialog);
				UI.DialogManager.Queue(dialog);
			}
		}

		BuildPages();

		WheelMachine = new LobbyDailyBonusWheelMachine(GameConfig.Instance.WheelRewards, GameConfig.Instance.WheelRewardPayouts, null, UserManager.Instance.User);
		
		if (Music != null)
		{
			BackgroundMusic = SlotsAudioManager.Instance.Loop(Music, 1f, 0, 5f);
			if (BackgroundMusic)
			{
				BackgroundMusic.outputAudioMixerGroup = SlotsAudioManager.Instance.GetMixerGroup("Music");
				if (UserManager.Instance.User.MuteMusic)
				{
					BackgroundMusic.volume = 0;
				}
				else if (StartLoadingMusic.HasLoadingMusic)
				{
					BackgroundMusic.volume = 0;
					HOTween.To(BackgroundMusic, 2, new TweenParms().Prop("volume", 1));
				}
			}

			if(MusicFader != null)
			{
				MusicFader.Init(BackgroundMusic);

				if(PersistedLogicManager.Instance.AmbientMusicSource != null)
				{
					MusicFader.AddMusicToFade(PersistedLogicManager.Instance.AmbientMusicSource);
				}
			}
		}

		// Add XP multiplier UI.
		double expBadgeMult = UserManager.Instance.GetExpMultiplier("None");
		if (expBadgeMult > 1)
		{
			GameObject expBadge = Resources.Load<GameObject>("DialogPrefabs/ExpBadgeLobby"); 
			if( expBadge == null )
			{
				expBadge = Resources.Load<GameObject>("DialogPrefabs/ExpBadge"); 
			}
			if( expBadge != null )
			{
				expBadge = Util.InstantiateOnParent(expBadge, LevelView.transform.Find("XPAttach"));
				if( expBadge != null )
				{
					ExpBadge uiBadge = expBadge.GetComponent<ExpBadge>();
					if (uiBadge != null)
					{
						uiBadge.Init(expBadgeMult);
					}
				}
			}
		}

		// Setup credits UI.
		if( CreditView != null )
		{
			CreditView.ListenForChanges(UserManager.Instance.User);
		}
		
		if( LevelView != null )
		{
			LevelView.ListenForChanges(UserManager.Instance.User);
		}
		
		if( ResourceView != null )
		{
			ResourceView.ListenForChanges(UserManager.Instance.User);
		}

		if (DailyBonusButton != null)
		{
			DailyBonusButton.OnClick += BonusButton_OnClick;
		}

		if (NextPageButton != null)
		{
			NextPageButton.OnClick += NextPageButton_OnClick;
		}

		if (PrevPageButton != null)
		{
			PrevPageButton.OnClick += PrevPageButton_OnClick;
		}

		if (MenuButton != null)
		{
			MenuButton.OnClick += OnMenuButtonClick;
		}

		if (MenuButtonSM != null)
		{
			MenuButtonSM.OnClick += OnMenuButtonClick;
		}

		if(MenuButton != null && MenuButtonSM != null){
			if (UserManager.Instance.GetExperiment("PiggyBank") == 1)
			{
				MenuButton.gameObject.SetActive(false);
				MenuButtonSM.gameObject.SetActive(true);
			}
			else
			{
				MenuButton.gameObject.SetActive(true);
				MenuButtonSM.gameObject.SetActive(false);
			}
		}

		if( MenuBadge != null )
		{
			if (UserManager.Instance.GetExperiment("NewEmailFLow") != 1 ||
				EmailRequestManager.Instance.HasAlreadyRegisteredEmail())
			{
				MenuBadge.gameObject.SetActive(false);
			}
			else
			{
				MenuBadge.gameObject.SetActive(true);
				MenuBadge.Show(1);
			}
		}

		if (ChallengeButton != null)
		{
			ChallengeButton.OnClick += OnChallengeButtonClick;
		}

		if (Carousel != null)
		{
			if (UserManager.Instance.GetExperiment("LargeLobbyCarousel") == (int)LargeLobbyCarouselExpGroups.DefaultCarousel)
			{
				Carousel.gameObject.SetActive(false);
			}
			else
			{
				if (CenterLeftAnchor != null)
				{
					int defaultPixelsShiftRight = 38;
					int addPixelsPer80PixelsShiftedLeft = 2;
					float shiftLeftLevel = ((-CenterLeftAnchor.position.x * 9) - 240) / 80;
					float carouselShift = defaultPixelsShiftRight + (addPixelsPer80PixelsShiftedLeft * shiftLeftLevel);
					Shift(CenterLeftAnchor.position.x + carouselShift);
				}
				else
				{
					Shift(11.5f);
				}
			}

			if (PlatformConstants.hasPhoneNotch)
			{
				Carousel.gameObject.transform.Translate(3f,0f,0f);
			}
		}

		if (OfferWallButton != null)
		{
			OfferWallButton.gameObject.SetActive(false);
		}

		if (RateAppPostBonusUI != null && PlatformConstants.GetConfig<RateAppConfig>() != null)
		{
			var timerTransform = RateAppPostBonusUI.transform.Find("Text");
			if (timerTransform != null)
			{
				RateAppTimerText = timerTransform.GetComponent<tk2dTextMesh>();
			}
			RateAppPostBonusUI.OnClick += () =>
			{
				#if !UNITY_IPHONE
				UI.DialogManager.CreateAndQueueDialog<RateAppDialogV2>("RateAppDialog_Step1", false, "DialogPrefabs/");
				#else
				ObmeLorMachineClickReporter.StartProfileForName("RateAppDialog");
				UI.DialogManager.CreateAndQueueDialog<RateAppDialogV2>("RateAppDialog_Step1", false, "DialogPrefabs/");
				#endif
			};

			RateAppPostBonusUI.gameObject.SetActive(false);
		}

		if(RewardVideoPostBonusUI != null)
		{
			if(UserManager.Instance.GetExperiment("RewardedVideo2") == (int)RewardedVideoExperimentGroup.Group1)
			{
				RewardVideoPostBonusUI.OnClick += () => {
					AdManager.Instance.MoPubListener.ShowDailyBonusRewardedVideo();
				#if UNITY_IPHONE
				ObmeLorMachineClickReporter.StartProfileForName("DailyBonusRewardedVideo");
				#endif
				};
			}
			RewardVideoPostBonusUI.gameObject.SetActive(false);
		}

		if(BackgroundShimmerVFX != null)
		{
			VFXShimmerPool = new GameObject[6];
			for (int i = 0; i < VFXShimmerPool.Length; i++)
			{
				GameObject shimmer = Object.Instantiate(BackgroundShimmerVFX) as GameObject;
				shimmer.SetActive(false);

				VFXShimmerPool[i] = shimmer;
			}
		}

		if (!PersistedLogicManager.Instance.TournamentManager.Ready && !PersistedLogicManager.Instance.TournamentManager.InializingUser)
		{
			PersistedLogicManager.Instance.TournamentManager.GetPlayer();
		}

		LoadEventDialogs();
		IncentiveManager.Instance.FlushAndCreateEventStartIncentive(); 
		IncentiveManager.Instance.FlushAndCreateSweepstakesIncentives();

		if (ChallengeButton != null)
		{
			if (UserManager.Instance.GetExperiment("ChallengesV2UI") == 1)
			{
				EnableChallengeButton(ChallengeManager.Instance.CanShowChallengeButton());
		 	}
			else
			{
				EnableChallengeButton(ChallengeManager.Instance.ActiveChallenge != null);
			}
			
			StartCoroutine(UpdateChallengeTimer());
		}

		if(ChatManager.Instance.IsActive()){
			if(VIPChatButton != null){
				VIPChatButton.gameObject.SetActive(true);
				VIPChatButton.OnClick += VIPChatOnClick;
			}
			if(VIPChatButtonNotif != null){
				VIPChatButtonNotif.SetActive(false);
				ChatManager.Instance.OnMessageCountChanged += OnNewChatMessage;
			}
			OnNewChatMessage(null, null);

			if(UI.ChatUI != null && UI.ChatUI.IsChatOpen()){
				UI.ChatUI.Open(animate: false);
			}

		}else if(VIPChatButton != null){
			VIPChatButton.gameObject.SetActive(false);
		}

		StartCoroutine(UpdateHourlyBonusTimer());

		PersistedLogicManager.Instance.CheckForCompletedTournamentsWhereRewardsWereNotAccepted();

		PostStart();
		if( Page != null )
		{
			if( ConfigManager.Instance.UnlockMachineCosts != null && 
					!string.IsNullOrEmpty(ConfigManager.Instance.LastMachine) )
			{
				CurrentColumn = Page.GetColumnForMachine(ConfigManager.Instance.LastMachine);
				var newLocation = -CurrentColumn * Page.SingleCardWidth;
				PageContainer.position = new Vector3(newLocation, PageContainer.position.y, PageContainer.position.z);
			}
			else
			{
				float xPos = (float) UserManager.Instance.User.LastLobbyPosition;
				if (xPos == 0)
					xPos = PageContainer.position.x;
				PageContainer.position = new Vector3(xPos, PageContainer.position.y, PageContainer.position.z);
			
				CurrentColumn = Page.GetNearestColumn( PageContainer.position.x );
			}
		}else{
			CurrentColumn = 0;
		}

		SlotsAudioManager.Instance.UnsetOverrideMixer();
		PersistedLogicManager.Instance.SetAmbienceMusicOutputGroup();
		StatsManager.Instance.AppendGeneralHeartbeatStatsData("PlayerView", "Lobby");
		MarqueeRewardsConfig marqueeConfig = PlatformConstants.GetConfig<MarqueeRewardsConfig>();
		if(marqueeConfig != null){ 
			if(UserManager.Instance.User.Level.LevelNum >= marqueeConfig.ShowAtLevel || UserManager.Instance.GetExperiment("AggressiveMarquee") > (int)AggressiveMarqueeExperimentGroup.Default){
				if( !UserManager.Instance.User.HasFlag("MarqueeDialog")){
					UI.ShowMarqueeDialog();
				}
			}
		}
		if(UserManager.Instance.GetExperiment("DisableCRMIntervention") == (int)CrmInterventionExperimentGroup.Default){
			var intervention = ConfigManager.Instance.GetActiveIntervention();
			if (intervention != null && intervention.Type != InterventionType.None)
			{
				intervention.Fire(UI);
			}
		}

		bool isOffline = !Util.NetworkAvailable();

		if (UserManager.Instance.User.HasFlag("Ftue_Has_Ended") && !isOffline)
		{
			AdManager.Instance.MoPubListener.LoadRewardedVideos("lobby_rewarded_video");
		}

		if(!UserManager.Instance.User.HasFlag("Ftue_HBO_Bonus_Has_Ended") && UserManager.Instance.User.HasFlag("Ftue_Has_Entered_Has_Entered_Double_HBO")
			&& UserManager.Instance.User.HasString("FtueHboCreationTime") && UserManager.Instance.User.HasString("FtueHboTargetTime"))
		{
			if (UserManager.Instance.User.HasFlag("FtueHboNextDayBonusActive"))
			{
				if (!string.IsNullOrEmpty(UserManager.Instance.User.GetString("FtueHboCreationTime")) &&
					!string.IsNullOrEmpty(UserManager.Instance.User.GetString("FtueHboTargetTime")))
				{
					DateTime creationDate =  DateTime.Parse(UserManager.Instance.User.Strings["FtueHboCreationTime"]);
					DateTime finishDate = DateTime.Parse(UserManager.Instance.User.Strings["FtueHboTargetTime"]);

					HourlyBonusOverride checkNextDayBonus = new HourlyBonusOverride(creationDate, finishDate, 1000, 0, 24, true);
					if (checkNextDayBonus.IsActive())
					{
						Debug.Log("Adding Next day Ftue Hourly Bonus Override");
						ConfigManager.Instance.HourlyBonusOverrides.Insert(0, new HourlyBonusOverride(creationDate, finishDate, 1000, 0, 24, true));
					}
					else
					{
						Debug.Log("Adding Next day Ftue Hourly Bonus Override");
						ConfigManager.Instance.HourlyBonusOverrides.Add(new HourlyBonusOverride(creationDate, finishDate, 1000, 0, 24, true));
					}
				}
			}
			else if (UserManager.Instance.User.HasFlag("FtueHboHourlyBonusActive"))
			{
				if (!string.IsNullOrEmpty(UserManager.Instance.User.GetString("FtueHboCreationTime")) &&
					!string.IsNullOrEmpty(UserManager.Instance.User.GetString("FtueHboTargetTime")))
				{
					Debug.Log("Adding Ftue HBO hourly bonus");

					DateTime creationDate =  DateTime.Parse(UserManager.Instance.User.Strings["FtueHboCreationTime"]);
					DateTime finishDate = DateTime.Parse(UserManager.Instance.User.Strings["FtueHboTargetTime"]);
					ConfigManager.Instance.HourlyBonusOverrides.Insert(0, new HourlyBonusOverride(creationDate, finishDate, 1000, 0, 24, true));
				}
			}
		}

		AdManager.Instance.MoPubListener.LoadRewardedVideos("lobby");
		PivStatManager.Instance.InitFeatureNames();
	}

	private void EnableChallengeButton(bool show)
	{
		ChallengeButton.gameObject.SetActive(show);
		if ( ChallengeButtonDefault != null )
		{
			ChallengeButtonDefault.gameObject.SetActive(!show);
		}
	}

	private void EnableNotif()
	{
		var initializer = Object.FindObjectOfType<DynamicParseInitializeBehaviour>();
		if (initializer != null)
		{
			initializer.Init();
		}
	}

	private void InitNotifDialog(UILogic ui)
	{
		if (UserManager.Instance.User.HasFlag(NOTIF_SHOWN_KEY))
		{
			EnableNotif();
			return;
		}

		Action onYes = delegate
		{
			EnableNotif();
			UserManager.Instance.User.SetFlag(NOTIF_SHOWN_KEY);
			UserManager.Instance.Save(forceSave:true);
			StatsManager.Instance.QuickEvent("NotifClickedYes");
		};

		Action onNo = delegate
		{
			if (!UserManager.Instance.User.Dates.ContainsKey(NOTIF_DATE_REMINDER_KEY))
				UserManager.Instance.User.Dates.Add(NOTIF_DATE_REMINDER_KEY, DateTime.Now);
			else
				UserManager.Instance.User.Dates[NOTIF_DATE_REMINDER_KEY] = DateTime.Now;

			UserManager.Instance.Save(forceSave: true);
			StatsManager.Instance.QuickEvent("NotifClickedYes");
		};

		bool hasBeenAsked = false;
		if (!UserManager.Instance.User.Dates.ContainsKey(NOTIF_DATE_REMINDER_KEY))
		{
			hasBeenAsked = true;
		}
		else
		{
			DateTime dateToCheck = UserManager.Instance.User.Dates[NOTIF_DATE_REMINDER_KEY];
			if (DateTime.Now >= dateToCheck.AddDays(3))
			{
				hasBeenAsked = true;
			}
		}

		if (UserManager.Instance.User.HasFlag(NOTIF_SHOWN_KEY))
		{
			hasBeenAsked = false;
		}

		if (hasBeenAsked)
		{
			ui.ShowGenericYesNoDialog("Would you like to get extra rewards through notifications?", onYes, onNo, true);
		}
	}

	private void LoadEventDialogs()
	{
		var allEvents = GameEventManager.Instance.ActivePromotionEvents(true);
		if (allEvents != null && allEvents.Count > 0)
		{
			PromotionEvent ev = allEvents[0];
			var timestamps = UserManager.Instance.User.Dates;
			var eventDialogKey = ev.GetDialogSeenKey(); 
			if (!timestamps.ContainsKey(eventDialogKey) || 
				(DateTime.Now - timestamps[eventDialogKey]).TotalHours >= DEFAULT_EVENT_DIALOG_COOLDOWN_HOURS) //we can do a load of a promotion event right away. 
			{
				UnityRunner.Instance.StartCoroutine(LoadGameEventDialog(ev));
			}
		}

		UnityRunner.Instance.StartCoroutine(QueueEventDialogs());

		SweepstakesEvent activeSweepstakes = SweepstakesMananger.Instance.GetActiveSweepstakesOrNull();
		if (activeSweepstakes != null && SweepstakesMananger.Instance.ShouldShowIntoDialog())
		{
			SweepstakesMananger.Instance.ShowSweepstakesDialog("LobbyLoad");
		}
	}

	public override void Update()
	{
		if (Time.time > NextActionTime)
		{
			NextActionTime += UpdatePeriod;

			// Lets see if the page needs to change it's lock/unlock states
			if (PageBuilt && PageContainer != null && PageContainer.gameObject != null && Page != null)
			{
				Transform t = PageContainer.gameObject.GetComponent<Transform>();
				if (t != null)
				{
					int newFocus = Page.GetNearestColumn(t.localPosition.x);
					if (newFocus != Page.PreviousFocusedColumn)
					{
						Page.ToggleVisibleCards(newFocus);					
					}
				}
			}

			if (UserManager.Instance.GetExperiment("FtueDoubleHourlyBonus") == (int)FTUEDoubleHourlyBonusGroups.DoubleHourlyBonus)
			{
				DoubleHourlyBonus();
			}
		}

		if (BackgroundShimmerVFX != null && Time.time > NextActionTimeShimmer)
		{
			NextActionTimeShimmer += 1.0f;
			UpdateLobbyVFX();
		}
	}

	public void RefreshLobbyPage()
	{
		Transform t = PageContainer.gameObject.GetComponent<Transform>();
		int closestColumn = Page.GetNearestColumn(t.localPosition.x);

		Page.RecycleAllCards(true);
		Page.PopulateWithFilter("All");
		SetScrollAreaSize();
	}

	public void OnMusicToggled()
	{
		if (BackgroundMusic != null)
		{
			BackgroundMusic.volume = UserManager.Instance.User.MuteMusic ? 0.0f : 1.0f;
		}
	}

	private void OnMenuButtonClick()
	{
		if (MusicFader != null)
		{
			MusicFader.StartFadeInCurrentMusic();
		}

		StatsManager.Instance.QuickEvent("optionsClick");
		MenuDialog menu = UI.OpenMenu("lobby");
		menu.OnSoundSettingsChanged += OnMusicToggled;
	}

	private void OnChallengeButtonClick()
	{
		if (MusicFader != null)
		{
			MusicFader.StartFadeInCurrentMusic();
		}

		if (UserManager.Instance.GetExperiment("DailyChallenges") == 1)
		{
			if (!UserManager.Instance.User.HasFlag("DailyCompleted"))
			{
				var dialog = UI.DialogManager.CreateAndQueueDialog<TimedChallengeDialogDaily>("TimedChallengeDialogDaily", false, "DialogPrefabs/");
				dialog.Init("lobby", UI);
			}
		}
		else if (UserManager.Instance.GetExperiment("ChallengesV2UI") == 1)
		{
			if (ChallengeManager.Instance.ActiveChallenge != null)
			{
				var dialog = UI.DialogManager.CreateAndQueueDialog<TimedChallengeDialogV2>("TimedChallengeDialogV2", false, "DialogPrefabs/");
				dialog.Init(ChallengeManager.Instance.ActiveChallenge, "lobby"); 
			}
			else
			{
				var badgeDialog = UI.DialogManager.CreateAndQueueDialog<BadgeUIDialog>("BadgeUIDialog", false, "DialogPrefabs/");
				if (badgeDialog != null)
				{
					badgeDialog.Init("lobby");
				}

			}


		}
		else
		{
			if (ChallengeManager.Instance.ActiveChallenge != null)
			{
				var dialog = UI.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog", false, "DialogPrefabs/");
				dialog.Init(ChallengeManager.Instance.ActiveChallenge, "lobby");
			}

		}

	}

	public IEnumerator QueueEventDialogs()
	{

		List<GameEvent> activeEvents = GameEventManager.Instance.GetEligibleEvents();
		if (activeEvents.Count > 0)
		{
			var timestamps = UserManager.Instance.User.Dates;
			List<GameEvent> sortedEvents = activeEvents.OrderBy(e => e.Priority).ToList();
			foreach( GameEvent ev in sortedEvents )
			{
				var eventDialogKey = ev.GetDialogSeenKey();
				if (timestamps.ContainsKey(eventDialogKey))
				{
					bool coolDownTimeReady = (DateTime.Now - timestamps[eventDialogKey]).TotalHours >= DEFAULT_EVENT_DIALOG_COOLDOWN_HOURS;

					if (ev.Cooldown.Minutes > 0)
					{
						coolDownTimeReady = (DateTime.Now - timestamps[eventDialogKey]).TotalMinutes >= ev.Cooldown.Minutes;
					}

					if (coolDownTimeReady)
					{
						yield return LoadGameEventDialog(ev);
					}
				}
				else
				{
					yield return LoadGameEventDialog(ev);
				}
			}
		}
	}

	public IEnumerator LoadGameEventDialog(GameEvent ev)
	{

		if(ev.Key.Equals("AdventCalendar"))
		{
			yield return new WaitForSeconds((float)UI.DialogManager.GetQueuedDialogs().Count);
			UI.LoadAdventCalendar(loadingPage: true, isLoadingFromAdmin: false);
			UserManager.Instance.User.Dates[ev.GetDialogSeenKey()] = DateTime.Now;
		}
		else if (ev.Key.Equals("3Unlocked") && ev.OverrideDialogPrefab != null && ev.OverrideDialogPrefab != string.Empty)
		{
			yield return new WaitForSeconds((float)UI.DialogManager.GetQueuedDialogs().Count);
			var overrideDialogPrefab = ev.OverrideDialogPrefab;

			List<string> machinesList = (ev.Modifiers.Find(m => m is UnlockMachinesModifier) as UnlockMachinesModifier).Machines;
			string[] machines = machinesList.ToArray();

			var gameEventDialog = UI.DialogManager.CreateDialog<GenericMachinePickerDialog>(overrideDialogPrefab, "DialogPrefabs/");
			UI.DialogManager.Queue(gameEventDialog);
			yield return new WaitUntil(() => { bool b = true; 
				return (FindObjectOfType<GenericMachinePickerDialog>() != null && FindObjectOfType<GenericMachinePickerDialog>().gameObject.activeSelf == b); }); 

			gameEventDialog.Init(machines, ev.ImageURL);
			UserManager.Instance.User.Dates[ev.GetDialogSeenKey()] = DateTime.Now;
		}
		else if(ev.ImageURL != null && ev.ImageURL != string.Empty)
		{
			string gameEvent = "GameEventDialog";
			if (PlatformConstants.GetConfig<UXConfig>() != null)
			{
				gameEvent = "GameEventDialog_1";
			}
			if( ev.Modifiers != null)
			{
				Modifier unlockModifier = ev.Modifiers.FirstOrDefault(mod => mod is UnlockMachinesModifier);
				if (unlockModifier != null)
				{
					gameEvent = "GameEventDialogMachine";
				}

			}
			
			var gameEventDialog = UI.DialogManager.CreateDialog<GameEventDialog>(gameEvent, "DialogPrefabs/");

			yield return new WaitForSeconds( (float)UI.DialogManager.GetQueuedDialogs().Count );
			yield return gameEventDialog.Init(ev, ev.ImageURL, "lobby");
			UI.DialogManager.Queue(gameEventDialog);
		}
	}

	private void RedeemedCreditsDialog_OnClose()
	{
		if (MusicFader != null)
		{
			MusicFader.StartFadeInCurrentMusic();
		}

		SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
	}

	private void InitProgressives()
	{
		PersistedLogicManager.Instance.SetMachineFilter(string.Empty);
		PersistedLogicManager.Instance.InitJackpotEvent();

		if (GameConfig.Instance.ProgressiveJackpotConfigs.Count > 0)
		{
			PersistedLogicManager.Instance.StartJackpotResetLogic();
		}
		else
		{
			PersistedLogicManager.Instance.SuspendJackpotResetLogic();
		}
	}

	IEnumerator UpdateChallengeTimer()
	{
		while (true)
		{
			
			if (ChallengeButton != null)
			{
				
				if (UserManager.Instance.GetExperiment("ChallengesV2UI") == 1)
				{						
					if (ChallengeManager.Instance.CanShowChallengeButton())
					{
						EnableChallengeButton(true);
				 	}
					else
					{
						EnableChallengeButton(false);
					}
				}
				else
				{
					bool enable = ChallengeButton.gameObject.activeSelf;
					if (enable != (ChallengeManager.Instance.ActiveChallenge != null))
					{
						EnableChallengeButton(ChallengeManager.Instance.ActiveChallenge != null);
					}
				}
			}

			if (ChallengeCountdownText != null && ChallengeManager.Instance.ActiveChallenge != null)
			{
				var timeString = ChallengeManager.Instance.FormatRemainingTime(ChallengeManager.Instance.ActiveChallenge);
				if (UserManager.Instance.GetExperiment("ChallengesV2UI") == 1)
				{
					if (timeString != string.Empty && timeString != ChallengeCountdownText.text)
					{
						ChallengeCountdownText.text = timeString;
						ChallengeCountdownText.Commit();
					}
					else if (timeString == string.Empty && ChallengeCountdownText.text != "Active!")
					{
						ChallengeCountdownText.text = "Active!";
						ChallengeCountdownText.Commit();
					}
				}
				else
				{
					if (timeString != ChallengeCountdownText.text)
					{
						ChallengeCountdownText.text = timeString;
						ChallengeCountdownText.Commit();
					}
				}
			}
			else if (ChallengeCountdownText != null && UserManager.Instance.GetExperiment("ChallengesV2UI") == 1)
			{
				ChallengeCountdownText.text = "More Soon!";
				ChallengeCountdownText.Commit();
			}

			if(DailyChallengeCompletedText != null)
			{
				DailyChallengeCompletedText.text = string.Empty;
			}
			if(UserManager.Instance.GetExperiment("DailyChallenges") == 1 && ChallengeButton != null)
			{
				if(ChallengeManager.Instance.VisibleChallenges.Count > 0)
				{

					if(!ChallengeButton.gameObject.activeSelf)
					{
						EnableChallengeButton(true);
					}

					var user = UserManager.Instance.User;
					if (ChallengeManager.Instance.ActiveChallenges.Count > 0)
					{
						var activeChallenge = ChallengeManager.Instance.GetFirstInProgressChallenge(user);
						if (ChallengeManager.Instance.CalculateTimeRemaining(activeChallenge).TotalSeconds >= 1)
						{
							var timeString = ChallengeManager.Instance.FormatRemainingTimeShort(activeChallenge);
							if (timeString != string.Empty)
							{
								ChallengeCountdownText.text = timeString;
								ChallengeCountdownText.Commit();
								if(DailyChallengeCompletedText != null)
								{
									DailyChallengeCompletedText.text = ChallengeManager.Instance.GetCompletedRepeatableChallenges(user) + "/" + GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum;
								}
							}
						}
					}

					if(DailyChallengeEndStartText != null)
					{
						if(user.HasFlag("DailyCompleted"))
						{
							DailyChallengeEndStartText.text = "NEXT IN:";
						}
						else
						{
							DailyChallengeEndStartText.text = "ENDS IN:";
						}
					}

				}
				else
				{
					EnableChallengeButton(false);
				}
			}

			yield return new WaitForSeconds(1f);
		}
	}

	protected virtual IEnumerator UpdateHourlyBonusTimer()
	{
		while(!CanCollectDailyBonus())
		{
			UpdateHourlyBonusButtonState();

			yield return new WaitForSeconds(1f);
		}

		UpdateHourlyBonusButtonState();
	}

	protected void UpdateHourlyBonusButtonState()
	{
		if(DisableBottomHourlyBonusUpdateGUI)
			return;

		var hourlyBonusMods = Modifier.GetFirstActive<HourlyBonusModifier>();
		double cooldownMultiplier = hourlyBonusMods != null ? hourlyBonusMods.CooldownMultiplier : 1f;
		double creditsMultiplier = hourlyBonusMods != null ? hourlyBonusMods.CreditsMultiplier : 1f;

		UpdateHourlyBonusEventState(cooldownMultiplier, creditsMultiplier);
		
		if (CanCollectDailyBonus())
		{
			if (EnableDailyBonusBounce && DailyBonusBounce == null && DailyBonusImage != null)
			{
				//Bonus Bounce! Let's make this bonus get noticed!
				DailyBonusBounceStartingPosition = DailyBonusImage.transform.parent.localPosition;
				
				DailyBonusBounce = new Sequence(new SequenceParms().Loops(-1));
				DailyBonusBounce.Append(HOTween.To(DailyBonusImage.transform.parent, .3f, new TweenParms().Prop("localPosition", new Vector3(0, 1f, 0), true).Ease(EaseType.EaseOutQuad)));
				DailyBonusBounce.Append(HOTween.To(DailyBonusImage.transform.parent, .5f, new TweenParms().Prop("localPosition", new Vector3(0, -1f, 0), true).Ease(EaseType.EaseOutBounce)));
				DailyBonusBounce.AppendInterval(1f);
				DailyBonusBounce.Play();
			}

			if (DailyBonusVFX != null &&  !DailyBonusVFX.activeSelf)
			{
				DailyBonusVFX.SetActive(true);
			}
			if (DailyBonusEventDescription != null)
			{
				DailyBonusEventDescription.gameObject.SetActive(true);
			}

			if (DailyBonusTimerSprite != null)
			{
				DailyBonusTimerSprite.SetActive(false);
				if(!DailyBonusButtonSprite.gameObject.activeSelf)
				{
					DailyBonusButtonSprite.gameObject.SetActive(true);
				}
			}

			if(DailyBonusActiveLayer != null && DailyBonusInctiveLayer != null)
			{
				DailyBonusActiveLayer.gameObject.SetActive(true);
				DailyBonusInctiveLayer.gameObject.SetActive(false);
			}

			if(DailyBonusText != null)
			{
				DailyBonusText.text = "Ready";
			}

			if (DailyBonusImage != null && DailyBonusImage.gameObject.activeSelf == false && cooldownMultiplier == 1 && creditsMultiplier == 1)
			{
				DailyBonusImage.gameObject.SetActive(true);
			}
			if (RateAppPostBonusUI != null && RateAppPostBonusUI.gameObject.activeSelf)
			{
				RateAppPostBonusUI.gameObject.SetActive(false);
			}
			if (RewardVideoPostBonusUI != null && RewardVideoPostBonusUI.gameObject.activeSelf)
			{
				RewardVideoPostBonusUI.gameObject.SetActive(false);
			}
		}
		else // We want to display a timer.
		{			
			if (DailyBonusButtonSprite != null && DailyBonusButtonSprite.gameObject.activeSelf)
			{
				DailyBonusButtonSprite.gameObject.SetActive(false);
			}
			if( DailyBonusActiveLayer != null && DailyBonusInctiveLayer != null)
			{
				DailyBonusActiveLayer.gameObject.SetActive(false);
				DailyBonusInctiveLayer.gameObject.SetActive(true);
			}
			
			if (DailyBonusBounce != null)
			{
				DailyBonusBounce.Kill();
				DailyBonusBounce = null;
				DailyBonusImage.transform.parent.localPosition = DailyBonusBounceStartingPosition;
			}

			if (DailyBonusVFX != null && DailyBonusVFX.activeSelf)
			{
				DailyBonusVFX.SetActive(false);
			}
			
			User user = UserManager.Instance.User;
			DateTime endTime = user.LastCollection + TimeSpan.FromMinutes(user.DailyBonusMinuteDuration);
			TimeSpan remainingTime = endTime - DateTime.Now;
		
			string timeToDisplay = ShowTimerThirds ? string.Format("{0:00}:{1:00}:{2:00}", remainingTime.Minutes, remainingTime.Seconds, (int)(remainingTime.Milliseconds * 0.06f)) :
																	 string.Format("{0:00}:{1:00}", remainingTime.Minutes, remainingTime.Seconds);

			if (DailyBonusTimerSprite != null)
			{
				DailyBonusTimerSprite.SetActive(true);
			}
			if (DailyBonusText != null)
			{
				DailyBonusText.text = timeToDisplay;
			}
			
			bool canRateApp = CanShowRateApp();
			var canShowRewardedVideo = AdManager.Instance.MoPubListener.CanShowDailyBonusRewardedVideo();
			if (DailyBonusImage != null && DailyBonusImage.gameObject.activeSelf && cooldownMultiplier == 1 && creditsMultiplier == 1)
			{
				DailyBonusImage.gameObject.SetActive(false);
			}
			else if (DailyBonusEventDescription.gameObject.activeSelf)
			{
				DailyBonusEventDescription.gameObject.SetActive(false);
			}
			if (RewardVideoPostBonusUI != null && RewardVideoPostBonusUI.gameObject.activeSelf)
			{
				RewardVideoPostBonusUI.gameObject.SetActive(false);
			}
			if (RateAppPostBonusUI.gameObject.activeSelf)
			{
				RateAppPostBonusUI.gameObject.SetActive(false);
			}
			//Check if we need to respect reward rotation
			if (canShowRewardedVideo)
			{
				if (RewardVideoPostBonusUI != null && !RewardVideoPostBonusUI.gameObject.activeSelf)
				{
					RewardVideoPostBonusUI.gameObject.SetActive(true);
				}
			}
			else if (canRateApp)
			{
				if (!RateAppPostBonusUI.gameObject.activeSelf)
				{
					RateAppPostBonusUI.gameObject.SetActive(true);
				}
			}
			else if (DailyBonusImage.gameObject.activeSelf == false && cooldownMultiplier == 1 && creditsMultiplier == 1)
			{
				DailyBonusImage.gameObject.SetActive(true);
			}
			else if (DailyBonusEventDescription.gameObject.activeSelf == false)
			{
				DailyBonusEventDescription.gameObject.SetActive(true);
			}

			//Update Rate App timer if it's visible.
			if (RateAppTimerText != null)
			{
				RateAppTimerText.text = timeToDisplay;
			}
		}

		if (DailyBonusImage != null)
		{
			DailyBonusImage.SetSprite("DailyBonusButton");
		}

		if(DailyTitleSprite != null)
		{
			DailyTitleSprite.SetSprite("DailyBonus");
		}

	}

	public bool CanShowRateApp()
	{
		return RateAppDialogV2.CanShowFromMultiplier(100f) && RateAppDialogV2.ShouldShow();
	}

	void UpdateHourlyBonusEventState(double cooldownMultiplier, double creditsMultiplier)
	{
		if (cooldownMultiplier != 1) //Update Multipliers
		{
			UserManager.Instance.User.SetResource("DailyBonusTimeMultiplier", cooldownMultiplier);
		}
		else
		{
			if(UserManager.Instance.User.Resources.ContainsKey("DailyBonusTimeMultiplier"))
				UserManager.Instance.User.Resources.Remove("DailyBonusTimeMultiplier");
		}

		if (creditsMultiplier != 1)
		{
			UserManager.Instance.User.SetResource("DailyBonusCreditMultiplier", creditsMultiplier);
		}
		else
		{
			if(UserManager.Instance.User.Resources.ContainsKey("DailyBonusCreditMultiplier"))
				UserManager.Instance.User.Resources.Remove("DailyBonusCreditMultiplier");
		}

		if (cooldownMultiplier != 1 || creditsMultiplier != 1)
		{
			if (DailyBonusEventRoot != null && DailyBonusEventRoot.gameObject != null && DailyBonusEventRoot.gameObject.activeSelf == false)
			{
				DailyBonusEventRoot.gameObject.SetActive(true);
				if (DailyBonusEventDescription != null && DailyBonusEventDescription.gameObject != null)
				{
					DailyBonusEventDescription.gameObject.SetActive(true);
				}
				if (DailyBonusImage != null && DailyBonusImage.gameObject != null)
				{
					DailyBonusImage.gameObject.SetActive(false);
				}
			}

			//Note that it's important for our logic in UpdateHourlyBonusButtonState that this order stay here.
			if (cooldownMultiplier != 1 && creditsMultiplier != 1)
			{
				DailyBonusEventIcon.SetSprite("BonusDoubleBumpBadge");
			}
			else if (cooldownMultiplier != 1)
			{
				DailyBonusEventIcon.SetSprite("BonusBumpTimeBadge");
			}
			else if (creditsMultiplier != 1)
			{
				DailyBonusEventIcon.SetSprite("BonusBumpCreditsBadge");
			}
		}
		else
		{
			if (DailyBonusEventRoot != null && DailyBonusEventRoot.gameObject != null && DailyBonusEventRoot.gameObject.activeSelf == true)
			{
				DailyBonusEventRoot.gameObject.SetActive(false);
				if (DailyBonusImage != null && DailyBonusImage.gameObject != null)
				{
					DailyBonusImage.gameObject.SetActive(true);
				}
			}
		}
	}
	#endregion UNITY_METHODS

	#region BUTTON_ACTIONS
	public void BonusButton_OnClick()
	{
		if (MusicFader != null)
		{
			MusicFader.StartFadeInCurrentMusic();
		}

		if (CanCollectDailyBonus() && !IsBonusWheelOnCollectClick())
		{
			DailyBonusButton_OnClick();
		}
	}
	#endregion BUTTON_ACTIONS

	#region USER_ACTIONS

	bool IsBonusWheelOnCollectClick()
	{
		if (UserManager.Instance.GetExperiment("BonusWheelHourlyProgress") > (int)BonusWheelHourlyProgressExperimentGroups.Default)
		{
			var progressVal = UserManager.Instance.User.GetResource("BonusWheelProgressTrigger");
			var newValue = progressVal.Count + 1;
			UserManager.Instance.User.SetResource("BonusWheelProgressTrigger", newValue);
			if (newValue >= WheelBonusCollectRequirement)
			{
				UserManager.Instance.User.SetResource("BonusWheelProgressTrigger", 0);
				LoadBonusWheel(UI);

				UserManager.Instance.User.LastCollection = DateTime.Now;
				StartCoroutine(UpdateHourlyBonusTimer());
				return true;
			}
		}

		return false;
	}

	void DailyBonusButton_OnClick()
	{
		if (MusicFader != null)
		{
			MusicFader.StartFadeInCurrentMusic();
		}

		if (!CanCollectDailyBonus())
			return;

		if(UI.CanShowDeluxeCollectBonusBuyPage())
		{
			StatsManager.Instance.LogEvent("DailyBonusLobbyClick", new Dictionary<string, object>());
			VIPDeluxePurchaseDialog dialog = UI.ShowPurchaseDialog("collectDailyBonus", string.Empty, null, "MainPage") as VIPDeluxePurchaseDialog;
			if( dialog != null ){
				dialog.CollectBonusButton_OnClick();
			}
		}
		else
		{
			CollectHourlyBonus();
		}
	}

	public void CollectHourlyBonus()
	{
		if (MusicFader != null)
		{
			MusicFader.StartFadeInCurrentMusic();
		}

		if (!CanCollectDailyBonus())
			return;

		if (GameConfig.Instance.ManagedGameConfig.DailyBonusType == "CollectCoin")
		{
			User user = UserManager.Instance.User;
			Resource resource = user.CollectBonus();
			UserManager.Instance.Save(forceSave:true);

			if (resource != null)
			{
				double hbOverride = ConfigManager.Instance.GetHourlyBonusOverride();
				user.Credits += hbOverride - resource.Count;
				resource.Count = hbOverride;

				// Hourly Bonus Log
				StatsManager.Instance.LogEvent("collectDailyBonus",
					new Dictionary<string, object>() {
                        { "playerLevel", user.Level.LevelNum.ToString() },
                        { "credits", resource.Count.ToString() }
                        }, false, 0L, true
				);
				PivStatManager.Instance.LogEvent("gameplay", "collect_bonus",
					new Dictionary<string, object>(){
						{"domain", "lobby"},
						{"kingdom", "hourly"},
						{"value1", resource.Count},
					});

				if (DailyBonusAnimationPrefab)
				{
					Instantiate(DailyBonusAnimationPrefab, DailyBonusCoinEmitter.transform.position, Quaternion.identity);
					SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
				}

				double buff = user.DailyBonusCreditBuff;
				double creditBonus = resource.Count - buff;
				FlyupText flyup = Instantiate( FlyupTextPrefab, Vector3.zero, Quaternion.identity);
				if (flyup != null)
				{
					flyup.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
					flyup.Fire("+" + creditBonus + " Credits", new Vector3(240.0954f, -164.8704f, 412));
				}

				VIPTier currentVIPTier = user.GetVIPTierConfig();
				double hourlyVIPBonus = Math.Round(creditBonus * currentVIPTier.HourlyBonusPercent);
				user.Credits += hourlyVIPBonus;
				buff += hourlyVIPBonus;

				double totalGain = resource.Count + hourlyVIPBonus;

				StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "dailyBonus", totalGain);
				UserManager.Instance.Save(forceSave:true);

				if (buff > 0)
				{
					FlyupText flyupFriend = Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity);
					flyupFriend.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
					flyupFriend.Fire("+" + buff + " Bonus", new Vector3(240.0954f, -140f, 412));
				}

				if (user.Credits - resource.Count < user.Level.LowBalanceThreshold0)
				{
					user.GrantWinPoints(user.Level.WinPointsOnCollect);
				}

				Debug.Log(" UserManager.Instance.GetExperiment HourlyBonusNotif : " + UserManager.Instance.GetExperiment("HourlyBonusNotif"));
				IncentiveManager.Instance.FlushAndCreateHourlyBonusIncentive();

				StartCoroutine(UpdateHourlyBonusTimer());
				ChallengeManager.Instance.OnCollectHourly(UI);
			}
		}
		else
		{
			// Display the wheel and disable ourselves.
			Debug.Log("  =========> here 2");
			if (WheelInstance == null)
			{
				WheelInstance = Instantiate(LobbyWheelPrefab) as LobbyWheel;
				WheelInstance.transform.SetParent(WheelContainer.transform, false);
				WheelInstance.UpdatePayouts(WheelMachine.GetPayoutMap());
				if (WheelInstance.CreditView != null)
				{
					WheelInstance.CreditView.ListenForChanges(UserManager.Instance.User);
				}
				WheelInstance.OnSpinClick += OnWheelSpinClick;
				WheelInstance.BackToLobbyButton.OnClick += OnBackToLobbyClick;
			}

			if (UIContainer != null)
			{
				UIContainer.SetActive(false);
			}

			WheelInstance.gameObject.SetActive(true);
		}
	}

	public bool CanCollectDailyBonus()
	{
		if (GameConfig.Instance.ManagedGameConfig.DailyBonusType == "CollectCoin")
		{
			return UI.CanCollectDailyBonus();
		}
		else
		{
			return WheelMachine.CanSpin();
		}
	}

	void OnBackToLobbyClick()
	{
		if (MusicFader != null)
		{
			MusicFader.StartFadeInCurrentMusic();
		}

		if (UIContainer != null)
		{
			UIContainer.SetActive(true);
		}

		WheelInstance.gameObject.SetActive(false);
	}

	void OnWheelSpinClick(LobbyWheel wheel)
	{
		if (MusicFader != null)
		{
			MusicFader.StartFadeInCurrentMusic();
		}

		if (!wheel.IsIdle)
		{
			return;
		}

		if (WheelInstance.CreditView != null)
		{
			WheelInstance.CreditView.PauseUpdates();
		}
		LobbyWheelResult result = WheelMachine.Spin();
		if (result == null)
			return;

		StatsManager.Instance.QuickEvent("collectDailyBonus");
		IncentiveManager.Instance.FlushAndCreateHourlyBonusIncentive();

		StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "wheel", result.CreditGain);

		StartCoroutine(SpinWheel(WheelInstance, result));

		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
		{
			PivStatManager.Instance.LogEvent("gameplay", "collect_bonus",
				new Dictionary<string, object>(){
					{"domain", "lobby"},
					{"kingdom", "wheel"},
					{"value1", result.CreditGain},
					{"value5", UserManager.Instance.User.Credits},
				});
		}

		StartCoroutine(UpdateHourlyBonusTimer());
	}

	IEnumerator SpinWheel(LobbyWheel wheel, LobbyWheelResult result)
	{
		WheelInstance.StartSpin();

		while (wheel.IsStarting)
		{
			yield return null;
		}

		wheel.StopAtReward(result.WheelReward.RewardType);

		while (!wheel.IsIdle)
		{
			yield return null;
		}

		yield return new WaitForSeconds(2f);

		if (wheel.CreditView != null)
		{
			wheel.CreditView.ResumeUpdates();
		}

		yield return new WaitForSeconds(4f);

		OnBackToLobbyClick();
	}
	#endregion USER_ACTIONS

	#region PAGE_LOGIC

	protected void OnCardClick(LobbyCard card)
	{
		if (MusicFader != null)
		{
			MusicFader.ResetIdleElapsedTime();
		}
		if (card != null && card.Bundle != null)
		{
			if (UserManager.Instance.GetExperiment("ThirdPartyWebGames") > (int)ThirdPartyWebGamesExperimentGroup.Default && card.GetComponent<ThirdPartyLobbyCardComponent>() != null)
			{
				if (ThirdPartyManager.Instance.IsThirdPartyGameReady(card.Bundle.ProviderData[Provider.Wildcard]))
				{
					UserManager.Instance.User.LastLobbyPosition = PageContainer.position.x;
					UserManager.Instance.User.LobbyPositionSaved = true;
					ConfigManager.Instance.LastMachine = card.Bundle.Name;
					TransitionToSlot(card.Bundle, (DownloadableLobbyCard)card);
				}
			}
			else
			{
				UserManager.Instance.User.LastLobbyPosition = PageContainer.position.x;
				UserManager.Instance.User.LobbyPositionSaved = true;
				ConfigManager.Instance.LastMachine = card.Bundle.Name;
				TransitionToSlot(card.Bundle, (DownloadableLobbyCard)card);
			}
		}
	}
	#endregion PAGE_LOGIC

	#region OVERRIDDEN_METHODS
	public override void ShowPromoImage(CrossPromotion promo, tk2dSpriteCollectionData promoSpriteData)
	{
		PageOffset += 12f;
		float newLobbyXPosition = -14;

		GameObject promoImagePrefab = Resources.Load<GameObject>("DialogPrefabs/CrossPromoLobbyCard");
		promoImagePrefab = Instantiate(promoImagePrefab) as GameObject;
		promoImagePrefab.transform.parent = PageContainer;

		tk2dSprite promoSpriteRenderer = promoImagePrefab.GetComponent<tk2dSprite>(); ;
		promoSpriteRenderer.SetSprite(promoSpriteData, "Image");

		promoImagePrefab.transform.localScale = Vector3.one;

		//despite its name, the PrefabOffsetOverride is used to override the xLocation setter of the lobby promo image. if used, it should be the 1st card
		PrefabOffsetOverride offsetOverride = promoImagePrefab.GetComponent<PrefabOffsetOverride>();
		if(offsetOverride != null)
		{
			float overrideAmount = offsetOverride.OffSetX;
			if(overrideAmount != 0f){
				newLobbyXPosition = overrideAmount;
			}

		}

		promoImagePrefab.transform.localPosition = new Vector3(newLobbyXPosition, 0, -.5f);

		Shift(12f);

		tk2dUIItem promoButton = promoImagePrefab.GetComponent<tk2dUIItem>(); ;
		if (promoButton != null)
		{
			promoButton.OnClick += () =>
			{
				CrossPromotionManager.TriggerCrossPromo(promo, CrossPromotion.Placement.LobbyCard);
			};
		}
	}

	public void Shift(float amount)
	{
		if (MusicFader != null)
		{
			MusicFader.ResetIdleElapsedTime();
		}
		Transform transform = Page.GetComponent<Transform>();
		transform.localPosition += new Vector3(amount, 0f, 0f);
	}

	public override void ShowUserMod(UserMod userMod)
	{
		if (ModNotif == null)
			return;

		ModNotif.Text.text = userMod.Message;
		ModNotif.Text.Commit();
				
		if (UI != null)
		{
			UI.DialogManager.Queue(ModNotif);
		}
	}

	private void PrevPageButton_OnClick()
	{
		if (MusicFader != null)
		{
			MusicFader.ResetIdleElapsedTime();
		}
		if (PageContainer.position.x <= -PageUnitWidth && !AnimatingPage)
		{
			AnimatingPage = true;
			HOTween.To(PageContainer, 0.2f, new TweenParms().Ease(EaseType.EaseOutQuad).Prop("position", new Vector3(PageUnitWidth, 0f), true).OnComplete((TweenEvent t) => { AnimatingPage = false; }));
		}
	}

	private void NextPageButton_OnClick()
	{
		if (MusicFader != null)
		{
			MusicFader.ResetIdleElapsedTime();
		}
		if (PageContainer.position.x > 0f && !AnimatingPage)
		{
			AnimatingPage = true;
			HOTween.To(PageContainer, 0.2f, new TweenParms().Ease(EaseType.EaseOutQuad).Prop("position", new Vector3(-PageUnitWidth, 0f), true).OnComplete((TweenEvent t) => { AnimatingPage = false; }));
		}
	}

	void UpdateLobbyVFX()
	{
		if (VFXShimmerPool != null && Page != null)
		{
			Page.ShineRandom();
		}
	}

	public override void EmitCoinDoobers()
	{
		if (CreditWinPrefab != null && CreditEmitter != null)
		{
			Instantiate(CreditWinPrefab, CreditEmitter.transform.position, Quaternion.identity);
		}

		if (SlotsAudioManager.Instance != null)
		{
			SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
		}
	}

	public override void StopMusic()
	{
		if (BackgroundMusic != null)
		{
			BackgroundMusic.volume = 0f;
		}
	}

	public override void StartMusic()
	{
		OnMusicToggled();
	}

	public override void PauseCreditView()
	{
		CreditView.PauseUpdates();
	}

	public override void StartCreditView()
	{
		CreditView.ResumeUpdates();
	}

	public override void HideSweepstakesDoggler()
	{
		if (this.CreditView != null)
		{
			this.CreditView.HideSweepstakesDoggler();
		}
	}

	#endregion OVERRIDDEN_METHODS
	#endregion META_GAME_LOGIC

	#region PAGES TABS


	public virtual void BuildPages()
	{

		

		if (UserManager.Instance.GetExperiment("VideoSlotsIntro") <= (int)VideoSlotsIntroGroups.Default && 
			UserManager.Instance.GetExperiment("BigHitLobbyMaster") != 2)
		{
			UserManager.Instance.User.SetString("LobbyFilter", "All"); //lobby filter is used for the tab toggle. It should always begin with "All"
		}

		SetupLobbyFilters();

		Page = Instantiate(LobbyPagePrefab) as LobbyPage;

		Page.CenterOnCard = CenterLobbyOnCard;

		Page.transform.parent = PageContainer;
		if(PlatformConstants.hasPhoneNotch)
		{
			Page.transform.localPosition = new Vector3(PageOffset + 3f, 0f, 0f);
		}
		else
		{
			Page.transform.localPosition = new Vector3(PageOffset, 0f, 0f);
		}
		Page.transform.localScale = new Vector3(1f, 1f, 1f);
		Page.OnCardClick += OnCardClick;
	
		CurrentFavoriteMachinesString = UserManager.Instance.GetFavoriteMachinesString();

		if (UserManager.Instance.GetExperiment("VideoSlotsIntro") > (int)VideoSlotsIntroGroups.Default ||
			 UserManager.Instance.GetExperiment("BigHitLobbyMaster") == 2)
		{
			if (UserManager.Instance.User.HasString("LobbyFilter"))
			{
				SetActiveFilter(UserManager.Instance.User.GetString("LobbyFilter"));
			}
			else
			{
				SetActiveFilter("All");
			}
		}
		else if (UserManager.Instance.GetExperiment("ExplicitAllPage") > (int)ExplicitAllPageGroups.Default)
		{
			SetActiveFilter("All");
		}
		else
		{
			SetActiveFilter("All");
		}

		SetScrollAreaSize();

		var unlockedMachine = Page.MostRecentlyUnlockedCard;
		if(unlockedMachine != null)
		{
			unlockedMachine.PlayUnlockAnimation(false);
		}

		StartCoroutine(WaitForPageBuild());
	}

	private void SetScrollAreaSize()
	{
		ScrollArea.ContentLength = Page.Columns * Page.SingleCardWidth + PageOffset + 20f;
		if(UserManager.Instance.GetExperiment("LargeLobbyCarousel") > (int)LargeLobbyCarouselExpGroups.DefaultCarousel)
		{
			ScrollArea.ContentLength += 10f;
		}
	}

	private IEnumerator WaitForPageBuild()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		PageBuilt = true;
		yield return null;
	}

	protected override void LoadCarousel()
	{
		if (UserManager.Instance.GetExperiment("LargeLobbyCarousel") == (int)LargeLobbyCarouselExpGroups.CarouselActivated && Carousel != null)
		{
			StartCoroutine(Carousel.Populate(LobbyCarouselManager.Instance.LobbyCarouselItems));
		}
	}

	public override void UpdateCardDownloadStatus(string machineName)
	{
		if( Page != null ){
			List<LobbyCard> cards = Page.GetEnabledCards( );
			foreach( LobbyCard lobby in cards )
			{
				if( lobby != null && lobby.MachineName == machineName )
				{
					lobby.UpdateDownloadIcon();
				}
			}
		}
	}
	#endregion PAGES TABS

	private void SetupLobbyFilters(){
		if (UserManager.Instance.GetExperiment("VideoSlotsIntro") > (int)VideoSlotsIntroGroups.Default || 
			UserManager.Instance.GetExperiment("BigHitLobbyMaster") == 2)
		{
			if(LobbyTab_All != null){
				LobbyTab_All.gameObject.SetActive(true);
				LobbyTab_All.OnClick += delegate
				{
					SetActiveFilter("All", true);
					StatsManager.Instance.LogEvent("selectFilter",new Dictionary<string, object>(){
							{"filterType", "All"}
						});
				};
			}

			if(LobbyTab_Classic != null){
				LobbyTab_Classic.gameObject.SetActive(true);
				LobbyTab_Classic.OnClick += delegate
				{
					SetActiveFilter("Classic", true);
					StatsManager.Instance.LogEvent("selectFilter",new Dictionary<string, object>(){
							{"filterType", "Classic"}
						});
				};
			}

			if(LobbyTab_Video != null){
				LobbyTab_Video.gameObject.SetActive(true);
				LobbyTab_Video.OnClick += delegate
				{
					SetActiveFilter("Video", true);
					StatsManager.Instance.LogEvent("selectFilter",new Dictionary<string, object>(){
							{"filterType", "Video"}
						});
				};
			}
			if (LobbyTab_Favorites != null)
			{
				LobbyTab_Favorites.gameObject.SetActive(true);
				LobbyTab_Favorites.OnClick += delegate 
					{ 
                    	SetActiveFilter("Favorites", true);
						StatsManager.Instance.LogEvent("selectFilter",new Dictionary<string, object>(){
								{"filterType", "Favorites"}
							});
				};
			}

			
		}
		else
		{
			if (LobbyTab_Classic != null)
			{
				LobbyTab_Classic.gameObject.SetActive(false);
			}
			if (LobbyTab_Video != null)
			{
				LobbyTab_Video.gameObject.SetActive(false);
			}
			if (LobbyTab_All != null)
			{
				LobbyTab_All.gameObject.SetActive(false);
			}
			if (LobbyTab_Favorites != null)
			{
				LobbyTab_Favorites.gameObject.SetActive(false);
			}	}
	}

	private void SetActiveFilter(string key, bool resetPosition = false)
	{
		UserManager.Instance.User.SetString("LobbyFilter", key);

		var activeColor = new Color(38f / 255f, 106f / 255f, 154f / 255f);
		tk2dSlicedSprite tabSprite = null;
		if (LobbyTab_All != null)
		{
			tabSprite = LobbyTab_All.gameObject.GetComponent<tk2dSlicedSprite>();
			if (tabSprite != null)
			{
				tabSprite.color = activeColor;
			}
		}
		if (LobbyTab_Classic != null)
		{
			tabSprite = LobbyTab_Classic.gameObject.GetComponent<tk2dSlicedSprite>();
			if (tabSprite != null)
			{
				tabSprite.color = activeColor;
			}
		}
		if (LobbyTab_Video != null)
		{
			tabSprite = LobbyTab_Video.gameObject.GetComponent<tk2dSlicedSprite>();
			if (tabSprite != null)
			{
				tabSprite.color = activeColor;
			}
		}
		if (LobbyTab_Favorites != null)
		{
			tabSprite = LobbyTab_Favorites.gameObject.GetComponent<tk2dSlicedSprite>();
			if (tabSprite != null)
			{
				tabSprite.color = activeColor;
			}
		}

		Page.PopulateWithFilter(key, resetPosition);
		Page.gameObject.SetActive(true);
		SetScrollAreaSize();
		ScrollArea.Value = 0;

		switch (key)
		{
			case "All":
				if (LobbyTab_All != null)
				{
					tabSprite = LobbyTab_All.gameObject.GetComponent<tk2dSlicedSprite>();
				}
				break;
			case "Classic":
				if (LobbyTab_Classic != null)
				{
					tabSprite = LobbyTab_Classic.gameObject.GetComponent<tk2dSlicedSprite>();
				}
				break;
			case "Video":
				if (LobbyTab_Video != null)
				{
					tabSprite = LobbyTab_Video.gameObject.GetComponent<tk2dSlicedSprite>();
				}
				break;
			case "Favorites":
				if (LobbyTab_Favorites != null)
				{
					tabSprite = LobbyTab_Favorites.gameObject.GetComponent<tk2dSlicedSprite>();
				}
				break;
		}

		if(tabSprite != null)
		{
			tabSprite.color = Color.white;
		}

	}

	private void VIPChatOnClick()
	{
		UI.OpenChatUI();
	}

	public void OnNewChatMessage(object sender, EventArgs e){
		if (VIPChatButtonNotif != null & VIPChatButtonNotifText != null)
		{
			if(ChatManager.Instance.GetUnreadCount() != 0){
				VIPChatButtonNotif.SetActive(true);
				VIPChatButtonNotifText.text = ChatManager.Instance.GetUnreadCount().ToString();
			}else{
				VIPChatButtonNotif.SetActive(false);
			}
		}
	}

	void DoubleHourlyBonus()
	{
		if (UserManager.Instance.User.HasFlag("Ftue_Has_Ended") && !UserManager.Instance.User.HasFlag("Ftue_Has_Entered_Has_Entered_Double_HBO")
			 && !UserManager.Instance.User.HasFlag("Ftue_HBO_Bonus_Has_Ended"))
		{
			bool hasActiveHBO = false;
			bool hasPreviousDayHBO = false;
			DateTime previousDay = DateTime.Now;

			foreach(var HBO in ConfigManager.Instance.HourlyBonusOverrides)
			{
				if(HBO.IsActive())
				{
					hasActiveHBO = true;
					break;
				}
				else if(HBO.IsActiveFollowingDay())
				{
					hasPreviousDayHBO = true;
					previousDay = HBO.EndDate;
					break;
				}
			}

			if(!hasActiveHBO && !hasPreviousDayHBO)
			{
				DateTime creationDate = DateTime.Now;
				DateTime finishDate = creationDate + TimeSpan.FromDays(1);

				HourlyBonusOverride HBO = new HourlyBonusOverride(creationDate, finishDate, 1000, 0, 24, true);
				ConfigManager.Instance.HourlyBonusOverrides.Add(HBO);
				UserManager.Instance.User.SetFlag("FtueHboHourlyBonusActive");
				Debug.Log("Creating Hour bonus override for: " + finishDate.ToString());
				if (UserManager.Instance.User.Strings.ContainsKey("FtueHboCreationTime") && UserManager.Instance.User.Strings.ContainsKey("FtueHboTargetTime"))
				{
					UserManager.Instance.User.Strings["FtueHboCreationTime"] = creationDate.ToString();
					UserManager.Instance.User.Strings["FtueHboTargetTime"] = finishDate.ToString();
				}
				else
				{
					UserManager.Instance.User.SetString("FtueHboCreationTime", creationDate.ToString());
					UserManager.Instance.User.SetString("FtueHboTargetTime", finishDate.ToString());
				}
			}
			else if(hasPreviousDayHBO && !hasActiveHBO)
			{
				DateTime creationDate = previousDay;
				DateTime finishDate = creationDate + TimeSpan.FromDays(1);

				HourlyBonusOverride HBO = new HourlyBonusOverride(creationDate, finishDate, 1000, 0, 24, true);
				ConfigManager.Instance.HourlyBonusOverrides.Add(HBO);
				UserManager.Instance.User.SetFlag("FtueHboNextDayBonusActive");
				Debug.Log("Creating Next Day Hour bonus override for: " + finishDate.ToString());
				if (UserManager.Instance.User.Strings.ContainsKey("FtueHboCreationTime") && UserManager.Instance.User.Strings.ContainsKey("FtueHboTargetTime"))
				{
					UserManager.Instance.User.Strings["FtueHboCreationTime"] = creationDate.ToString();
					UserManager.Instance.User.Strings["FtueHboTargetTime"] = finishDate.ToString();
				}
				else
				{
					UserManager.Instance.User.SetString("FtueHboCreationTime", creationDate.ToString());
					UserManager.Instance.User.SetString("FtueHboTargetTime", finishDate.ToString());
				}
			}
			else if(hasActiveHBO && !hasPreviousDayHBO)
			{
				DateTime creationDate = DateTime.Now;
				DateTime finishDate = creationDate + TimeSpan.FromDays(1);

				HourlyBonusOverride HBO = new HourlyBonusOverride(creationDate, finishDate, 1000, 0, 24, true);
				ConfigManager.Instance.HourlyBonusOverrides.Insert(0, HBO);
				UserManager.Instance.User.SetFlag("FtueHboHourlyBonusActive");
				Debug.Log("Creating First Hour bonus override for: " + finishDate.ToString());
				if (UserManager.Instance.User.Strings.ContainsKey("FtueHboCreationTime") && UserManager.Instance.User.Strings.ContainsKey("FtueHboTargetTime"))
				{
					UserManager.Instance.User.Strings["FtueHboCreationTime"] = creationDate.ToString();
					UserManager.Instance.User.Strings["FtueHboTargetTime"] = finishDate.ToString();
				}
				else
				{
					UserManager.Instance.User.SetString("FtueHboCreationTime", creationDate.ToString());
					UserManager.Instance.User.SetString("FtueHboTargetTime", finishDate.ToString());
				}
			}

			UserManager.Instance.User.SetFlag("Ftue_Has_Entered_Has_Entered_Double_HBO");

		}
		if (UserManager.Instance.User.HasFlag("Ftue_Has_Entered_Has_Entered_Double_HBO") && !UserManager.Instance.User.HasFlag("Ftue_HBO_Bonus_Has_Ended"))
		{
			for (int i = 0; i < ConfigManager.Instance.HourlyBonusOverrides.Count; i++)
			{
				int equal_time = DateTime.Compare(ConfigManager.Instance.HourlyBonusOverrides[i].EndDate, DateTime.Now);
				
				if (ConfigManager.Instance.HourlyBonusOverrides[i].IsDoubleMultiplier && equal_time < 0)
				{
					ConfigManager.Instance.HourlyBonusOverrides.RemoveAt(i);
					if(UserManager.Instance.User.HasFlag("FtueHboHourlyBonusActive"))
					{
						UserManager.Instance.User.UnsetFlag("FtueHboHourlyBonusActive");
					}
					if(UserManager.Instance.User.HasFlag("FtueHboNextDayBonusActive"))
					{
						UserManager.Instance.User.UnsetFlag("FtueHboNextDayBonusActive");
					}
					Debug.Log("Removing Hourly Bonus Override");
					UserManager.Instance.User.Strings.Remove("FtueHboCreationTime");
					UserManager.Instance.User.Strings.Remove("FtueHboTargetTime");
					UserManager.Instance.User.UnsetFlag("Ftue_Has_Entered_Has_Entered_Double_HBO");
					UserManager.Instance.User.SetFlag("Ftue_HBO_Bonus_Has_Ended");
					break;
				}
					
			}
		}
		if (!UserManager.Instance.User.HasFlag("Ftue_HBO_Bonus_Has_Ended"))
		{
			foreach (var HBO in ConfigManager.Instance.HourlyBonusOverrides)
			{
				if (HBO.IsActive() && HBO.IsDoubleMultiplier && !UserManager.Instance.User.HasFlag("Ftue_Double_Hourly_Bonus_Dialog"))
				{
					UserManager.Instance.User.SetFlag("Ftue_Double_Hourly_Bonus_Dialog");
					UI.ShowGenericTextDialog("You have double the Hourly Bonus for the next 24 hours");
					break; 
				}
			}
		}
	}
}
