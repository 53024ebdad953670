/*
 * Drives the slot-machine lobby screen as an abstract Unity component. Subclasses finish it by
 * supplying the scroll area and overriding empty hooks for music, promos, the carousel and coin
 * effects. Start logs entry stats, restores cached card images from disk, queues the startup
 * dialogs and launches DoNetworkUpdates. DoNetworkUpdates is a coroutine that fetches remote
 * config, upgrade notices, lobby cards, a per-user mod file and further configs in a fixed order.
 * PostStart, called by a subclass, restores or randomizes the scroll position that Update saves
 * every frame. Card taps go through TransitionToSlot, which opens the slot scene at once or
 * downloads its asset bundle first, while daily bonus and featured-machine state persist in user
 * resources and dates.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using Engine;
using Holoville.HOTween;


public abstract class LobbyBaseBehaviour : MonoBehaviour {
    /// <summary>
    /// Shared by the upgrade-info download and Util.TryDownloadLobbyCards in DoNetworkUpdates; one
    /// instance lives as long as this component.
    /// </summary>
    private readonly RemoteAssetManager m_assetManager = new RemoteAssetManager();

    protected LobbyBaseBehaviour()
    {
        
    }

    /// <summary>
    /// Raised after a user mod carrying a message has been applied, so listeners can rebuild the
    /// lobby from the changed user data.
    /// </summary>
    public event Action ReloadLobby;

    /// <summary>
    /// Sprite collection of cards bundled with the app. A machine found here by name is not looked
    /// up on disk in LoadCachedLobbyCards, and when this is null the disk lookup is skipped
    /// entirely.
    /// </summary>
    public tk2dSpriteCollectionData LocalLobbyCardSprites;

    public tk2dSpriteCollectionData ComingSoon;

    public tk2dUIItem ScrollLeftButton;
    public tk2dUIItem ScrollRightButton;

    private Tweener scrollTween;

    public DooberEmitter CreditEmitter;
    public GameObject CreditWinPrefab;

    /// <summary>
    /// Subclasses provide the scrollable area. Its Value is a normalized position that PostStart,
    /// Update, CenterLobbyOnCard and the scroll buttons all read or write.
    /// </summary>
    public abstract tk2dUIScrollableArea BaseScrollArea { get; }

    /// <summary>
    /// Step added to or taken from the normalized scroll Value per button press; 0.1 moves a tenth
    /// of the content length.
    /// </summary>
    public float ScrollButtonInterval = 0.1f;

    /// <summary>
    /// True only while LoadSlotAsync waits on a bundle download. TransitionToSlot ignores further
    /// remote machine requests while it is set, so one download runs at a time.
    /// </summary>
    private bool IsMachineDownloading { get; set; }

    public virtual void Start()
    {
        StatsManager.Instance.GameLocation = "lobby";
        PivStatManager.Instance.SetGameLocation("lobby");
        StatsManager.Instance.QuickEvent("Lobby_Started");
        // An experiment value above zero enables the second stats pipeline; the same check gates
        // every PivStatManager call in this class.
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "lobby", new Dictionary<string, object>() {
                {"domain", "lobby"},
                {"value5", UserManager.Instance.User.Credits}
            });
        }
        // FTUE events are sent only while the Ftue_Has_Ended flag is absent.
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0 
            && !UserManager.Instance.User.HasFlag("Ftue_Has_Ended"))
        {
            PivStatManager.Instance.LogEvent("gameplay", "ftue", new Dictionary<string, object>() {
                {"domain", "Lobby_Started"},
            });
        }
        AppboyManager.Instance.LogCustomEvent("Lobby_Started");

        // Everything below depends on a loaded user; without one the lobby stays idle after the
        // events above.
        if (UserManager.Instance.User == null)
        {
            Debug.LogError("User does not exist but LobbyBaseBehavior is already loaded.  This is Bad.");
            return;
        }

        // zero out the isFeatured resource
        UserManager.Instance.User.GetResource("isFeatured").Count = 0;

        Amazon.UnityInitializer.AttachToGameObject(gameObject);

        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        // The state changes only when coming from initial loading or from the lobby itself. Any
        // other state is left as it is here; LoadSlot later forces LobbyGameState before leaving
        // for a slot.
        if (GameStateMachine.Instance.CurrentState is InitLoadingGameState
            || GameStateMachine.Instance.CurrentState is LobbyGameState)
        {
            GameStateMachine.Instance.TransitionTo(new LobbyGameState());
        }

        // get cached lobby cards from last run
        LoadCachedLobbyCards();

        // The blacklist load runs as its own coroutine in parallel with DoNetworkUpdates; neither
        // waits for the other.
        StartCoroutine(Blacklist.Instance.LoadFromWeb());

        // Started after the cached cards are loaded, so card art already on disk shows before any
        // download finishes.
        StartCoroutine(DoNetworkUpdates());

        if (UserManager.Instance.User.HasFlag("Ftue_Has_Ended")) {
            AdManager.Instance.PreloadInterstitialAd("Lobby_Started");
        }

        // The scroll buttons are hidden right after by UpdateScrollButtonVisibility, so their
        // click handlers only matter if a subclass shows them.
        AssetBundleManager.Instance.OnLoadError += OnAssetBundleLoadError;
        ScrollLeftButton.OnClick += ScrollLeftButton_OnClick;
        ScrollRightButton.OnClick += ScrollRightButton_OnClick;

        UpdateScrollButtonVisibility();

        // Startup dialogs are queued in this order: forced update, privacy consent, the one-time
        // connect dialog, then the daily bonus. All of them need the UILogic found here.
        UILogic UI = FindObjectOfType<UILogic>();
        if (UI != null)
        {
            CheckForForceUpdate(UI);
            CheckForGDPRCompliance(UI);
            CheckForFBInit(UI);
            CheckForConsecutiveDailyBonus(UI);
        }
        else
        {
            Debug.LogError("UILogic is missing from lobby");
        }
        // Featured machine rotation only starts above level 7; OnApplicationPause repeats the same
        // check on resume.
        if (UserManager.Instance.User.Level.LevelNum > 7)
        {
            UpdateFeaturedMachine();
        }

        IncentiveManager.Instance.CheckAppLink();
        TriggerParams triggerParams = new TriggerParams();
        // The same trigger parameters feed both notification scheduling and the special-offer
        // lookup. An active offer is shown through a coroutine on UnityRunner rather than on this
        // component.
        IncentiveManager.Instance.ScheduleTriggeredNotifications<LobbyLoadedTrigger, TriggerParams>(triggerParams);
        SpecialOffer specialOffer = SpecialOfferManager.Instance.GetActiveOffer<LobbyLoadedTrigger, TriggerParams>(triggerParams);
        if(specialOffer != null)
        {
            UnityRunner.Instance.StartCoroutine(SpecialOfferDialog.LoadSpecialOfferDialog(specialOffer));
        }

        // Email collection needs an experiment value of exactly 1 and level 10 or higher.
        if (UserManager.Instance.GetExperiment("NewEmailFLow") == 1 && UserManager.Instance.User.Level.LevelNum >= 10)
        {
            EmailRequestManager.Instance.AttemptToCollect(false, "lobby");
        }
    }

    private void OnDestroy()
    {
        // Kills every running HOTween tween, not only this lobby's, so scroll tweens that target
        // BaseScrollArea stop before it is destroyed.
        HOTween.Kill();
    }
    /// <summary>
    /// Claims a noon incentive, opens the purchase sweetener when a token is held, then places the
    /// scroll position. It reads BaseScrollArea.ContentLength, so it gives a meaningful position
    /// only once the subclass has filled the scroll area.
    /// </summary>
    protected void PostStart()
    {        
        IncentiveManager.Instance.FlushAndCreateNoonIncentive();
        if (UserManager.Instance.User.GetResource("PurchaseSweetenerToken").Count > 0)
        {
            UILogic UI = FindObjectOfType<UILogic>();
            UI.OnPurchaseSweetener(true);
        }
        // With either lobby experiment on, the first lobby visit of a Pacific-time day jumps to a
        // random spot, and other visits restore the position Update saved. Example: ContentLength
        // 5000 and a draw of 1250 give Value 0.25, which is also stored as LastLobbyPosition.
        if (UserManager.Instance.GetExperiment("ShuffleLobbyOrder") > 1 || UserManager.Instance.GetExperiment("BigHitLobbyMaster") == 1)
        {
            var user = UserManager.Instance.User;
            // Both dates are converted to Pacific time before the days are compared, so the day
            // boundary is the same for every player. No LastPlayedDay counts as a new day.
            if (!user.Stats.LastPlayedDay.HasValue || Util.ToPST(System.DateTime.UtcNow).Date != Util.ToPST(user.Stats.LastPlayedDay.Value).Date)
            {
                var rand = new System.Random();
                // Next returns 0 up to ContentLength minus one, so the resulting value lies in [0,
                // 1).
                int xPos = rand.Next((int)BaseScrollArea.ContentLength);
                float scrollValue = xPos / BaseScrollArea.ContentLength;
                BaseScrollArea.Value = scrollValue;
                UserManager.Instance.User.LastLobbyPosition = scrollValue;
            }
            else
            {
                if (UserManager.Instance.User.LobbyPositionSaved)
                {
                    BaseScrollArea.Value = (float)UserManager.Instance.User.LastLobbyPosition;
                }
            }
        }
        else
        {
            // Without the experiments, the saved position is restored only if Update has saved
            // one.
            if (UserManager.Instance.User.LobbyPositionSaved)
            {
                BaseScrollArea.Value = (float)UserManager.Instance.User.LastLobbyPosition;
            }
        }

		StatsManager.Instance.QuickEvent("Lobby_StartCompleted");
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0 
            && !UserManager.Instance.User.HasFlag("Ftue_Has_Ended"))
        {
            PivStatManager.Instance.LogEvent("gameplay", "ftue", new Dictionary<string, object>() {
                {"domain", "Lobby_Started"},
            });
        }

        SlotsAudioManager.Instance.ChangeMixerSnapshot("Lobby", 1f);
    }

    /// <summary>
    /// Converts a card's x position into a normalized scroll value and tweens there over half a
    /// second. The value is then pushed away from the middle by a 4.75th of its distance from 0.5.
    /// For example, xPos 800 with ContentLength 1000 gives 0.8 + 0.3/4.75 ≈ 0.863, and xPos 200
    /// gives about 0.137.
    /// </summary>
    public void CenterLobbyOnCard(float xPos)
    {
        float newValue = xPos / BaseScrollArea.ContentLength;
        newValue += (newValue - 0.5f) / 4.75f;
        HOTween.To(BaseScrollArea, 0.5f, new TweenParms().Prop("Value", newValue));
    }

    public virtual void Update()
    {
        // Escape, which Unity also reports for the Android back button, is ignored while a dialog
        // blocks input.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            UILogic UI = FindObjectOfType<UILogic>();

            if (UI != null && !UI.HasDialogBlock())
            {
                // A CurrentLobby of -1 is handled by switching to lobby 1 and reloading through
                // the LobbyLoader scene; any other lobby asks before quitting the app.
                if (UserManager.Instance.User.CurrentLobby == -1)
                {
                    UserManager.Instance.User.CurrentLobby = 1;
                    Application.LoadLevel("LobbyLoader");
                }
                else
                {
                    GenericDialog gd = UI.DialogManager.CreateDialog<GenericDialog>("GenericDialog", "DialogPrefabs/");
                    gd.Init("Quit Game", "Are you sure?", Application.Quit);
                    UI.DialogManager.Queue(gd);
                }
            }
        }

        // Saved every frame, so the position the lobby had when the scene ended is what PostStart
        // restores next time.
        UserManager.Instance.User.LobbyPositionSaved = true;
        UserManager.Instance.User.LastLobbyPosition = BaseScrollArea.Value;
    }

    /// <summary>
    /// Both buttons are always hidden, whatever the scroll position; the scroll tweens still call
    /// this when they finish.
    /// </summary>
    private void UpdateScrollButtonVisibility()
    {
        ScrollLeftButton.gameObject.SetActive(false);
        ScrollRightButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Fills Util.RemoteLobbyCardMap from PNGs saved in persistentDataPath, so remote card art
    /// appears before the network updates finish. Does nothing when no bundle config is loaded or
    /// no local sprite collection is assigned.
    /// </summary>
    private void LoadCachedLobbyCards()
    {
        if (ConfigManager.Instance.Bundles == null)
        {
            return;
        }

        if (LocalLobbyCardSprites == null)
        {
            return;
        }

        foreach (var bundleConfig in ConfigManager.Instance.Bundles)
        {
            // Machines already in the map, or bundled in the local sprite collection, need no disk
            // lookup.
            if (Util.RemoteLobbyCardMap.ContainsKey(bundleConfig.Name))
            {
                continue;
            }

            if (LocalLobbyCardSprites.GetSpriteIdByName(bundleConfig.Name) != -1)
            {
                continue;
            }
            
            // Loads up to three images per machine. Name.png is stored under the plain name,
            // NameProgressive.png under Name+"Progressive" and NamePromo.png under Name+"Promo".
            // Each missing file is skipped on its own.
            string promotedFilePath = Path.Combine(Application.persistentDataPath, bundleConfig.Name + ".png");
            if (File.Exists(promotedFilePath))
            {
                // The 2x2 size is a placeholder that LoadImage replaces with the PNG's real size.
                // A failed decode returns false and leaves the map unchanged.
                var texture = new Texture2D(2, 2, TextureFormat.ARGB4444, false);
                if (texture.LoadImage(File.ReadAllBytes(promotedFilePath)))
                {
                    Util.RemoteLobbyCardMap[bundleConfig.Name] = texture;
                }
            }
            
            string progressiveFilePath = Path.Combine(Application.persistentDataPath, bundleConfig.Name + "Progressive.png");
            if (File.Exists(progressiveFilePath))
            {
                var texture = new Texture2D(2, 2, TextureFormat.ARGB4444, false);
                if (texture.LoadImage(File.ReadAllBytes(progressiveFilePath)))
                {
                    Util.RemoteLobbyCardMap[bundleConfig.Name + "Progressive"] = texture;
                }
            }
            
            string promoCarouselPath = Path.Combine(Application.persistentDataPath, bundleConfig.Name + "Promo.png");
            if (File.Exists(promoCarouselPath))
            {
                var texture = new Texture2D(2, 2, TextureFormat.ARGB4444, false);
                if (texture.LoadImage(File.ReadAllBytes(promoCarouselPath)))
                {
                    Util.RemoteLobbyCardMap[bundleConfig.Name + "Promo"] = texture;
                }
            }

        }
    }

    /// <summary>
    /// Tweens the scroll Value left by ScrollButtonInterval over 0.5 s, then re-runs the visibility
    /// check. For example, Value 0.45 becomes 0.35.
    /// </summary>
    private void ScrollLeftButton_OnClick()
    {
        var seq = new Sequence();
        seq.Append(HOTween.To(BaseScrollArea, 0.5f, new TweenParms().Prop("Value", BaseScrollArea.Value - ScrollButtonInterval)));
        seq.AppendCallback(UpdateScrollButtonVisibility);
        seq.Play();
    }

    /// <summary>
    /// Mirror of the left button: Value 0.45 becomes 0.55 over half a second.
    /// </summary>
    private void ScrollRightButton_OnClick()
    {
        var seq = new Sequence();
        seq.Append(HOTween.To(BaseScrollArea, 0.5f, new TweenParms().Prop("Value", BaseScrollArea.Value + ScrollButtonInterval)));
        seq.AppendCallback(UpdateScrollButtonVisibility);
        seq.Play();
    }

    // 0 is resuming, 1 is paused
    void OnApplicationPause(bool pauseStatus)
    {
        // Acts on resume only. A new stats session starts, and the notification id that opened the
        // app is logged and cleared. The daily bonus check runs again, finding UILogic itself, and
        // the featured machine may rotate if the day changed.
        if (!pauseStatus)
        {
            Debug.Log("Lobby Session Start Pause");

            Debug.Log("NOTIF ID: " + ELANManager.GetNotifID());

            ELANManager.ClearNotifID();

            StatsManager.Instance.SessionStart(false);
            CheckForConsecutiveDailyBonus();

            if (UserManager.Instance.User.Level.LevelNum > 7)
            {
                UpdateFeaturedMachine();
            }
        }
    }

    /// <summary>
    /// Empty hooks that subclasses override to show the cross-promo card and the user-mod message.
    /// </summary>
    public virtual void ShowPromoImage(CrossPromotion promo, tk2dSpriteCollectionData texture) { }

    public virtual void ShowUserMod(UserMod userMod) { }

    /// <summary>
    /// Clears the promoted-download failure flag whenever AssetBundleManager reports a load error;
    /// overrides keep that reset only by calling the base.
    /// </summary>
    public virtual void OnAssetBundleLoadError()
    {
        AssetBundleManager.Instance.PromotedDownloadFailure = false;
    }

    /// <summary>
    /// Convenience overload that takes the name and load type from the bundle description and the
    /// level from the card, which must be a LobbyCard.
    /// </summary>
    public void TransitionToSlot(BundleDescription bundle, DownloadableLobbyCard card)
    {
        TransitionToSlot(bundle.Name, bundle.LoadType, card, (card as LobbyCard).Level);
    }
    /// <summary>
    /// Routes a card tap. ComingSoon placeholders do nothing, and Remote machines download first
    /// through LoadSlotAsync unless another download is running. All other load types go straight
    /// to LoadSlot.
    /// </summary>
    public void TransitionToSlot(string name, string type, DownloadableLobbyCard card, int level)
    {
        if (name == "ComingSoon")
        {
            return;
        }

        if (type == "Remote")
        {
            if (!IsMachineDownloading)
            {
                StartCoroutine(LoadSlotAsync(name, card));
            }
        }
        else
        {
            LoadSlot(name, type, level, (card as LobbyCard).IsFeaturedMachine, card as LobbyCard);
        }
    }

    /// <summary>
    /// Logs the machine selection, records featured and high-roller status, closes open dialogs and
    /// hands off to Util.LoadSlotLevel. needsVIPLockedSound is true when the machine is still
    /// locked for the user: below the layout item's level, or, for machines only in the VIP lounge,
    /// below the required VIP tier. A machine missing from Bundles leaves it false.
    /// </summary>
    private void LoadSlot(string name, string type, int level, bool isFeatured = false, LobbyCard card = null)
    {
        bool needsVIPLockedSound = false;

        var bundleDescription = ConfigManager.Instance.Bundles.FirstOrDefault(b => b.Name == name);
        if (bundleDescription != null)
        {
            var lobbyItem = ConfigManager.Instance.LobbyLayout.FirstOrDefault(b => b.Name == name);

            if (lobbyItem != null)
            {
                needsVIPLockedSound = UserManager.Instance.User.Level.LevelNum < lobbyItem.Level;
            }
            else
            {
                var vipLoungeConfig = UserManager.Instance.User.LastBundleConfig.VIPLoungeConfigs.FirstOrDefault(b => b.MachineName == name);
                if (vipLoungeConfig != null)
                {
                    needsVIPLockedSound = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User) < vipLoungeConfig.UnlockTier;
                }
            }
        }

        // Reports the lobby filter in use, or "All" when the user has none stored.
        string filterType = "All";
        if (UserManager.Instance.User.HasString("LobbyFilter"))
        {
            filterType = UserManager.Instance.User.GetString("LobbyFilter");
        }

        bool wasMachineFeaturedFromLobby = false;

        List<PromotionEvent> activeEvents = GameEventManager.Instance.ActivePromotionEvents(true);
        List<string> activeEventNames = new List<string>();

        // Cards built from a SpecialLobbyCardItem count as featured clicks in the stat below.
        if (card != null && card.LobbyCardLobbyItem != null && card.LobbyCardLobbyItem is SpecialLobbyCardItem)
        {
            wasMachineFeaturedFromLobby = true;
        }

        if (activeEvents != null)
        {
            activeEvents.ForEach(ae => activeEventNames.Add(ae.Key));
        }
        // Log SelectMachine stat event
        StatsManager.Instance.LogEvent("selectMachine",
            new Dictionary<string, object>() {
				{ "machine", name },
				{ "machineLevel", level },
				{ "isFeaturedUnlocked", needsVIPLockedSound },
				{ "isFeatured", isFeatured },
				{ "filterType", filterType },
				{ "featuredClick", wasMachineFeaturedFromLobby},
                { "activeEvents", activeEventNames }
			}
        );

		// PivStat
		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0
			&& !UserManager.Instance.User.HasFlag("Ftue_Has_Ended"))
		{
			PivStatManager.Instance.LogEvent("gameplay", "ftue", new Dictionary<string, object>() {
				{"domain", "Lobby_Started"},
			});
		}

        // Start resets this resource to 0; it holds 1 only while the slot was entered from a
        // featured card.
        UserManager.Instance.User.GetResource("isFeatured").Count = isFeatured ? 1 : 0;

        bool isHighRoller = false;
        // A machine counts as high roller when any HighRollerConfigs entry has the same Id; a null
        // list means none do.
        var highRollerConfigs = UserManager.Instance.User.LastBundleConfig.HighRollerConfigs;
        if (highRollerConfigs != null)
        {
            foreach (var config in highRollerConfigs)
            {
                if (config.Id == name)
                {
                    isHighRoller = true;
                    break;
                }
            }
        }
            
        UILogic UIobj = FindObjectOfType<UILogic>();
        if (UIobj != null)
        {
            // Dialogs are closed before the scene change so none stays queued over the slot.
            UIobj.DialogManager.CloseAllDialogs();
        }

        // Makes sure the state machine passes through LobbyGameState before the slot level loads.
        if (!(GameStateMachine.Instance.CurrentState is LobbyGameState))
        {
            GameStateMachine.Instance.TransitionTo(new LobbyGameState());
        }
        Util.LoadSlotLevel(name, type, isHighRoller);
    }
    /// <summary>
    /// Downloads a remote machine's asset bundle with progress shown on its card, then opens the
    /// slot. Returns early when the card is already downloading or no bundle description matches
    /// the name. A bundle whose ViewType is None opens without downloading.
    /// </summary>
    private IEnumerator LoadSlotAsync(string machineName, DownloadableLobbyCard card)
    {
        if (card.IsRemoteDownloading())
        {
            Debug.Log("Machine already downloading");
            yield break;
        }

        var bundle = ConfigManager.Instance.Bundles.Find(b => b.Name == machineName);
        if (bundle == null)
        {
            Debug.Log("Couldnt find bundle description for slot " + machineName);
            yield break;
        }

        if (bundle.ViewType == ViewType.None)
        {
            LoadSlot(machineName, bundle.LoadType, (card as LobbyCard).Level, (card as LobbyCard).IsFeaturedMachine, null);
            yield return null;
            yield break;
        }
      
        // The loader warms its cache; the asset name passed below is the machine name plus
        // "Machine".
        AssetBundleLoader loader = new AssetBundleLoader();
        loader.warmCache = true;

        // IsMachineDownloading stays true across the whole awaited download, blocking other remote
        // taps in TransitionToSlot.
        IsMachineDownloading = true;
        card.ShowDownloadProgress(loader);

        string url = AssetBundleManager.GetBundleUrl(bundle);
        yield return StartCoroutine(loader.LoadBundle(url, bundle.Version, machineName + "Machine", null));

        IsMachineDownloading = false;
        card.EndDownloadProgress(machineName);

        UILogic UI = FindObjectOfType<UILogic>();
        // The slot opens only if no slot machine UI is showing when the download ends, so a player
        // who entered another machine meanwhile is not pulled away.
        if (UI != null && UI.CurrentSlotMachineUI == null)
        {
            LoadSlot(machineName, bundle.LoadType, (card as LobbyCard).Level, (card as LobbyCard).IsFeaturedMachine);
        }
    }

    /// <summary>
    /// Fetches remote config with argument 30 and applies it only if the static LastLoadedVersion
    /// grew during the load. For example, old 12 and new 13 applies, while equal versions leave the
    /// game untouched. A ConfigTracker object must exist in the scene when a newer version arrives.
    /// </summary>
    private IEnumerator LoadConfig()
    {
        int lastLoadedVersion = RemoteConfig.LastLoadedVersion;

        RemoteConfig remoteConfig = new RemoteConfig();
        yield return StartCoroutine(remoteConfig.LoadFromWeb(30));

        int newVersion = RemoteConfig.LastLoadedVersion;
        if (newVersion > lastLoadedVersion) {
            remoteConfig.UpdateGameFromConfig();
            ConfigTracker go = GameObject.Find ("ConfigTracker").GetComponent<ConfigTracker> ();
            go.updateText ();
        }
    }

    /// <summary>
    /// Runs the lobby's network steps strictly in sequence, each waiting on the last: remote
    /// config, upgrade notice, lobby card art, user mod, experiment stats, cross-version configs,
    /// cross-promo, new data, carousel and machine modifiers. Config comes first so the later steps
    /// see current settings.
    /// </summary>
    private IEnumerator DoNetworkUpdates()
    {
        yield return StartCoroutine(LoadConfig());
        string upgradeUrl = RemoteAssetManager.GetPlatformUrl("VersionUpgrade.txt");
        // The upgrade notice is handled in a callback when its download finishes, without holding
        // up the rest of this coroutine; expiresIn is 10.
        var remoteUpgradeInfo = m_assetManager.Load<RemoteJSON>(upgradeUrl, expiresIn: 10);

        remoteUpgradeInfo.OnComplete += (RemoteAsset remoteAsset) =>
        {
            const string key = "upgradeInfo";
            if (remoteUpgradeInfo.Data != null && remoteUpgradeInfo.Data.ContainsKey(key))
            {
                var info = remoteUpgradeInfo.Data[key] as Dictionary<string, object>;
                // Each field has a fallback: a default message, the rate-app URL or a built-in
                // address for the link, and not required when "required" is missing or not a bool.
                var message = info.ContainsKey("message") ? info["message"] as string : "Upgrade your app now for the latest improvements, fixes, and machines!";
                var defaultTargetUrl = PlatformConstants.GetConfig<RateAppConfig>()?.Url ?? "http://slots.example/";
                var targetUrl = info.ContainsKey("url") ? info["url"] as string : defaultTargetUrl;
                var isRequired = info.ContainsKey("required") ? info["required"] as bool? ?? false : false;
                UILogic UI = FindObjectOfType<UILogic>();
                // Show a dismissable dialog if not required.
                UI.ShowGenericDialog("Install Update?", message, () => {  Util.OpenURL(targetUrl); }, !isRequired, !isRequired);
            }

            // The asset is disposed after every completion, whether or not it held upgrade info.
            remoteUpgradeInfo.Dispose();
        };

        yield return StartCoroutine(Util.TryDownloadLobbyCards(m_assetManager, LocalLobbyCardSprites));

        // The mod file lives at a per-user path under REMOTE_GAME_BASE; a failed request simply
        // skips the mod step.
        UnityWebRequest usermodwww = UnityWebRequest.Get(PlatformConstants.REMOTE_GAME_BASE + "/Users/" + UserManager.Instance.User.UserID + "/UserMod.bytes");
        // The yield sits outside the try because C# forbids yield return inside a try block that
        // has a catch clause.
        yield return usermodwww.Send();
        try
        {
            if (UnityWebRequestEx.IsSuccessfulRequest(usermodwww))
            {
                StatsManager.Instance.QuickEvent("UserMod_Found", true);

                // Parse failures and errors while applying the mod are caught below and logged,
                // and the coroutine carries on to the later steps.
                Stream ms = new MemoryStream( usermodwww.downloadHandler.data ); 
                var userMod = new Engine.UserMod(ms);
                
                // Credits are captured before the mod runs so any change can be reported as
                // inflow. For example, 10000 before and 15000 after logs 5000.
                var creditsBeforeMod = UserManager.Instance.User.Credits;
                if (userMod != null)
                {
                    // Every entry is logged as found before the mod is tried, whether or not it
                    // then applies.
                    foreach (var resource in userMod.Absolutes)
                    {
                        StatsManager.Instance.LogEvent("UserMod_Found_WithKey",
                            new Dictionary<string, object>() {
                                {"version", userMod.Version},
                                {"resource", resource.Name},
                                {"amount", resource.Count},
                                {"action", "absolute"},
                            },
                            false,
                            0,
                            true
                        );
                    }

                    foreach (var resource in userMod.Deltas)
                    {
                        StatsManager.Instance.LogEvent("UserMod_Found_WithKey",
                            new Dictionary<string, object>() {
                                {"version", userMod.Version},
                                {"resource", resource.Name},
                                {"amount", resource.Count},
                                {"action", "delta"},
                            },
                            false,
                            0,
                            true
                        );
                    }
                }

                const bool isStartingMod = true;
                // isStartingMod is true here. The user is updated, saved and post-processed only
                // when TryExecuteMod reports that it applied.
                bool shouldSaveUser = userMod.TryExecuteMod(UserManager.Instance.User, "ClassicSlots", isStartingMod);
                if (shouldSaveUser)
                {
                    if (creditsBeforeMod != UserManager.Instance.User.Credits)
                    {
                        var bonusCredits = UserManager.Instance.User.Credits - creditsBeforeMod;
                        StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "usermod", bonusCredits);
                    }

                    // The level is recomputed from the changed user data before
                    // HighestGrantedLevel is matched to it.
                    UserManager.Instance.User.UpdateLevel();

                    // For debug user mod to jump players to a certain level in the new progression track.
                    UserManager.Instance.User.HighestGrantedLevel = UserManager.Instance.User.Level.LevelNum;
                    UserManager.Instance.Save(true);

                    // Absolutes are handled before deltas; both act only on resource names they
                    // know.
                    HandleUserModAbsolutes(userMod);
                    HandleUserModDeltas(userMod);

                    if (PlatformConstants.GetConfig<MissionAppConfig>() != null)
                    {
                        // Only with a mission config: a positive SkipToStage resource jumps to
                        // that stage and is then reset to 0, so the jump happens once.
                        int skipToStage = (int)UserManager.Instance.User.GetResource("SkipToStage").Count;

                        if (skipToStage > 0)
                        {
                            StageManager.Instance.SkipToStage(skipToStage, false);
                            UserManager.Instance.User.SetResource("SkipToStage", 0);
                        }
                    }

                    // A mod with a message is shown to the player and triggers ReloadLobby for
                    // subscribers.
                    if (!string.IsNullOrEmpty(userMod.Message))
                    {
                        ShowUserMod(userMod);
                        if (ReloadLobby != null)
                        {
                            ReloadLobby();
                        }
					}
                }
                
                // Experiment overrides are applied whenever the mod has any, even if the mod
                // itself did not apply.
                if (userMod.Experiments != null)
                {
                    foreach(var exp in userMod.Experiments)
                    {
                        UserManager.Instance.SetExperimentOverrideAdmin(exp.Name, exp.Value);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception while retrieving usermod file from net:\n" + e);
        }

        // Sent after the mod's experiment overrides, so these stats already include them.
        StatsManager.Instance.SendExperimentStats();

        // Each cross-version load runs only until it succeeds once, since the flags on UserManager
        // stay set afterwards.
        if (UserManager.Instance.CrossVersionChallengesLoaded == false)
        {
            yield return StartCoroutine(LoadCrossVersionChallengesConfig());
        }

        if (UserManager.Instance.CrossVersionConfigLoaded == false)
        {
            yield return StartCoroutine(LoadCrossVersionConfig());
        }

        // The cross-promotion card is shown only when XPromoLobby is non-zero and the current
        // promotion has a LobbyCard placement; its image arrives through a callback to
        // ShowPromoImage.
        if (UserManager.Instance.GetExperiment("XPromoLobby") != 0)
        {
            CrossPromotion promo = CrossPromotionManager.GetCrossPromotion();
            if (promo != null && promo.Placements.ContainsKey(CrossPromotion.Placement.LobbyCard))
            {
                CrossPromotionManager.GetCrossPromoImage(promo, CrossPromotion.Placement.LobbyCard, (tk2dSpriteCollectionData promoSpriteData) =>
                {
                    ShowPromoImage(promo, promoSpriteData);
                });
            }
        }

		AssetBundleManager.Instance.DownloadNewData ();

        // LoadCarousel is an empty hook here and runs unless DisableCarousel is set.
        if (UserManager.Instance.GetExperiment("DisableCarousel") == 0)
        {
            LoadCarousel();
        }

        yield return StartCoroutine(MachineModifierManager.Instance.LoadFromWeb());
    }

    /// <summary>
    /// Logs each delta as applied and acts on the names it knows. VIPv3AddDays_* adds that many
    /// days of the named VIP tier, and ComplimentaryCredits only logs a stat. Other names pass
    /// without action.
    /// </summary>
    void HandleUserModDeltas(UserMod userMod)
    {
        foreach (var resource in userMod.Deltas)
        {
            StatsManager.Instance.LogEvent("UserModUpdate",
                new Dictionary<string, object>() {
                    {"version", userMod.Version},
                    {"resource", resource.Name},
                    {"amount", resource.Count},
                    {"action", "delta"},
                },
                false,
                0,
                true
            );

            switch (resource.Name)
            {
                case "ComplimentaryCredits":
                    StatsManager.Instance.LogEvent("ComplimentaryCredits", new Dictionary<string, object>() {
							{ "credits", resource.Count }
					    }
                    );
                    break;
                case "VIPv3AddDays_Silver":
                    VIPUserEx.AdminAddVIPStatusV3(UserManager.Instance.User, "Silver", resource.Count);
                    break;
                
                case "VIPv3AddDays_Gold":
                    VIPUserEx.AdminAddVIPStatusV3(UserManager.Instance.User, "Gold", resource.Count);
                    break;
                
                case "VIPv3AddDays_Diamond":
                    VIPUserEx.AdminAddVIPStatusV3(UserManager.Instance.User, "Diamond", resource.Count);
                    break;
                
                case "VIPv3AddDays_Black":
                    VIPUserEx.AdminAddVIPStatusV3(UserManager.Instance.User, "Black", resource.Count);
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Acts on absolute values. PayerStatusMod 1 marks the user as a verified payer in era 1, while
    /// -1 clears payer and verified status but leaves IsPayerInEra1 set; any other value changes
    /// nothing. SetDailyBonus stores the streak to grant, which CheckForConsecutiveDailyBonus picks
    /// up. Unknown names are logged as errors.
    /// </summary>
    void HandleUserModAbsolutes(UserMod userMod)
    {
        foreach (var resource in userMod.Absolutes)
        {
            StatsManager.Instance.LogEvent("UserModUpdate",
                                        new Dictionary<string, object>() {
                                        { "version", userMod.Version },
                                        { "resource", resource.Name },
                                        { "amount", resource.Count },
                                        { "action", "absolute" },
                },
                false,
                0,
                true
            );

            switch (resource.Name)
            {
                case "PayerStatusMod":
                    if (resource.Count == 1)
                    {
                        UserManager.Instance.User.Stats.PayerStatus = true;
                        UserManager.Instance.User.Stats.IsPayerInEra1 = true;
                        UserManager.Instance.User.Stats.PayerStatusVerified = true;
                    }
                    else if (resource.Count == -1)
                    {
                        UserManager.Instance.User.Stats.PayerStatus = false;
                        UserManager.Instance.User.Stats.PayerStatusVerified = false;
                    }
                    break;
                case "SetDailyBonus":
                    UserManager.Instance.User.SetResource("NextDayDailyBonusMod", resource.Count);
                    break;
                case "ComplimentaryCredits":
                    StatsManager.Instance.LogEvent("ComplimentaryCredits", new Dictionary<string, object>() {
                            { "credits", resource.Count }
                        }
                    );
                    break;
                default:
                    Debug.LogError("Unhandled userMod resource: " + resource.Name);
                    break;
            }
        }
    }

    /// <summary>
    /// Loads the challenge config from disk, then from the web. The loaded flag is set only on
    /// success, so DoNetworkUpdates tries again on the next lobby start.
    /// </summary>
    private IEnumerator LoadCrossVersionChallengesConfig()
    {
        ChallengeManager.Instance.LoadFromDisk();
        yield return StartCoroutine(ChallengeManager.Instance.LoadFromWeb());
        if (ChallengeManager.Instance.CrossVersionChallengesConfigLoaded)
        {
            OnCrossVersionChallengesConfigLoaded();
        }
    }

    private void OnCrossVersionChallengesConfigLoaded()
    {
        UserManager.Instance.CrossVersionChallengesLoaded = true;
    }

    /// <summary>
    /// Same disk-then-web pattern as the challenges config, with its own flag.
    /// </summary>
    private IEnumerator LoadCrossVersionConfig()
    {
        CrossVersionConfigManager.Instance.LoadFromDisk();
        yield return StartCoroutine(CrossVersionConfigManager.Instance.LoadFromWeb());
        if (CrossVersionConfigManager.Instance.CrossVersionConfigLoaded)
        {
            OnCrossVersionConfigLoaded();
        }
    }

    private void OnCrossVersionConfigLoaded()
    {
        UserManager.Instance.CrossVersionConfigLoaded = true;
    }

    private IEnumerator LoadPackagesConfig()
    {
        PackageConfigManager.Instance.LoadFromDisk();
        yield return StartCoroutine(PackageConfigManager.Instance.LoadFromWeb());
        if (PackageConfigManager.Instance.ConfigLoaded)
        {
            PackageConfigLoaded();
        }
    }

    private void PackageConfigLoaded()
    {
        UserManager.Instance.PackagesConfigLoaded = true;
    }

    /// <summary>
    /// Empty hook for the coin effect played when bonus credits are granted on dialog close.
    /// </summary>
    public virtual void EmitCoinDoobers()
    {
    }

    /// <summary>
    /// Does nothing without a TargetVersion string on the user. When IsVersionGreater(GAME_VERSION,
    /// TargetVersion) holds, the update check runs. Otherwise the configurable modal may be queued
    /// on days the config allows, keyed on today's day of year.
    /// </summary>
    public void CheckForForceUpdate(UILogic UI)
    {
        if (UserManager.Instance.User != null && UserManager.Instance.User.HasString("TargetVersion"))
        {
            if (ForceUpdate.IsVersionGreater(PlatformConstants.GAME_VERSION, UserManager.Instance.User.GetString("TargetVersion")))
            {
                ForceUpdate.CheckForUpdate();
            }
            else if (ConfigManager.Instance.CanShowForceUpdateModal(DateTime.Now.DayOfYear))
            {
                var forceUpdateViewCount = (int)UserManager.Instance.User.GetResource("ForceUpdateViews").Count;
                // The view counter goes up only from non-negative values; a negative count stays
                // as it is.
                if (forceUpdateViewCount >= 0)
                {
                    UserManager.Instance.User.SetResource("ForceUpdateViews", forceUpdateViewCount + 1);
                }

                var forceUpdateDialogueAssets = ConfigManager.Instance.GetForceUpdateModalAssets();

                if(forceUpdateDialogueAssets != null)
                {
                    ForceUpdateDialogue collectDialog = UI.DialogManager.CreateDialog<ForceUpdateDialogue>("ForceUpdateDialogue", "DialogPrefabs/");
                    UI.DialogManager.Queue(collectDialog);

                    collectDialog.Init(forceUpdateDialogueAssets);
                }
            }
        }
    }

    /// <summary>
    /// The flag is set before the dialog is queued, so the dialog appears at most once per user,
    /// even if it is dismissed at once.
    /// </summary>
    public void CheckForFBInit(UILogic UI)
    {
        if (!UserManager.Instance.User.HasFlag("DontShowOpenningDialogue"))
        {
            UserManager.Instance.User.SetFlag("DontShowOpenningDialogue");
            FBConnectDialogue fbDialog = UI.DialogManager.CreateDialog<FBConnectDialogue>("FBConnectDialogue", "DialogPrefabs/");
            UI.DialogManager.Queue(fbDialog);
        }
    }

    /// <summary>
    /// Queued on every lobby start while either acceptance flag is missing.
    /// </summary>
    private void CheckForGDPRCompliance(UILogic UI)
    {
        if (!UserManager.Instance.User.HasFlag("TOS_Accepted")
            || !UserManager.Instance.User.HasFlag("Privacy_Policy_Accepted"))
        {
            GDPRComplianceDialog gdpross = UI.DialogManager.CreateDialog<GDPRComplianceDialog>("GDPRComplianceDialog", "DialogPrefabs/");
            UI.DialogManager.Queue(gdpross);
            if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
            {
                PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                    {"domain", PivStatManager.Instance.GetGameLocation()},
                    {"kingdom", "GDPRCompliance"},
                    {"phylum", "open"}
                });
            }
        }
    }

    /// <summary>
    /// Grants the daily streak bonus at most once per day and never stacks it: it returns early if
    /// a daily bonus or wheel dialog is already showing or queued. UI may be null, as on resume,
    /// and is then found in the scene.
    /// </summary>
    public void CheckForConsecutiveDailyBonus(UILogic UI = null)
    {
        if (UI == null)
        {
            UI = FindObjectOfType<UILogic>();
        }

        // check if the daily bonus stuff is already being shown
        var currentDialogs = UI.DialogManager.GetCurrentDialogs();
        if(currentDialogs != null)
        {
            foreach (var dialog in currentDialogs)
            {
                if (dialog is DailyBonusDialog || dialog is DailyBonusWheelDialog)
                {
                    return;
                }
            }
        }

        // check if the daily bonus stuff is queued to be shown
        var queuedDialogs = UI.DialogManager.GetQueuedDialogs();
        if(queuedDialogs != null)
        {
            foreach (var dialog in queuedDialogs)
            {
                if (dialog is DailyBonusDialog || dialog is DailyBonusWheelDialog)
                {
                    return;
                }
            }
        }

        // A UTC date stored under the older key is converted to local time and moved to
        // ConsecutiveDailyBonusLocal, so this migration happens once.
        var consecutiveUTCCollect = UserManager.Instance.User.GetDate("ConsecutiveDailyBonusCollect");
        if (consecutiveUTCCollect != null)
        {
            var consecutiveLocalCollect = consecutiveUTCCollect.Value.ToLocalTime();
            UserManager.Instance.User.Dates.Remove("ConsecutiveDailyBonusCollect");
            UserManager.Instance.User.SetDate("ConsecutiveDailyBonusLocal", consecutiveLocalCollect);
        }

        var mod = UserManager.Instance.User.GetResource("NextDayDailyBonusMod");
        // A pending SetDailyBonus mod sets the streak count, dates it now and then clears itself,
        // so the next collection continues from that count.
        if (mod.Count > 0)
        {
			UserManager.Instance.User.SetResource("ConsecutiveDailyBonus", mod.Count);
			UserManager.Instance.User.SetDate("ConsecutiveDailyBonusLocal", DateTime.Now);

			UserManager.Instance.User.SetResource("NextDayDailyBonusMod", 0);
        }
        
        var consecutiveDailyBonus = UserManager.Instance.User.GetDate("ConsecutiveDailyBonusLocal");
        DateTime localTimeNow = DateTime.Now;

        int streak = 1;
        int displayedStreak = 1;
        int multiplier = 1;
        bool collectFullStreak = false;
        bool wouldStackFrenzies = false;
        // With no date, or more than one day since the last collection, the streak starts over at
        // 1 with multiplier 1. Exactly one day continues it. Zero days leaves collectFullStreak
        // false, and nothing is shown.
        if (!consecutiveDailyBonus.HasValue)
        {
			streak = 1;
			displayedStreak = streak;
			collectFullStreak = true;
        }
        else
        {
            var consecutiveDailyBonusTime = consecutiveDailyBonus.Value;
            int daysSinceDate = Util.DaysSinceDate(consecutiveDailyBonusTime);
            if (daysSinceDate > 1)
            {
				streak = 1;
				displayedStreak = streak;
				collectFullStreak = true;

				StatsManager.Instance.QuickEvent("DailyBonusStreakReset");
			}
			else if (daysSinceDate == 1)
            {
                // The streak is one more than the stored count: stored 6 gives 7.
                streak = Convert.ToInt32(UserManager.Instance.User.GetResource("ConsecutiveDailyBonus").Count + 1);
                displayedStreak = streak;

                // Past 30 the displayed day wraps, with 30 kept instead of 0: 31 shows 1 and 60
                // shows 30. wouldStackFrenzies is passed on to the dialog.
                if (streak > 30)
                {
                    wouldStackFrenzies = true;
                    displayedStreak = streak % 30;
                    if (displayedStreak == 0)
                    {
                        displayedStreak = 30;
                    }
                }
                multiplier = MultiplierForDailyStreak(streak);
                collectFullStreak = true;
            }
        }

        if (collectFullStreak)
        {
            // The wheel experiment replaces the streak dialog entirely.
            if(UserManager.Instance.GetExperiment("DailyBonusWheel") > 0)
            {
                LoadDailyBonusWheel(UI);
            }
            else
            {
                // 500 is the fallback when no DailyBonusConfig exists; otherwise its
                // StreakMultiplier field supplies the base coins.
                int baseCoins = 500;
                var dailyBonusConfig = PlatformConstants.GetConfig<DailyBonusConfig>();
                if (dailyBonusConfig != null)
                {
                    baseCoins = dailyBonusConfig.StreakMultiplier;
                }

                DailyBonusDialog collectDialog = UI.DialogManager.CreateDialog<DailyBonusDialog>("DailyBonusDialog", "DialogPrefabs/");
                var vipConfig = PlatformConstants.GetConfig<VIPConfig>();
                int vipTier = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User, vipConfig.Tiers);
                VIPTier tier;
                tier = vipConfig.Tiers[vipTier];
                // Example: base 500 and multiplier 7 give 3500, and with DailyBonusPercent 0.1 the
                // rounded VIP bonus is 350, for a total of 3850. vipConfig must be present, since
                // its tiers are read without a check.
                double baseReward = baseCoins * multiplier;
                double vipBonus = Math.Round(baseReward * tier.DailyBonusPercent);

                double totalCreditGrant = baseReward + vipBonus;

                StatsManager.Instance.LogEvent("DailyBonusStreakRewarded",
                        new Dictionary<string, object>() {
                            {"streak", displayedStreak},
                            {"multiplier", multiplier},
                            {"total", totalCreditGrant}
                        }
                );

                collectDialog.Init(displayedStreak, baseCoins, multiplier, vipBonus, totalCreditGrant, wouldStackFrenzies);
                UI.DialogManager.Queue(collectDialog);
                // Rewards are granted only when the dialog closes; until then no credits, streak
                // or date change.
                collectDialog.OnClose += delegate
                {
                    // For a user with IsFBUser set, the base is recomputed with multiplier + 1
                    // while the VIP bonus keeps its earlier value. For example, 500 × 8 = 4000
                    // plus 350 gives 4350, while the stat logged above keeps the earlier total.
                    if(baseReward == (baseCoins * multiplier)
                        && UserManager.Instance.User.IsFBUser)
                    {
                        baseReward = (baseCoins * (multiplier+1));
                        totalCreditGrant = baseReward + vipBonus;
                    }
                    
                    IncentiveManager.Instance.FlushAndCreateDailyBonusIncentive();
                    EmitCoinDoobers();

                    UserManager.Instance.User.Credits += totalCreditGrant;
                    // The streak count and date are written here, using the time captured when the
                    // check ran, and then saved.
                    UserManager.Instance.User.GetResource("ConsecutiveDailyBonus").Count = streak;
                    UserManager.Instance.User.SetDate("ConsecutiveDailyBonusLocal", localTimeNow);
                    StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "dailyStreak", totalCreditGrant);

                    UserManager.Instance.Save(true);
                };

                // This pipeline event reports the total computed before the close handler may
                // raise it.
                if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
                {
                    PivStatManager.Instance.LogEvent("gameplay", "collect_bonus", new Dictionary<string, object>() {
                        {"domain", "lobby"},
                        {"kingdom", "daily"},
                        {"value1", totalCreditGrant},
                        {"value5", UserManager.Instance.User.Credits}
                    });
                }
            }
        }
    }

    /// <summary>
    /// Maps a streak day to a multiplier. Days 1 to 6 return the day itself, and from 30 on the day
    /// is reduced modulo 30, with 0 becoming 30. After that, days 7, 14 and 21 return 7, 14 and 21,
    /// and every other day returns 6. For example, 10 gives 6, 28 gives 6, 30 gives 30, and 31
    /// reduces to 1 and gives 6, since the first rule is not checked again.
    /// </summary>
    private int MultiplierForDailyStreak(int days)
    {
        if (days <= 6) //streaks 1-6
            return days;

        if (days >= 30) //days 30+
        {
            days %= 30;
            if (days == 0)
                return 30;
        }

        // week is 1, 2 or 3 for days 7 to 27; days 28 and 29 have week 4 and fall to the default.
        int week = days / 7;

        int multiplier = 6;

        if (days % 7 == 0)
        {
            switch (week)
            {
                case 1:
                    multiplier = 7;
                    break;
                case 2:
                    multiplier = 7*2;
                    break;
                case 3:
                    multiplier = 7*3;
                    break;
                default:
                    break;
            }
        }

        return multiplier;
    }

    /// <summary>
    /// Queues the bonus wheel on the DailyBonusDialog prefab in place of the streak dialog. On
    /// close, the won Credits are added, the collection date is set so the daily check skips until
    /// the next day, and the user is saved. The ConsecutiveDailyBonus count is not touched here.
    /// </summary>
    private void LoadDailyBonusWheel(UILogic UI)
    {
        DailyBonusWheelDialog collectDialog = UI.DialogManager.CreateDialog<DailyBonusWheelDialog>("DailyBonusDialog", "DialogPrefabs/");
        if (collectDialog != null)
        {
            collectDialog.Init(ConfigManager.Instance.DailyBonusWheel);

            UI.DialogManager.Queue(collectDialog);
            collectDialog.OnClose += delegate
            {
                EmitCoinDoobers();

                UserManager.Instance.User.Credits += collectDialog.Credits;
                UserManager.Instance.User.SetDate("ConsecutiveDailyBonusLocal", DateTime.Now);
                StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "dailyStreak", collectDialog.Credits);
                UserManager.Instance.Save(true);
                StatsManager.Instance.LogEvent("DailyBonusWheelRewarded",
                        new Dictionary<string, object>() {
                            {"total", collectDialog.Credits}
                        }
                );
                if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
                {
                    PivStatManager.Instance.LogEvent("gameplay", "collect_bonus", new Dictionary<string, object>() {
                        {"domain", "lobby"},
                        {"kingdom", "bonusWheel"},
                        {"value1", collectDialog.Credits},
                        {"value5", UserManager.Instance.User.Credits}
                    });
                }
            };
        }
    }

    /// <summary>
    /// Same wheel flow with the BonusWheelReward prefab but outside the daily bonus: it leaves the
    /// daily date alone and logs inflow under bonusWheelCollect.
    /// </summary>
    public void LoadBonusWheel(UILogic UI)
    {
        DailyBonusWheelDialog collectDialog = UI.DialogManager.CreateDialog<DailyBonusWheelDialog>("BonusWheelReward", "DialogPrefabs/");
        if (collectDialog != null)
        {
            collectDialog.Init(ConfigManager.Instance.DailyBonusWheel);

            UI.DialogManager.Queue(collectDialog);
            collectDialog.OnClose += delegate
            {
                EmitCoinDoobers();
                UserManager.Instance.User.Credits += collectDialog.Credits;
                StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "bonusWheelCollect", collectDialog.Credits);
                UserManager.Instance.Save(true);
                StatsManager.Instance.LogEvent("BonusWheelRewarded",
                        new Dictionary<string, object>() {
                            {"total", collectDialog.Credits}
                        }
                );

                if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
                {
                    PivStatManager.Instance.LogEvent("gameplay", "collect_bonus", new Dictionary<string, object>() {
                        {"domain", "lobby"},
                        {"kingdom", "bonusWheel"},
                        {"value1", collectDialog.Credits},
                        {"value5", UserManager.Instance.User.Credits}
                    });
                }
            };
        }
    }

	/// <summary>
	/// The empty hooks below are overridden by subclasses; LoadCarousel is called from
	/// DoNetworkUpdates.
	/// </summary>
	public virtual void StopMusic ()
	{
	}

	public virtual void StartMusic ()
	{
	}

	public virtual void PauseCreditView()
    {

    }

    public virtual void StartCreditView()
    {

    }

    public virtual void HideSweepstakesDoggler()
    {
    }

    protected virtual void LoadCarousel()
    {

    }

    public virtual void UpdateCardDownloadStatus(string machineName)
    {
    }

    /// <summary>
    /// Rotates the featured machine every few days, keeping FeaturedMachines as a newest-first
    /// history of at most 10 names. With no date or an empty list, a first pick is added and
    /// counting starts. Each call on a later day adds one to FeaturedMachineDays, and once that
    /// passes 2 a new machine is picked and the featured cards in LobbyPage are refilled. For
    /// example, the first two new days only count, and the third resets the count to 0 and picks.
    /// </summary>
    void UpdateFeaturedMachine()
    {
        var timeStamp = UserManager.Instance.User.GetDate("FeaturedMachine");
        var lobby = ConfigManager.Instance.LobbyLayout;
        List<VIPLoungeConfig> vipLounge = null;
        if (UserManager.Instance.User.LastBundleConfig != null)
        {
            vipLounge = UserManager.Instance.User.LastBundleConfig.VIPLoungeConfigs;
        }

        if (!timeStamp.HasValue || UserManager.Instance.User.FeaturedMachines.Count == 0)
        {
            UserManager.Instance.User.SetDate("FeaturedMachine", DateTime.Now);
            UserManager.Instance.User.GetResource("FeaturedMachineDays").Count = 0;

            var selectedMachine = SelectNewFeaturedMachine(lobby);
            if (selectedMachine != null)
            {
                UserManager.Instance.User.FeaturedMachines.Add(selectedMachine.Name);
            }
        }
        else
        {
            // The date is re-stamped on each counted day, so later launches on the same day count
            // from the new stamp.
            var daysSince = Util.DaysSinceDate(timeStamp.Value);
            if (daysSince >= 1)
            {
                UserManager.Instance.User.GetResource("FeaturedMachineDays").Count++;
                UserManager.Instance.User.SetDate("FeaturedMachine", DateTime.Now);
                if (UserManager.Instance.User.GetResource("FeaturedMachineDays").Count > 2)
                {
                    UserManager.Instance.User.GetResource("FeaturedMachineDays").Count = 0;

                    var selectedMachine = SelectNewFeaturedMachine(lobby);
                    if (selectedMachine != null)
                    {
                        var machineName = selectedMachine.Name;

                        UserManager.Instance.User.FeaturedMachines.Insert(0, machineName);
                        // Inserting at 0 and dropping index 10 keeps the newest 10 names.
                        if (UserManager.Instance.User.FeaturedMachines.Count > 10)
                        {
                            UserManager.Instance.User.FeaturedMachines.RemoveAt(10);
                        }

                        if (LobbyPage.FeaturedPointer != null && LobbyPage.FeaturedPointer.gameObject != null)
                        {
                            var bundle = ConfigManager.Instance.Bundles.FirstOrDefault(b => b.Name == machineName);
                            if (bundle != null)
                            {
                                // A single-size pick shows the pointer and the single card, and a
                                // tall pick shows only the tall card; other sizes change nothing.
                                switch (selectedMachine.Size)
                                {
                                    case CardSize.Single:
                                        LobbyPage.FeaturedPointer.gameObject.SetActive(true);
                                        LobbyPage.FeaturedCardSingle.gameObject.SetActive(true);
                                        LobbyPage.FeaturedCardTall.gameObject.SetActive(false);
                                        LobbyPage.FeaturedPointer.Populate(bundle, selectedMachine, false, LobbyCard.CardState.FeaturedPointer);
                                        LobbyPage.FeaturedCardSingle.Populate(bundle, selectedMachine, false, LobbyCard.CardState.Featured);
                                        break;
                                    case CardSize.Tall:
                                        LobbyPage.FeaturedPointer.gameObject.SetActive(false);
                                        LobbyPage.FeaturedCardSingle.gameObject.SetActive(false);
                                        LobbyPage.FeaturedCardTall.gameObject.SetActive(true);
                                        LobbyPage.FeaturedCardTall.Populate(bundle, selectedMachine, false, LobbyCard.CardState.Featured);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        // When the current pick is in neither the lobby layout nor the VIP lounge, another is
        // chosen at once; with no VIP lounge list this check is skipped.
        if (lobby.FirstOrDefault(b => b.Name == UserManager.Instance.User.FeaturedMachines[0]) == null && vipLounge != null)
        {
            if (vipLounge.FirstOrDefault(b => b.MachineName == UserManager.Instance.User.FeaturedMachines[0]) == null)
            {
                UserManager.Instance.User.SetDate("FeaturedMachine", DateTime.Now);
                UserManager.Instance.User.GetResource("FeaturedMachineDays").Count = 0;

                var selectedMachine = SelectNewFeaturedMachine(lobby);
                if (selectedMachine != null)
                {
                    UserManager.Instance.User.FeaturedMachines.Insert(0, selectedMachine.Name);
                    if (UserManager.Instance.User.FeaturedMachines.Count > 10)
                    {
                        UserManager.Instance.User.FeaturedMachines.RemoveAt(10);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks uniformly at random among layout items not yet in the featured history and not named
    /// like ComingSoon. Returns null when none remain, and callers then leave the list unchanged.
    /// </summary>
    LobbyItem SelectNewFeaturedMachine(List<LobbyItem> lobby)
    {
        var filteredLobby = lobby.Where(item => 
            !UserManager.Instance.User.FeaturedMachines.Contains(item.Name) && 
            !item.Name.Contains("ComingSoon")).ToList();

        var random = new System.Random();
        if (filteredLobby.Count != 0)
        {
            return filteredLobby[random.Next(filteredLobby.Count)];
        }

        return null;
    }

}
