using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Engine;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The game's scenes, by name, as their scene files would hold them: the root objects with the
/// game's MonoBehaviours and the fields wired in the editor, the other serialized fields as Unity
/// loads them. A prefab a scene refers to is the asset of that name (Resources), an instance of one
/// is a copy of it.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The machines the build ships, each a scene of its own (in an asset bundle of that name).
    /// </summary>
    public static readonly string[] Machines = { "Orchard", "Meadow", "Summit", "PickBonus", "MatchThree", "CashGrab", "Cascade", "StickyWilds", "WildMultipliers",
        "WheelBonus", "Fishing", "PrizeWalk", "PreFSWheel", "GoldOrchard", "Respins", "Mystery", "TreasureTrail", "AlleyCats" };

    /// <summary>
    /// The machines whose UI has the minimal bottom bar, with its turbo control, in place of the
    /// default one.
    /// </summary>
    static readonly string[] TurboMachines = { "TreasureTrail" };

    /// <summary>
    /// The machines of the classic kind (GameLogic), each a scene of its own too.
    /// </summary>
    public static readonly string[] ClassicMachines = { "DealNoDeal", "MoneyBags", "HiLo", "MegaWheel", "Pachinko", "Gates", "PickPrizes", "FindPairs" };

    public static void Register()
    {
        EngineHost.RegisterScene("PreLobby", PreLobby);
        EngineHost.RegisterScene("PersistedElements", PersistedElements);
        EngineHost.RegisterScene("LobbyLoader", LobbyLoader);
        EngineHost.RegisterScene("LobbyOrtho", LobbyOrtho);
        EngineHost.RegisterScene("Slot", Slot);
        EngineHost.RegisterScene("OrchardTrio", MultiMachine);
        EngineHost.RegisterScene("PartnerOrchard", WebMachine);
        foreach (string machine in Machines)
        {
            EngineHost.RegisterScene(machine, () => Machine(machine));
        }
        // The missions' machine: its reels carry the chains that a chains mission breaks, each break
        // shown over its symbol.
        EngineHost.RegisterScene("Cherries", () => Add<ChainsMachineFeatureView>(Machine("Cherries").MainMachineView.gameObject).ChainBreakPrefab = Resources.Load<GameObject>("ChainBreak"));
        foreach (string machine in ClassicMachines)
        {
            EngineHost.RegisterScene(machine, () => Classic(machine));
        }
    }

    static void PreLobby()
    {
        Add<PushHandler>("PushHandler");
        PreLobbyLogic logic = Add<PreLobbyLogic>("PreLobby");
        logic.LoadCam = Add<Camera>("LoadCamera", logic);
        logic.ProgressBar = Bar(logic);
    }

    static void PersistedElements()
    {
        PersistedLogicManager manager = Add<PersistedLogicManager>("PersistedElements");
        manager.MachineLoadingMusicSource = Add<AudioSource>("MachineLoadingMusic", manager);
        manager.AmbientMusicSource = Add<AudioSource>("AmbientMusic", manager);
        manager.profilePicYou = Resources.Load<Texture2D>("ProfilePicYou");
        manager.profilePicLoading = Resources.Load<Texture2D>("ProfilePicLoading");
        // The config's debug label, found by name when the lobby takes in a newer config.
        Add<ConfigTracker>(Add<GUIText>("ConfigTracker", manager).gameObject);
        UILogic ui = manager.UI = Add<UILogic>(manager.gameObject);
        ui.Camera = Add<Camera>("UICamera", ui);
        ui.FlipCamera = Add<Camera>("FlipCamera", ui);
        ui.ModalBG = Add<tk2dSprite>("ModalBG", ui.Camera).gameObject;
        Add<tk2dUIItem>(ui.ModalBG);
        ui.HiddenModalBG = Add<tk2dUIItem>("HiddenModalBG", ui.Camera).gameObject;
        ui.SlotMachineUIParent = Add<Transform>("SlotMachineUI", ui.Camera).gameObject;
        ui.DialogLayer = Add<Transform>("Dialogs", ui).gameObject;
        ui.ModalPrefab = Add<Transform>("ModalBackground", ui).gameObject;
        ui.BigWin = Instance<BigWin>(ui.Camera);
        ui.RateAppFlow = Instance<RateAppFlow>(ui.Camera);
        Add<ChallengeConfigTracker>(Add<GUIText>("ChallengeConfigTracker", manager).gameObject);
        ui.ChatUIPrefab = Resources.Load<GameObject>("ChatUI");
        ui.ChatUILayer = Add<Transform>("Chat", ui).gameObject;
        ui.YoloTournamentWindowPrefab = Resources.Load<YoloTournamentWindow>("YoloTournamentWindow");
        ui.AchievementsDialog = Resources.Load<AchievementDialog>("AchievementDialog");
        // The toasters that slide in at the top: the plain one, the long one of the progressives, a
        // VIP tier's and a challenge's progress.
        ui.ToasterPrefab = Resources.Load<ToasterView>("Toasters/Toaster");
        ui.SlicedToasterPrefab = Resources.Load<ToasterView>("Toasters/SlicedToaster");
        ui.VIPToasterPrefab = Resources.Load<VIPToasterView>("Toasters/VIPToaster");
        ui.ChallengeToasterPrefab = Resources.Load<ChallengeToasterView>("Toasters/ChallengeToaster");
        TicketsAwardedToaster tickets = Add<TicketsAwardedToaster>("TicketsAwardedToaster", ui.Camera);
        tickets.DescriptionText = Add<tk2dTextMesh>("Tickets", tickets);
        MachineUnlockedToaster toaster = Add<MachineUnlockedToaster>("MachineUnlockedToaster", ui.Camera);
        toaster.ClickArea = Add<tk2dUIItem>("ClickArea", toaster);
        ui.SlotUI = new[] { ui.SlotMachineUIParent };
        Add<AdminRunner>(manager.gameObject);
        Add<BundleTracker>(Add<GUIText>("BundleTracker", manager).gameObject);
        ui.TournamentWindow = Add<TournamentWindow>("TournamentWindow", ui.Camera);
        // The machine's banner for a sister app, saved hidden: a machine shows it where it may.
        GameObject promo = new GameObject("CrossPromoWindow");
        promo.SetActive(false);
        promo.transform.SetParent(ui.Camera.transform, false);
        ui.CrossPromoWindow = Add<CrossPromoMachineLogic>(promo);
        ui.CrossPromoWindow.Sprite = Add<tk2dSprite>("Sprite", ui.CrossPromoWindow);
        ui.CrossPromoWindow.ClickableArea = Add<tk2dUIItem>("ClickableArea", ui.CrossPromoWindow);
        Instance<LevelUpV3Dialog>(ui.Camera);
        // A classic machine's touch-to-begin dialog: a tap confirms the transition.
        tk2dUIItem begin = Add<tk2dUIItem>("TransitionDialog", ui.Camera);
        begin.sendMessageTarget = ui.gameObject;
        begin.SendMessageOnClickMethodName = "UITransitionConfirm";
        ui.TransitionDialog = begin.gameObject;
        ui.TransitionDialog.SetActive(false);
        // The summary a classic machine's free spins end with: what they won.
        ui.FreeSpinSummaryDialog = Add<tk2dTextMesh>("FreeSpinSummaryDialog", ui.Camera).gameObject;
        ui.FreeSpinSummaryDialog.SetActive(false);
        // The win a classic machine shows over its board; each win shows a copy.
        ui.BoardWinDisplay = Add<tk2dTextMesh>("BoardWinDisplay", ui.Camera);
        ui.BoardWinDisplay.gameObject.SetActive(false);
        // The coins that burst over the screen as a challenge's credits are claimed.
        ui.CoinExplosion = Add<Transform>("CoinExplosion", ui.Camera).gameObject;
        ui.CoinExplosion.SetActive(false);
    }

    static void LobbyLoader()
    {
        LobbyLoaderLogic logic = Add<LobbyLoaderLogic>("LobbyLoader");
        logic.LoadCam = Add<Camera>("LoadCamera", logic);
        logic.ProgressBar = Bar(logic);
    }

    static void LobbyOrtho()
    {
        Camera camera = Add<Camera>("MainCamera");
        camera.tag = "MainCamera";
        Add<tk2dCamera>(camera.gameObject);
        LobbyOrthoLogic lobby = Add<LobbyOrthoLogic>("Lobby");
        lobby.ScrollLeftButton = Add<tk2dUIItem>("ScrollLeft", lobby);
        lobby.ScrollRightButton = Add<tk2dUIItem>("ScrollRight", lobby);
        lobby.ScrollArea = Add<tk2dUIScrollableArea>("ScrollArea", lobby);
        lobby.PageContainer = Add<Transform>("Pages", lobby.ScrollArea);
        // The cards scroll sideways, five columns in view.
        lobby.ScrollArea.contentContainer = lobby.PageContainer.gameObject;
        lobby.ScrollArea.scrollAxes = tk2dUIScrollableArea.Axes.XAxis;
        lobby.ScrollArea.VisibleAreaLength = 50f;
        lobby.LobbyTab_All = Add<tk2dUIItem>("AllTab", lobby);
        lobby.LobbyTab_Classic = Add<tk2dUIItem>("ClassicTab", lobby);
        lobby.LobbyTab_Video = Add<tk2dUIItem>("VideoTab", lobby);
        lobby.LobbyTab_Favorites = Add<tk2dUIItem>("FavoritesTab", lobby);
        lobby.LobbyPagePrefab = Resources.Load<LobbyPage>("LobbyPage");
        // The carousel of banners, one in view; its fields are set before it is enabled.
        GameObject banners = new GameObject("Carousel");
        banners.SetActive(false);
        banners.transform.SetParent(lobby.transform, false);
        lobby.Carousel = Add<LobbyCarousel>(banners);
        lobby.Carousel.ScrollArea = Add<tk2dUIScrollableArea>("ScrollArea", lobby.Carousel);
        lobby.Carousel.ScrollArea.contentContainer = Add<Transform>("Banners", lobby.Carousel.ScrollArea).gameObject;
        lobby.Carousel.ScrollArea.VisibleAreaLength = lobby.Carousel.Spacing;
        lobby.Carousel.ClickableArea = Add<tk2dUIItem>("ClickableArea", lobby.Carousel);
        banners.SetActive(true);
        lobby.CreditView = Instance<CreditView>(lobby);
        lobby.LevelView = Instance<LevelView>(lobby);
        lobby.DailyBonusButton = Add<tk2dUIItem>("DailyBonusButton", lobby);
        lobby.DailyBonusText = Add<tk2dTextMesh>("Text", lobby.DailyBonusButton);
        lobby.DailyBonusImage = Add<tk2dSprite>("Image", lobby.DailyBonusButton);
        lobby.DailyBonusEventDescription = Add<tk2dSprite>("EventDescription", lobby.DailyBonusButton);
        lobby.RateAppPostBonusUI = Add<tk2dUIItem>("RateAppPostBonus", lobby);
        lobby.RewardVideoPostBonusUI = Add<tk2dUIItem>("RewardVideoPostBonus", lobby);
        lobby.FlyupTextPrefab = Resources.Load<FlyupText>("FlyupText");
        RewardedVideoLobbyLogic video = Add<RewardedVideoLobbyLogic>("RewardedVideo", lobby);
        video.Button = Add<tk2dUIItem>("Button", video);
        video.CreditText = Add<tk2dTextMesh>("CreditText", video.Button);
        MailboxLobbyLogic mailbox = Add<MailboxLobbyLogic>("Mailbox", lobby);
        mailbox.InboxButton = Add<tk2dUIItem>("InboxButton", mailbox);
        mailbox.InboxBadge = Add<UIBadge>("Badge", mailbox.InboxButton);
        mailbox.InboxBadge.TextMesh = Add<tk2dTextMesh>("Count", mailbox.InboxBadge);
        lobby.ChallengeButton = Add<tk2dUIItem>("ChallengeButton", lobby);
        lobby.ChallengeCountdownText = Add<tk2dTextMesh>("ChallengeCountdown", lobby.ChallengeButton);
        LobbyMissionLogic missions = Add<LobbyMissionLogic>("Missions", lobby);
        missions.SecondaryResourceDisplay = Add<tk2dTextMesh>("Energy", missions);
        missions.MissionButton = Add<tk2dUIItem>("MissionButton", missions);
        lobby.VIPChatButton = Add<tk2dUIItem>("VIPChatButton", lobby);
        VIPLobbyLogic vip = Add<VIPLobbyLogic>(lobby.gameObject);
        vip.VIPLoungeButton = Add<tk2dUIItem>("VIPLoungeButton", lobby);
        vip.VIPCardView.VIPCardButton = Add<tk2dUIItem>("VIPCardButton", lobby);
        // The menu's two buttons (the small one beside the piggy bank's); the store's buy button, and
        // in its place while a special deal runs, the deal's buttons and timer.
        lobby.MenuButton = Add<tk2dUIItem>("MenuButton", lobby);
        lobby.MenuButtonSM = Add<tk2dUIItem>("MenuButtonSM", lobby);
        PurchaseUILogic store = Add<PurchaseUILogic>(lobby.gameObject);
        store.PurchaseButton = Add<tk2dUIItem>("PurchaseButton", lobby);
        store.PurchaseButtonWithDeal = Add<tk2dUIItem>("PurchaseButtonWithDeal", lobby);
        store.DealButton = Add<tk2dUIItem>("DealButton", lobby);
        store.DealTimer = Add<CountdownTimer>("Timer", store.DealButton);
        store.DealTimer.Text = Add<tk2dTextMesh>("Text", store.DealTimer);
        SaleLobbyLogic sale = Add<SaleLobbyLogic>("Sale", lobby);
        sale.SaleButton = Add<tk2dUIItem>("Button", sale);
        sale.SaleImage = Add<tk2dSprite>("Image", sale.SaleButton);
        sale.SaleTimer = Add<tk2dTextMesh>("Timer", sale.SaleButton);
        MarqueeLobbyLogic marquee = Add<MarqueeLobbyLogic>("Marquee", lobby);
        marquee.MarqueeButton = Add<tk2dUIItem>("Button", marquee);
        ScratcherLobbyLogic scratcher = Add<ScratcherLobbyLogic>("Scratcher", lobby);
        scratcher.ScratcherButton = Add<tk2dUIItem>("Button", scratcher);
        PiggyBankLobbyLogic piggy = Add<PiggyBankLobbyLogic>("PiggyBank", lobby);
        piggy.PiggyBankButton = Add<tk2dUIItem>("Button", piggy);
        piggy.PiggyIcon = Add<tk2dSprite>("Icon", piggy.PiggyBankButton);
        WeeklyLeadersLobbyLogic leaders = Add<WeeklyLeadersLobbyLogic>("WeeklyLeaders", lobby);
        leaders.WeeklyLeadersButton = Add<tk2dUIItem>("Button", leaders);
        leaders.WeeklyLeadersRank = Add<tk2dTextMesh>("Rank", leaders.WeeklyLeadersButton);
        leaders.WeeklyLeadersTimer = Add<CountdownTimer>("Timer", leaders.WeeklyLeadersButton);
        leaders.WeeklyLeadersTimer.Text = Add<tk2dTextMesh>("Text", leaders.WeeklyLeadersTimer);
    }

    static void Slot()
    {
        SlotLoader loader = Add<SlotLoader>("SlotLoader");
        loader.LoadCam = Add<Camera>("LoadCamera", loader);
        loader.Progress = Bar(loader);
    }

    /// <summary>
    /// A multi-machine screen: its loader, which builds the machines from their configs.
    /// </summary>
    static void MultiMachine()
    {
        MultiSlotLoader loader = Add<MultiSlotLoader>("MultiSlotLoader");
        loader.LoadingBar = Bar(loader);
    }

    /// <summary>
    /// A partner's web game: its loader, which shows the game in a web view under the machine UI
    /// it wakes once the page has loaded, in place of its loading screen.
    /// </summary>
    static void WebMachine()
    {
        HTML5SlotLoader loader = Add<HTML5SlotLoader>("HTML5SlotLoader");
        loader.LoadCam = Add<Camera>("LoadCamera", loader);
        loader.Progress = Bar(loader);
        loader.DestroyOnLoad.Add(loader.Progress.gameObject);
        loader.TopUI = Instance<HTML5SpecificUI>(loader).gameObject;
        loader.TopUI.SetActive(false);
    }

    /// <summary>
    /// A machine: its root with the config, the main view with a reel per strip, the animated
    /// transitions (a step each that a win's rollup or animation may stretch; a standard win then
    /// celebrates for five seconds), and where the machine has a free-spin config, its view, shown
    /// in place of the main one between the transitions into and out of free spins; the same for
    /// a bonus config (Bonus).
    /// </summary>
    static SimpleMachineRoot Machine(string name)
    {
        SimpleMachineRoot root = Add<SimpleMachineRoot>(name);
        root.PhysicalConfigAsset = Resources.Load<TextAsset>("Machines/" + name);
        Engine.SlotConfig main = new Engine.SlotConfig(root.PhysicalConfigAsset.bytes);
        // Where symbols level up, the reels show the bonus credit their level pays.
        root.MainMachineView = main.SymbolLevels != null ? View<HypeMachine>("Reels", root, root.PhysicalConfigAsset) : View("Reels", root, root.PhysicalConfigAsset);
        if (root.MainMachineView is HypeMachine hype)
        {
            hype.BonusMultiplierText = Add<tk2dTextMesh>("BonusCredit", hype);
        }
        if (TurboMachines.Contains(name))
        {
            root.BottomUIOverride = Resources.Load<MinimalBottomUI>("MachineUI/MinimalBottomUI");
        }
        root.PrefabReferences = Add<PrefabReferences>(root.gameObject);
        root.BigWinAnimation.Prefab = Resources.Load<GameObject>("BigWinCelebration");
        List<SimpleTransition> transitions = new List<SimpleTransition> { Transition("EnterStandardWin", root), Transition("EnterBigWin", root) };
        transitions[0].Steps.Add(new SimpleTransition.TransitionStep { DurationSeconds = 5f });
        if (main.MysterySymbolConfigs != null)
        {
            // The mystery symbols' reveal plays on a machine of one line.
            root.SingleLineConfigAsset = root.PhysicalConfigAsset;
        }
        if (main.LockedReelsConfigs != null)
        {
            // A locked-reels round's big total celebrates as the big win does.
            root.CustomWinAnimation = new SimpleMachineRoot.WinAnimation { Prefab = root.BigWinAnimation.Prefab, Duration = 3f };
            transitions.Add(Transition("EnterCustomWin", root));
        }
        // The free spins, and the other round of them that a choice may lead to, each entered by
        // its bet resource; the free spins' exit leaves any of them.
        List<SimpleTransition> enterFreeSpins = new List<SimpleTransition>();
        foreach (string suffix in new[] { "_FreeSpin", "_SuperSpin" })
        {
            TextAsset freeSpins = Resources.Load<TextAsset>("Machines/" + name + suffix);
            if (freeSpins == null)
            {
                continue;
            }
            string resource = new Engine.SlotConfig(freeSpins.bytes).BetResource;
            SimpleMachineView view = View(suffix.Substring(1) + "Reels", root, freeSpins);
            if (resource == "FreeSpin")
            {
                Meter(view);
            }
            root.SecondaryMachines.Add(new SimpleMachineRoot.SecondaryMachine { ConfigSuffix = suffix, ConfigAsset = freeSpins, View = view });
            enterFreeSpins.Add(Transition("Enter" + resource, root, view.gameObject, root.MainMachineView.gameObject));
        }
        if (enterFreeSpins.Count > 0)
        {
            transitions.AddRange(enterFreeSpins);
            SimpleTransition exit = Transition("ExitFreeSpin", root, root.MainMachineView.gameObject, root.SecondaryMachines[0].View.gameObject);
            root.SecondaryMachines.Skip(1).ToList().ForEach(m => Add<SetActiveOnEnableScript>("Hide", exit).Target = m.View.gameObject);
            transitions.Add(exit);
            transitions.Add(Transition("RetriggerFreeSpin", root));
        }
        TextAsset bonus = Resources.Load<TextAsset>("Machines/" + name + "_Bonus");
        if (bonus != null)
        {
            SimpleMachineFeature view = Bonus(root, bonus, transitions);
            if (view == null)
            {
                view = Bonus(Engine.MachineConfig.PeekType(new System.IO.MemoryStream(bonus.bytes)), root);
                // Saved hidden, it wakes when the bonus shows it.
                view.gameObject.SetActive(false);
            }
            // The bonus plays before any free spins that the same spin won.
            root.SecondaryMachines.Insert(0, new SimpleMachineRoot.SecondaryMachine { ConfigSuffix = "_Bonus", ConfigAsset = bonus, View = view });
            transitions.Add(Transition("EnterBonus", root, view.gameObject, root.MainMachineView.gameObject));
            transitions.Add(Transition("ExitBonus", root, root.MainMachineView.gameObject, view.gameObject));
            transitions.Add(Transition("ExitBonus_credit", root, root.MainMachineView.gameObject, view.gameObject));
            // A bonus may lead on to the free spins, which then take its place.
            enterFreeSpins.ForEach(t => Add<SetActiveOnEnableScript>("Hide", t).Target = view.gameObject);
            // A pick that continues leads on to the choice of free spins, which takes its place.
            TextAsset selectOne = Resources.Load<TextAsset>("Machines/" + name + "_SelectOne");
            if (selectOne != null && view is SimplePickRandom2Machine pick)
            {
                SimpleMachineFeature choice = Bonus(Engine.MachineConfig.PeekType(new MemoryStream(selectOne.bytes)), root);
                choice.gameObject.SetActive(false);
                root.SecondaryMachines.Insert(1, new SimpleMachineRoot.SecondaryMachine { ConfigSuffix = "_SelectOne", ConfigAsset = selectOne, View = choice });
                pick.NextMachineView = choice;
                pick.NextBonusResource = BonusConfig(selectOne).BetResource;
                pick.NextTransition = Transition("EnterSelectOne", root, choice.gameObject, view.gameObject);
                transitions.Add(pick.NextTransition);
                enterFreeSpins.ForEach(t => Add<SetActiveOnEnableScript>("Hide", t).Target = choice.gameObject);
            }
        }
        root.Transitions = transitions.ToArray();
        // The machine's scaling progressives, each on a meter of its own.
        if (main.ScalingProgressives.Count > 0)
        {
            MultiProgMeterUpdater meters = Add<MultiProgMeterUpdater>("Progressives", root);
            meters.MachineName = name;
            meters.ProgMeters.AddRange(main.ScalingProgressives.Select(p => new ProgMeterData { ID = p.Level, TextAsset = Add<tk2dTextMesh>("Progressive" + p.Level, meters) }));
        }
        return root;
    }

    /// <summary>
    /// The view of a machine's bonus round, by its config's type, shown in place of the reels
    /// between the transitions into and out of the bonus.
    /// </summary>
    static SimpleMachineFeature Bonus(string type, SimpleMachineRoot root)
    {
        switch (type)
        {
            case "PickRandom2":
                // Six items to tap; a tap reveals the prize as its multiple of the bet, the end, or
                // the way on to the next bonus.
                SimplePickRandom2Machine journey = Add<SimplePickRandom2Machine>("Picks", root);
                journey.PickableItems = Items<tk2dUIItem>(journey, 6, 3);
                journey.RevealItems = Array.ConvertAll(journey.PickableItems, i => new SimplePickRandom2Machine.RevealItem { Name = i.name, RevealObject = Resources.Load<GameObject>("Picks/Revealed") });
                journey.WinPrefab = Resources.Load<GameObject>("Picks/Prize");
                journey.LosePrefab = Resources.Load<GameObject>("Picks/End");
                journey.ContinuePrefab = Resources.Load<GameObject>("Picks/Continue");
                return journey;
            case "ConsumeOne":
                // A box for each round of free spins the machine has, labelled with the spins it
                // grants; the box chosen is marked.
                SimpleSelectOneView select = Add<SimpleSelectOneView>("Choices", root);
                List<Engine.SlotConfig> rounds = root.SecondaryMachines.Where(m => m.View is SimpleMachineView).Select(m => new Engine.SlotConfig(m.ConfigAsset.bytes)).ToList();
                select.PickableItems = rounds.Select((r, i) =>
                {
                    SelectOneItemObject box = Add<SelectOneItemObject>(r.BetResource, select);
                    box.transform.localPosition = new Vector3(i * 3f, 0f, 0f);
                    box.ResourceName = r.BetResource;
                    Add<tk2dTextMesh>("Label", box).text = r.SelectedResourceCount + " " + r.BetResource;
                    box.SelectedState = Add<tk2dTextMesh>("Chosen", box).gameObject;
                    box.SelectedState.GetComponent<tk2dTextMesh>().text = "Chosen";
                    box.SelectedState.SetActive(false);
                    return box;
                }).ToArray();
                return select;
            case "PickRandom":
                // Six items to tap; a tap reveals the prize as its multiple of the bet, or the end.
                SimplePickRandomMachine pick = Add<SimplePickRandomMachine>("Picks", root);
                pick.PickableItems = Items<tk2dUIItem>(pick, 6, 3);
                pick.RevealItems = Array.ConvertAll(pick.PickableItems, i => new SimplePickRandomMachine.RevealItem { Name = i.name, RevealObject = Resources.Load<GameObject>("Picks/Revealed") });
                pick.WinPrefab = Resources.Load<GameObject>("Picks/Prize");
                pick.LosePrefab = Resources.Load<GameObject>("Picks/End");
                return pick;
            case "PickMatchThreeBonus":
                // Nine tiles; a tap turns one over.
                SimpleMatchThreeMachine match = Add<SimpleMatchThreeMachine>("Tiles", root);
                match.PickableLocations = Array.ConvertAll(Items<Transform>(match, 9, 3), t => t.transform);
                match.PickableObject = Resources.Load<GameObject>("MatchThree/Tile");
                return match;
            case "PickIndependent":
                // Tokens to grab as they orbit; a grab shows what it won.
                SimpleCashGrabMachine grab = Add<SimpleCashGrabMachine>("Grab", root);
                grab.PickableItemParent = Add<Transform>("Cyclone", grab);
                grab.PickableItemPrefab = Resources.Load<tk2dUIItem>("CashGrab/Token");
                grab.WinPrefab = Resources.Load<GameObject>("CashGrab/Win");
                return grab;
            case "CollapsingReel":
                // A grid of gems over a box, the pay scale's meter below it.
                SimpleCollapsingMachine collapsing = Add<SimpleCollapsingMachine>("Cascade", root);
                collapsing.Grid = Add<CollapsingGridView>("Grid", collapsing);
                Add<BoxCollider2D>(collapsing.Grid.gameObject).size = new Vector2(10f, 10f);
                collapsing.Grid.Symbols = new List<string> { "Ruby", "Emerald", "Sapphire", "Topaz", "Amethyst" }.ConvertAll(n => new Collapsing.SymbolPair { Name = n, Prefab = Resources.Load<Collapsing.CollapsingSymbol>("Cascade/" + n) });
                collapsing.Grid.ScorePrefab = Resources.Load<GameObject>("Cascade/Score");
                collapsing.Grid.FlyToScalarObject = Resources.Load<GameObject>("Cascade/Light");
                collapsing.Grid.FlySeconds = 0.3f;
                PayPerSymbolView meter = collapsing.PayoutScalar = Add<PayPerSymbolView>("Multiplier", collapsing);
                meter.transform.localPosition = new Vector3(0f, -6f, 0f);
                meter.TextTarget = Add<tk2dTextMesh>("Text", meter);
                meter.BackingSprite = Add<tk2dSlicedSprite>("Bar", meter);
                meter.BackingSprite.dimensions = new Vector2(10f, 1f);
                meter.FillSprite = Add<tk2dSlicedSprite>("Fill", meter.BackingSprite);
                meter.GlowSprite = Add<tk2dSlicedSprite>("Glow", meter.BackingSprite);
                meter.ProgressBar = meter.BackingSprite.gameObject;
                return collapsing;
        }
        throw new ArgumentException("no view for a bonus of type " + type);
    }

    /// <summary>
    /// Items Item1..ItemN under the parent, in rows of a given width.
    /// </summary>
    static T[] Items<T>(Component parent, int count, int width) where T : Component
    {
        T[] items = new T[count];
        for (int i = 0; i < count; i++)
        {
            items[i] = Add<T>("Item" + (i + 1), parent);
            items[i].transform.localPosition = new Vector3(i % width * 2f, -(i / width) * 2f, 0f);
        }
        return items;
    }

    /// <summary>
    /// A bonus config, built by its type as the game builds it.
    /// </summary>
    static MachineConfig BonusConfig(TextAsset asset) => MachineConfig.CreateBonusConfigBasedOnType(MachineConfig.PeekType(new MemoryStream(asset.bytes)), new MemoryStream(asset.bytes));

    /// <summary>
    /// The view of a machine's bonus round, as its prefab holds it, by the kind of its config.
    /// </summary>
    static SimpleMachineFeature Bonus(SimpleMachineRoot root, TextAsset asset, List<SimpleTransition> transitions)
    {
        MachineConfig config = BonusConfig(asset);
        if (config is TalvirioWheel70Config wheels)
        {
            // The chained wheels, their slices evenly sized; a wheel that lands free spins hands
            // on to the free-spin view.
            TalvirioWheel70MachineView view = Hidden<TalvirioWheel70MachineView>(root);
            view.Wheels = wheels.Wheels.Select(w => Wheel(view.WheelContainer, w.Payouts.Count)).ToArray();
            view.RingView.Animations = new[] { "CreditsBase", "CreditsMultiplier", "Respin", "Bonus", "Jackpot" }
                .Select(t => new TalvirioWheel70RingAnimation { WinType = t, Angle = 30f, Duration = 1f }).ToArray();
            view.NextMachineView = root.SecondaryMachines[0].View;
            return view;
        }
        if (config is SimpleMemoryWheelConfig fish)
        {
            // A fish for each prize of the wheel, each in a container of its own.
            SimpleFishingMachine view = Hidden<SimpleFishingMachine>(root);
            view.FishObjects = fish.Payouts.Select(p => Resources.Load<GameObject>("SimpleFishObject")).ToArray();
            view.FishContainers = fish.Payouts.Select((p, i) => Add<Transform>("Fish" + i, view.Scene.transform)).ToArray();
            return view;
        }
        if (config is PrizeWalk59Config)
        {
            // The settings hold the board's prefabs, a token prefab of each kind.
            PrizeWalk59MachineView view = Hidden<PrizeWalk59MachineView>(root);
            PrizeWalk59Settings settings = view.Settings;
            settings.gameObject.SetActive(false);
            settings.SpinnerPrefab.SpinCurves = new[] { new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)) };
            settings.LifeTokenPrefab.ElementType = Engine.Machine.M59.PrizeWalk.PrizeWalk59ElementType.LifeToken;
            settings.EndTokenPrefab.ElementType = Engine.Machine.M59.PrizeWalk.PrizeWalk59ElementType.EndToken;
            settings.CreditTokenPrefab.ElementType = Engine.Machine.M59.PrizeWalk.PrizeWalk59ElementType.CreditToken;
            settings.UpgradeTokenPrefab.ElementType = Engine.Machine.M59.PrizeWalk.PrizeWalk59ElementType.UpgradeToken;
            settings.FireTokenPrefab.ElementType = Engine.Machine.M59.PrizeWalk.PrizeWalk59ElementType.FireToken;
            return view;
        }
        if (config is PreFSWheelConfig boxes)
        {
            // A box of the wheel for each of its results (its sprite and prize text, its select
            // marks), and the free spins it leads to, their config named as the wheel finds them.
            // The scene holds it active: it finds its boxes' sprites and texts as it starts.
            PreFSWheelMachine view = Instance<PreFSWheelMachine>(root);
            for (int i = 0; i < boxes.NumItems; i++)
            {
                tk2dSprite box = Add<tk2dSprite>("Box", view);
                Add<tk2dTextMesh>("Prize", box);
                view.SelectionBoxes.Add(box.gameObject);
                view.SelectionVFXSelect.Add(Add<Transform>("Select", box).gameObject);
                view.SelectionVFXSelected.Add(Add<Transform>("Selected", box).gameObject);
            }
            TextAsset spins = Resources.Load<TextAsset>("Machines/" + root.name + "_freespin_config");
            HypeMachine freeSpins = View<HypeMachine>("FreeSpinReels", root, spins);
            root.SecondaryMachines.Add(new SimpleMachineRoot.SecondaryMachine { ConfigSuffix = "_freespin_config", ConfigAsset = spins, View = freeSpins });
            // The wheel hides the machine UI; the way into free spins shows it again.
            transitions.Add(Transition("EnterFreeSpin", root, freeSpins.gameObject, view.gameObject));
            transitions.Last().Steps[0].Prefabs = new[] { Resources.Load<GameObject>("ShowMachineUIScript") };
            transitions.Add(Transition("ExitFreeSpin", root, root.MainMachineView.gameObject, freeSpins.gameObject));
            return view;
        }
        return null;
    }

    /// <summary>
    /// A wheel of the given slices that spins at least two turns in two seconds, steady through its
    /// first quarter (where the spin stretches to reach its slice), then slowing to a stop.
    /// </summary>
    static TalvirioWheel70WheelView Wheel(Transform container, int slices)
    {
        TalvirioWheel70WheelView wheel = Instance<TalvirioWheel70WheelView>(container);
        wheel.Slices = Enumerable.Range(0, slices).Select(i => Instance<TalvirioWheel70SliceView>(wheel)).ToList();
        wheel.Slices.ForEach(s => s.SizeInDegrees = 360f / slices);
        wheel.SpinAnimationCurve = new AnimationCurve(new Keyframe(0f, 0f, 2f, 2f), new Keyframe(0.25f, 0.5f, 2f, 2f), new Keyframe(1f, 1f, 0f, 0f));
        wheel.AdjustmentAnimationKeyIndex = 1;
        wheel.MinSpinDuration = 2f;
        wheel.MinSpinDistance = 720f;
        wheel.PointerRaiseCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        wheel.PointerDriveEndOffset = 5f;
        wheel.PointerDropSounds = new AudioClip[1];
        return wheel;
    }

    /// <summary>
    /// A classic machine: the game with its main slot screen, and where the machine has them its
    /// bonus screen and its free-spin slot. The bonus view is named after its bonus config's kind
    /// (e.g. DealNoDeal: DealNoDealBonusView), with a bag, reward text or item for each of the config's.
    /// The bonus screen comes first, so that it has started before the game hides it.
    /// </summary>
    static void Classic(string name)
    {
        GameObject root = new GameObject(name);
        TextAsset config = Resources.Load<TextAsset>("Machines/" + name + "_Bonus");
        BonusView bonus = config == null ? null : ClassicBonus(root, config);
        GameLogic game = Add<GameLogic>(root);
        game.Background = Add<BGManager>("Background", game);
        game.AudioReferences = Add<AudioClipReferences>(root);
        SlotMachineView slot = Add<SlotMachineView>("MainSlot", game);
        slot.ConfigAsset = Resources.Load<TextAsset>("Machines/" + name);
        game.MainSlot = slot;
        List<ScreenBehavior> screens = new List<ScreenBehavior> { slot };
        if (bonus != null)
        {
            bonus.GameLogic = game;
            game.Bonus = bonus;
            screens.Add(bonus);
        }
        TextAsset freeSpins = Resources.Load<TextAsset>("Machines/" + name + "_FreeSpin");
        if (freeSpins != null)
        {
            SlotMachineView free = Add<SlotMachineView>("FreeSpinSlot", game);
            free.ConfigAsset = freeSpins;
            game.FreeSpinSlot = free;
            screens.Add(free);
            if (new Engine.SlotConfig(slot.ConfigAsset.bytes).FreespinTransition == "SelectMultiplier")
            {
                Gates(game.Background);
            }
        }
        Engine.TradeConfig trade = new Engine.SlotConfig(slot.ConfigAsset.bytes).Trade;
        if (trade != null)
        {
            // The meter of the bonus fragments that the machine trades: a mark lit for each, and
            // its goal.
            MeterIMP meter = Add<MeterIMP>("FragmentMeter", game);
            meter.Goal = Sprite("Goal", meter, "meter_goal").gameObject;
            meter.meterObjects = Enumerable.Range(1, trade.Count).Select(i => Sprite("Mark" + i, meter, "meter_mark").gameObject).ToArray();
            Array.ForEach(meter.meterObjects, m => m.SetActive(false));
            game.ProgressMeter = meter;
        }
        game.Screens = screens.ToArray();
    }

    /// <summary>
    /// A classic machine's bonus view, as its prefab holds it, wired to its config.
    /// </summary>
    static BonusView ClassicBonus(GameObject root, TextAsset config)
    {
        string type = MachineConfig.PeekType(new MemoryStream(config.bytes));
        MachineConfig bonusConfig = MachineConfig.CreateBonusConfigBasedOnType(type, new MemoryStream(config.bytes));
        GameObject prefab = Resources.Load<GameObject>(type + "BonusView");
        BonusView bonus = Object.Instantiate(prefab, root.transform).GetComponent<BonusView>();
        bonus.name = prefab.name;
        bonus.ConfigAsset = config;
        if (bonus is MoneyBagsBonusView bags)
        {
            foreach (double value in ((MoneyBagsConfig)bonusConfig).BagValues)
            {
                tk2dSprite bag = Add<tk2dSprite>("Bag", bags);
                Add<tk2dTextMesh>("Value", bag);
                bags.BagsOrdered.Add(bag);
                bags.GlowsOrdered.Add(Add<tk2dSprite>("Glow", bag));
            }
        }
        if (bonus is HiLoBonusView hiLo)
        {
            hiLo.RewardTexts = ((HiLoConfig)bonusConfig).StepMultipliers.Select((m, i) => Add<tk2dTextMesh>("Reward" + i, hiLo)).ToList();
        }
        if (bonus is PachinkoBonusView pachinko)
        {
            Board(pachinko, ((PachinkoConfig)bonusConfig).Buckets.Count);
        }
        if (bonus is PickRandomBonusView picks)
        {
            // An item to pick for each of the config's, or a tile for each of the board's.
            int items = bonusConfig is FindPairConfig pairs ? 2 * pairs.Prizes.Count + pairs.EndTiles : ((PickRandomConfig)bonusConfig).NumItems;
            picks.Items = Items<tk2dUIItem>(picks, items, 3).ToList();
            picks.Items.ForEach(item => Add<tk2dTextMesh>("Value", item));
        }
        return bonus;
    }

    /// <summary>
    /// The way into free spins that picks their multiplier: three gates over the background, one
    /// to tap, which then shows the multiplier picked.
    /// </summary>
    static void Gates(BGManager background)
    {
        TempleGatesFreespinTransition gates = Add<TempleGatesFreespinTransition>("FreeSpinTransition", background);
        gates.OptionButtons = Items<tk2dUIItem>(gates, 3, 3);
        foreach (tk2dUIItem gate in gates.OptionButtons)
        {
            gate.name = "Gate" + gate.name.Substring("Item".Length);
            Add<tk2dSprite>(gate.gameObject);
            Add<tk2dTextMesh>("Value", gate);
        }
        background.FreeSpinTransition = gates.gameObject;
        gates.gameObject.SetActive(false);
    }

    /// <summary>
    /// The pachinko board: the drop point sweeping its top, staggered rows of pegs, the side walls
    /// (a ball's width from the outer pegs), and at its foot a bucket for each prize.
    /// </summary>
    static void Board(PachinkoBonusView board, int buckets)
    {
        MovingObject sweep = Add<MovingObject>(board.DropPoint.gameObject);
        sweep.transform.localPosition = new Vector3(0f, 4f, 0f);
        sweep.Moving = true;
        sweep.LeftBorder = -2.5f;
        sweep.RightBorder = 2.5f;
        sweep.Speed = 1.7f;
        for (int row = 0; row < 6; row++)
        {
            for (float x = row % 2 * 0.5f - 2.5f; x <= 2.5f; x++)
            {
                CircleCollider2D peg = Add<CircleCollider2D>("Peg", board);
                peg.radius = 0.15f;
                peg.transform.localPosition = new Vector3(x, 3 - row, 0f);
                Add<PachinkoPeg>(peg.gameObject);
            }
        }
        foreach (int side in new[] { -1, 1 })
        {
            BoxCollider2D wall = Add<BoxCollider2D>("Wall", board);
            wall.size = new Vector2(0.5f, 12f);
            wall.transform.localPosition = new Vector3(side * 3.5f, 0f, 0f);
        }
        for (int i = 0; i < buckets; i++)
        {
            BoxCollider2D bucket = Add<BoxCollider2D>("Bucket", board);
            bucket.isTrigger = true;
            bucket.size = new Vector2(6.5f / buckets, 0.5f);
            bucket.transform.localPosition = new Vector3((i + 0.5f) * 6.5f / buckets - 3.25f, -3.5f, 0f);
            Add<PachinkoBucketArea>(bucket.gameObject).Index = i;
        }
    }

    /// <summary>
    /// A transition of one step; as it plays it shows one object and hides another.
    /// </summary>
    static SimpleTransition Transition(string name, Component parent, GameObject show = null, GameObject hide = null)
    {
        SimpleTransition transition = Add<SimpleTransition>(name, parent);
        transition.Steps.Add(new SimpleTransition.TransitionStep { Swappable = true, DurationSeconds = 1f });
        if (show != null)
        {
            SetActiveOnEnableScript shown = Add<SetActiveOnEnableScript>("Show", transition);
            shown.Target = show;
            shown.IsActive = true;
            Add<SetActiveOnEnableScript>("Hide", transition).Target = hide;
        }
        return transition;
    }

    static SimpleMachineView View(string name, Component parent, TextAsset config) => View<SimpleMachineView>(name, parent, config);

    static T View<T>(string name, Component parent, TextAsset config) where T : SimpleMachineView
    {
        T view = Add<T>(name, parent);
        // The reels dip a fifth of a symbol as they stop, and settle.
        view.ReelStopCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.1f, -0.2f), new Keyframe(0.25f, 0f));
        SimpleSymbol symbol = Resources.Load<SimpleSymbol>("SimpleSymbol");
        Engine.SlotConfig slot = new Engine.SlotConfig(config.bytes);
        int reels = slot.ReelCount;
        if (slot.StickyPattern == "Wilds")
        {
            Add<StickyWildsFeatureView>(view.gameObject).StickyWildSymbol = Resources.Load<GameObject>("StickyWilds/Wild");
        }
        if (slot.WildMultipliers != null)
        {
            RandomWildSymbolMultiplierFeatureView multipliers = Add<RandomWildSymbolMultiplierFeatureView>(view.gameObject);
            multipliers.AttachedMachine = view;
            multipliers.MultiplierWildSymbols = slot.WildMultipliers.ConvertAll(m => new MultiplierWildSymbol { MultiplierType = (int)m.Multiplier, SymbolPrefab = Resources.Load<GameObject>("WildMultipliers/x" + m.Multiplier) });
        }
        if (slot.LockedReelsConfigs != null)
        {
            // The trigger's effect shows the round's multiplier.
            LockedReelsFeatureView locked = Add<LockedReelsFeatureView>(view.gameObject);
            locked.VFXOnTrigger = Resources.Load<GameObject>("LockedReels/Trigger");
            locked.VFXOnWin = Resources.Load<GameObject>("LockedReels/Win");
            locked.VFXOnComplete = Resources.Load<GameObject>("LockedReels/Complete");
            locked.DelayBeforeFirstRespin = 1f;
        }
        if (slot.Mechanics.Exists(m => m.Type == "WildBurst"))
        {
            // The burst plays at each seed before its wilds show.
            SimpleTransition burst = Transition("Burst", view);
            burst.gameObject.SetActive(false);
            Add<WildBurstFeatureView>(view.gameObject).BurstTransition = burst;
        }
        if (slot.Mechanics.Exists(m => m.Type == "MegaSymbol"))
        {
            Add<MegaSymbolFeatureView>(view.gameObject);
        }
        if (slot.Trail != null)
        {
            Trail(view, slot);
        }
        if (slot.ExpandingWilds)
        {
            Add<ExpandingWildFeatureView>(view.gameObject).ExpandedWildPrefab = Resources.Load<GameObject>("ExpandingWilds/Wild");
        }
        if (slot.MultiScatterJackpots.Count > 0)
        {
            Jackpots(view, slot.MultiScatterJackpots[0].Jackpots.Count);
        }
        for (int i = 0; i < reels; i++)
        {
            SimpleReelView reel = Add<SimpleReelView>("Reel" + (i + 1), view);
            reel.transform.localPosition = new Vector3(i * 2f, 0f, 0f);
            reel.Box = Add<BoxCollider>(reel.gameObject);
            reel.Box.size = new Vector3(2f, 6f, 1f);
            reel.SymbolHolder = Add<Transform>("Symbols", reel);
            reel.SymbolViewPrefab = symbol;
            view.Reels.Add(reel);
        }
        if (slot.MachineProgressionConfigs != null)
        {
            Progression(view);
        }
        if (slot.RacingConfigs != null)
        {
            Race(view);
        }
        if (slot.LockPath != null)
        {
            // The cat board's counters (spins, cats locked) and a box for each step of its path.
            TalvirioCatFreespinHandler cats = Add<TalvirioCatFreespinHandler>(view.gameObject);
            cats.AttachedMachine = view;
            cats.FirstRespinNum = Add<tk2dTextMesh>("Spins", view);
            cats.SecondRespinNum = Add<tk2dTextMesh>("SpinsWon", view);
            cats.LockedReelsNum = Add<tk2dTextMesh>("CatsLocked", view);
            cats.Boxes = Enumerable.Range(0, slot.LockPath.Reels.Count + 1).Select(i => Sprite("Box", view.transform, "cat_box").gameObject).ToList();
        }
        return view;
    }

    /// <summary>
    /// The trail under the reels: a lamp a step, lit as its symbols land. On the base reels the
    /// steps taken spin again; in the free spins the lamps only light.
    /// </summary>
    static void Trail(SimpleMachineView view, Engine.SlotConfig slot)
    {
        TrailProgression trail = slot.MachineCategory == MachineConfig.MACHINE_TYPE_FREE_SPIN ? Add<FreeSpinTrailProgression>(view.gameObject) : Add<TrailProgression>(view.gameObject);
        trail.AttachedMachine = view;
        Transform lamps = Add<Transform>("Trail", view);
        lamps.localPosition = new Vector3(0f, -4f, 0f);
        for (int i = 0; i < slot.Trail.NumItems; i++)
        {
            tk2dTextMesh lamp = Add<tk2dTextMesh>("Step" + (i + 1), lamps);
            lamp.text = "Lit";
            lamp.gameObject.SetActive(false);
            trail.TrailItems.Add(new TrailEffect { Effects = new List<GameObject> { lamp.gameObject } });
        }
        trail.Tint = Resources.Load<GameObject>("Trail/Tint");
        trail.TimeBetweenAnimation = 0.5f;
        trail.TimeForTint = 0.1f;
        trail.TimeAfterTint = 0.1f;
        trail.TimeBeforeNextAutoSpin = 1f;
    }

    /// <summary>
    /// The meter over a free-spin view: the spin being played ("Spin") of the spins won ("Of").
    /// </summary>
    static void Meter(SimpleMachineView view)
    {
        FreespinMeter meter = Add<FreespinMeter>("FreespinMeter", view);
        meter.AttachedMachine = view;
        meter.TextMeshes = new List<MachineFreespinText> { new MachineFreespinText { textMesh = Add<tk2dTextMesh>("Spin", meter) },
            new MachineFreespinText { textMesh = Add<tk2dTextMesh>("Of", meter), isTotal = true } };
    }

    /// <summary>
    /// The jackpots that scatters landed anywhere pay: a module a jackpot, its count and reward,
    /// over the reels, and the win graphic and glow that mark the one won.
    /// </summary>
    static void Jackpots(SimpleMachineView view, int count)
    {
        MultiScatterJackpotFeatureView jackpots = Add<MultiScatterJackpotFeatureView>(view.gameObject);
        Transform panel = Add<Transform>("Jackpots", view);
        panel.localPosition = new Vector3(0f, 4f, 0f);
        for (int i = 0; i < count; i++)
        {
            MultiScatterJackpotModule module = Add<MultiScatterJackpotModule>("Jackpot" + (i + 1), panel);
            module.transform.localPosition = new Vector3(0f, i, 0f);
            module.CountText = Add<tk2dTextMesh>("Count", module);
            module.RewardText = Add<tk2dTextMesh>("Reward", module);
            jackpots.JackpotModules.Add(module);
        }
        jackpots.WinGraphic = Add<tk2dTextMesh>("JackpotWin", panel).gameObject;
        jackpots.WinGraphic.GetComponent<tk2dTextMesh>().text = "Jackpot";
        jackpots.JackpotModuleGlowVFX = Add<Transform>("Glow", panel).gameObject;
    }

    /// <summary>
    /// The progression track above the reels: the avatar walks from the start to the end, passing
    /// the trophies (copies of the trophy); a landed symbol's effect flies to it; the notices of a
    /// trophy collected and of the goal.
    /// </summary>
    static void Progression(SimpleMachineView view)
    {
        MachineProgressionFeatureView track = Add<MachineProgressionFeatureView>(view.gameObject);
        track.FeatureView = Add<Transform>("Progression", view).gameObject;
        track.FeatureView.transform.localPosition = new Vector3(0f, 5f, 0f);
        track.Background = Sprite("Track", track.FeatureView.transform, "progression_track").gameObject;
        track.StartTransform = Add<Transform>("Start", track.FeatureView.transform);
        track.EndTransform = Add<Transform>("End", track.FeatureView.transform);
        track.EndTransform.localPosition = new Vector3(10f, 0f, 0f);
        track.AvatarPrefab = Sprite("Avatar", track.FeatureView.transform, "progression_avatar").gameObject;
        track.GoalPrefab = Sprite("Goal", track.EndTransform, "progression_goal").gameObject;
        track.TrophyPrefab = Sprite("Trophy", track.FeatureView.transform, "progression_trophy").gameObject;
        track.SymbolLandVFX = Sprite("SymbolLanded", track.FeatureView.transform, "progression_symbol").gameObject;
        track.TrophyCollectedToaster = Add<Transform>("TrophyCollected", track.FeatureView.transform).gameObject;
        track.TrophyRewardText = Add<tk2dTextMesh>("Reward", track.TrophyCollectedToaster.transform);
        track.GoalCompleteToaster = Add<Transform>("GoalComplete", track.FeatureView.transform).gameObject;
        track.GoalRewardText = Add<tk2dTextMesh>("Reward", track.GoalCompleteToaster.transform);
    }

    /// <summary>
    /// The race beside the reels: the place of the player's contender and its mark at the goal,
    /// and the dialog of its finish with the button that collects the prize.
    /// </summary>
    static void Race(SimpleMachineView view)
    {
        RacingFeatureView race = Add<RacingFeatureView>(view.gameObject);
        race.PlacementText = Add<tk2dTextMesh>("RacePlace", view);
        race.GoalMarker = Sprite("RaceGoal", view.transform, "race_goal").gameObject;
        race.GoalMarker.SetActive(false);
        RacingFeatureDialogView finish = Add<RacingFeatureDialogView>(view.gameObject);
        finish.EndGoalReachedDialog = Add<Transform>("RaceFinished", view).gameObject;
        finish.PlacementText = Add<tk2dTextMesh>("Place", finish.EndGoalReachedDialog.transform);
        finish.CollectButton = Add<tk2dUIItem>("CollectButton", finish.EndGoalReachedDialog.transform);
        finish.EndGoalReachedDialog.SetActive(false);
    }

    /// <summary>
    /// A sprite of the scene under parent, showing the named sprite (a blank placeholder).
    /// </summary>
    static tk2dSprite Sprite(string name, Component parent, string sprite)
    {
        tk2dSprite added = Add<tk2dSprite>(name, parent);
        added.SetSprite(sprite);
        return added;
    }

    static LoadingBar Bar(Component parent)
    {
        LoadingBar bar = Add<LoadingBar>("ProgressBar", parent);
        bar.HighlightSprite = Add<tk2dSlicedSprite>("Highlight", bar);
        bar.ProgressText = Add<tk2dTextMesh>("Text", bar);
        return bar;
    }

    /// <summary>
    /// A new object of the scene, at its root or under parent, carrying a T.
    /// </summary>
    static T Add<T>(string name, Component parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, false);
        }
        return Add<T>(go);
    }

    /// <summary>
    /// The T of the object, added where it has none, its serialized fields as a scene file loads
    /// them.
    /// </summary>
    static T Add<T>(GameObject go) where T : Component
    {
        T component = go.GetComponent<T>() ?? go.AddComponent<T>();
        Load(component, 0);
        return component;
    }

    /// <summary>
    /// Unity's part in loading a script's fields: every serialized field of the game's own types
    /// holds a value (an empty array, list or string, a new serializable object); references to
    /// objects are what the scene wires.
    /// </summary>
    static void Load(object target, int depth)
    {
        for (Type t = target.GetType(); t.Assembly == typeof(UILogic).Assembly; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type type = f.FieldType;
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(target) != null)
                {
                    continue;
                }
                object value = type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0)
                    : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(type)
                    : type.IsClass && !type.IsAbstract && !type.IsGenericType && type.Assembly != typeof(object).Assembly && type.IsDefined(typeof(SerializableAttribute), false)
                        && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null && depth < 7 ? Activator.CreateInstance(type)
                    : null;
                if (value != null)
                {
                    Load(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }
    }

    /// <summary>
    /// An instance of the prefab named like T under parent, kept inactive as the scene saves a
    /// secondary machine's view (its transition shows it).
    /// </summary>
    static T Hidden<T>(Component parent) where T : Component
    {
        Resources.Load<T>(typeof(T).Name).gameObject.SetActive(false);
        return Instance<T>(parent);
    }

    /// <summary>
    /// An instance of the prefab named like T, placed under parent.
    /// </summary>
    static T Instance<T>(Component parent) where T : Component
    {
        T instance = Object.Instantiate(Resources.Load<T>(typeof(T).Name), parent.transform);
        instance.name = typeof(T).Name;
        return instance;
    }
}
