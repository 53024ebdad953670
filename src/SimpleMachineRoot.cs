/*
 * Runs one slot machine scene. Start parses the primary and secondary configs and applies bet,
 * experiment and mission overrides. It then builds SlotLogic and initializes each view against the
 * engine machine at the same list index, and InitUI hooks the spin and bet events. A spin flows
 * from UISpin_Down, HoldSpin or an idle-triggered autospin coroutine into OnSpin, which calls
 * Logic.Spin, stores LastSpinResult, hands it to the current view's DoSpin and waits for that
 * view's OnIdle to chain further spins. Music sources, crossfade flags and idle timers are shared
 * by several coroutines, and aspect-ratio lerps place the reels around tournament widgets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Engine;
using UnityEngine.Audio;
using Holoville.HOTween;

#pragma warning disable 60005

/// <summary>
/// Wires together the view and the engine, as well as does some juice
/// stuff that no one will notice.
/// </summary>
public class SimpleMachineRoot : MonoBehaviour
{
    /// <summary>
    /// Pairs a feature view with its config asset. Start rebuilds SecondaryMachines from only the
    /// entries whose config parsed, and SlotLogic is built from that same list. Entry i here and
    /// Logic.SecondaryMachines[i] are therefore expected to describe the same machine. ConfigSuffix
    /// only appears in the error messages Start logs when one side is missing.
    /// </summary>
    [Serializable]
    public class SecondaryMachine
    {
        public string ConfigSuffix;
        public SimpleMachineFeature View;
        public TextAsset ConfigAsset;
        /// <summary>
        /// Not serialized; Start fills it from ConfigAsset, and an entry left without a config (no
        /// asset, or a type the factory does not know) is dropped from SecondaryMachines.
        /// </summary>
        public MachineConfig Config { get; set; }
        public List<GenericFeatureSetupScript> MachineFeatures;
    }

    public delegate void OnSpinSubscription(Spin spinResult);
    /// <summary>
    /// Invoked in OnSpin right after Logic.Spin decides the result and before the view starts
    /// animating, so subscribers see the outcome ahead of the player; a null delegate is skipped.
    /// </summary>
    public OnSpinSubscription OnSpinObserver;

    /// <summary>
    /// When SingleLineConfigAsset is assigned it wins and PhysicalConfigAsset is not read;
    /// otherwise the physical asset's bytes are parsed as a plain SlotConfig.
    /// </summary>
    public TextAsset PhysicalConfigAsset,
        SingleLineConfigAsset;

    public BaseMachineSpecificUI UIPrefab;
    public BaseBottomUI BottomUIOverride;
    public string BottomUIText;

    public GameObject InfoAndPaylinesPrefab;
    public AudioClipReferences AudioReferences;
    public PrefabReferences PrefabReferences;

    public SimpleMachineView MainMachineView;
    public float AdditionalWinPauseTime;
    public List<SecondaryMachine> SecondaryMachines;
    public SimpleTransition[] Transitions;
    public WinAnimation BigWinAnimation;
    public WinAnimation MegaWinAnimation;
    public WinAnimation UltraWinAnimation;
    public WinAnimation BonusWinAnimation;
    public WinAnimation MiniJackpotWinAnimation;
    public WinAnimation MajorJackpotWinAnimation;
    public WinAnimation GrandJackpotWinAnimation;
    public WinAnimation ScalingProgAnimation;
    public WinAnimation CustomWinAnimation;

    public SimpleSound Sound { get; protected set; }

    /// <summary>
    /// When non-empty and the machine is not in free spins, OnSpin shows this button state with the
    /// remaining free spin count, but only when the previous spin's machine was the free-spin type.
    /// </summary>
    public string ButtonStateOverride { get; set; }
    public Color? AnticipationColorOverride { get; set; }

    private bool FadeMusicOnIdle = true;

    public AudioSource AudioSource;
    public AudioClip IntroStinger;
    public AudioMixerGroup IntroStingerMixerGroup;

    public SlotLogic Logic { get; set; }
    public UILogic UI { get; protected set; }
    protected User User { get; set; }
    /// <summary>
    /// Null until the first spin that reaches Logic.Spin. The LastMachine helpers treat null as not
    /// animating and not blocking. SetLastMachine and the free-spin branch of OnSpin dereference it
    /// directly, so they rely on a spin having already happened.
    /// </summary>
    public FeatureActionResult LastSpinResult { get; protected set; }

    public List<GameObject> ObjectsToScale;
    /// <summary>
    /// Starts true, so the first AdjustUIForChallenges(false) moves the view down 1.5 units and a
    /// first call with true moves nothing; the flag records which offset is currently applied.
    /// </summary>
    private bool m_isAdjustedForChallenges = true;

    public bool DisableDefaultAnticipationSound;

    /// <summary>
    /// Collects callbacks registered through SubscribeToInit before Start finishes; Start invokes
    /// them once and then clears the event.
    /// </summary>
    private event Action InitCallback;
    /// <summary>
    /// Set after ApplyUISpecificScales applies its offsets. Positions are added with +=, so without
    /// this guard a second call from AdjustUIForTournaments or AdjustUIForChallenges would shift
    /// the view again.
    /// </summary>
    private bool UIScaled;

    /// <summary>
    /// Endpoints for the 4:3 and 16:9 layouts; the layout methods interpolate between each pair by
    /// the screen's aspect ratio.
    /// </summary>
    public ScaleOptions Scales;

    public AudioMixer MachineAudioMixer;
    /// <summary>
    /// Counts spins that got past every early return in OnSpin; while it is zero, OnSpin starts the
    /// post-first-spin music and the idle-fade coroutine.
    /// </summary>
    public int SpinCount;
    /// <summary>
    /// Used twice in FadeMusicIfIdle: as the idle time before fading starts and as the length of
    /// the fade itself, both in seconds.
    /// </summary>
    private const float IDLE_MUSIC_FADE_TIME = 6f;
    private const float MUSIC_FADE_TIME = 4f;
    public tk2dCamera PerspectiveCamera;
    /// <summary>
    /// Multiplied by one minus the interpolated scale to push the perspective camera along Z; a
    /// delta of 8 with a scale of 0.9375 moves it by 0.5.
    /// </summary>
    public float CameraPositionDelta;
    private AudioSource MainMusic;
    private AudioSource PostSpinMusic;

    /// <summary>
    /// SpinDown and LastSpinClick implement hold-to-autospin: UISpin_Down sets both, UISpin_Up
    /// clears SpinDown, and HeldSpinTimeElapsed compares them one second later.
    /// </summary>
    private bool SpinDown { get; set; }
    /// <summary>
    /// One-based position in the player's available bet list, used to pick a numbered bet sound; it
    /// stays 0 until InitBetSoundIndexBasedOnUserBetAmount finds the current bet.
    /// </summary>
    private int BetSoundIndex { get; set; }
    public bool AutoSpinning { get; protected set; }
    private bool ForceAutoSpinning { get; set; }
    private float LastSpinClick { get; set; }
    public string MachineName { get; private set; }
    private AudioSource CurrentMusic { get; set; }
    private AudioSource NextMusic { get; set; }
    /// <summary>
    /// True while DoCrossfade runs. CrossfadeTo ignores new requests meanwhile, and
    /// StopCurrentMusic clears the flag, which ends a running fade at its next frame.
    /// </summary>
    private bool IsCrossfading { get; set; }
    private SimpleMachineFeature CurrentFeatureView { get; set; }
    private string RecentBetButtonPressed { get; set; }
    /// <summary>
    /// Seconds counted by FadeMusicIfIdle toward the idle fade; ResetIdleElapsedTime and
    /// StartFadeInCurrentMusic set it back to zero to postpone fading.
    /// </summary>
    private float IdleElapsedTime { get; set; }
    /// <summary>
    /// True only for spins started by holding the spin button; OnSpin then does not try to skip the
    /// previous spin's animation.
    /// </summary>
    private bool UserTriggeredAutoSpin { get; set; }
    /// <summary>
    /// Must stay true for FadeMusicIfIdle's fade loop to keep lowering volume; ResetMusicIdle
    /// clears it, which ends that fade with volume put back to 1.
    /// </summary>
    public bool EnableMusicFade { get; set; }
    /// <summary>
    /// Created fresh in each Start and reset by ReturningToPrimary.
    /// </summary>
    public CrossFeatureStateContainer CFStateContainer { get; set; }
    /// <summary>
    /// Set near the end of Start, after InitUI but before the bonus event UI and the PostRootInit
    /// calls, so init callbacks run before the views' PostRootInit.
    /// </summary>
    private bool Initialized { get; set; }

    /// <summary>
    /// Serialized prefab and duration pair for one win tier.
    /// </summary>
    [Serializable]
    public class WinAnimation
    {
        public GameObject Prefab;
        public float Duration;
    }

    protected YoloTournamentWindow tournamentWindow { get; set; }

    /// <summary>
    /// Set in SetupProgressiveJackpots; while true, FixedUpdate refreshes the progressive display
    /// every physics step.
    /// </summary>
    public bool IsProgressive { get; private set; }

    /// <summary>
    /// Each value comes as a 4:3 and 16:9 pair, split by whether a tournament or cross-promo widget
    /// is shown, and the layout code lerps between the pair by aspect ratio. Reel offsets are added
    /// only when UseReelOffsets is set. Values with a Y suffix apply to the Y axis, while X and Z
    /// share the value without the suffix.
    /// </summary>
    [Serializable]
    public class ScaleOptions
    {
        public float FourByThreeNoTournaments = 1.0f;
        public float FourByThreeNoTournamentsY = 1.0f;
        public float FourByThreeTournaments = 0.8f;    
        public float FourByThreeTournamentsY = 0.8f;  
        public float SixteenByNineNoTournaments = 1.0f;
        public float SixteenByNineNoTournamentsY = 1.0f;
        public float SixteenByNineTournaments = 0.8f;
        public float SixteenByNineTournamentsY = 0.8f;
        public float FourByThreeXOffsetTournaments = 0.8f;
        public float FourByThreeYOffsetTournaments = 0.8f;
        public float FourByThreeXOffsetNoTournaments = 0.0f;
        public float FourByThreeYOffsetNoTournaments = -4.8f;
        public float SixteenByNineXOffsetTournaments = 0.8f;
        public float SixteenByNineYOffsetTournaments = 0.8f;
        public float SixteenByNineXOffsetNoTournaments = 0.0f;
        public float SixteenByNineYOffsetNoTournaments = -4.8f;

        public bool UseReelOffsets;

        public float ReelFourByThreeXOffsetTournaments;
        public float ReelFourByThreeYOffsetTournaments;

        public float ReelFourByThreeXOffsetNoTournaments;
        public float ReelFourByThreeYOffsetNoTournaments;

        public float ReelSixteenByNineXOffsetTournaments;
        public float ReelSixteenByNineYOffsetTournaments;

        public float ReelSixteenByNineXOffsetNoTournaments;
        public float ReelSixteenByNineYOffsetNoTournaments;
    }

    /// <summary>
    /// Hides every transition before any Start runs; Start repeats this for ones active in the
    /// hierarchy, and a transition is shown later only through an explicit SetActive call.
    /// </summary>
    private void Awake()
    {
        if (Transitions != null)
        {
            //set all transitions inactive
            foreach(var item in Transitions)
            {
                item.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Order matters throughout: the UILogic is fetched first, configs are fully overridden before
    /// SlotLogic is built, the views need Logic before InitUI, and Initialized is set only after
    /// the UI is live. With no UILogic in the scene Start returns at once, leaving Logic, Sound and
    /// the views unset and Initialized false.
    /// </summary>
    public virtual void Start()
    {
        if (MachineAudioMixer != null)
        {
            SlotsAudioManager.Instance.SetOverrideMixer(MachineAudioMixer);
        }

        // Two analytics calls mark the start; a matching completion event is sent after InitUI.
        StatsManager.Instance.QuickEvent("Machine_Started");
        AppboyManager.Instance.LogCustomEvent("Machine_Started");

        UI = FindObjectOfType<UILogic>(); // Get early so it can start the coroutines early.
        if (UI == null)
        {
            return;
        }
        MissionUtil.ResetCurrentEnergyCost();

        CFStateContainer = new CrossFeatureStateContainer();
        // MachineName comes from the load target and keys session resources and progressives; the
        // bet override lookup below uses the parsed config's Name instead.
        MachineName = Util.LevelLoadTarget.MachineName;
        // Inside the machine the progressives scale with the player's bet, not the lobby's.
        StatsManager.Instance.GameLocation = MachineName;
        User = UserManager.Instance.User;

        // Without AudioReferences the sound set is looked up by machine name; with them, by the
        // references' lookup map.
        if (AudioReferences == null)
        {
            Sound = new SimpleSound(MachineName);
        }
        else
        {
            Sound = new SimpleSound(AudioReferences.ToLookupMap());
        }

        // Deactivate all animated transitions. There is a function to SetActive() manually.
        foreach (SimpleTransition t in this.Transitions)
        {
            if (t.gameObject.activeInHierarchy) t.gameObject.SetActive(false);
        }

        // Load the configuration for the machine.
        TextAsset physicalConfigAsset = PhysicalConfigAsset;
        TextAsset singleLineConfigAsset = SingleLineConfigAsset;
        SlotConfig mainConfig;
        // Multi-scatter configs need AllowDuplicateResultsForLosses, which is set right after
        // parsing and before any bet override.
        if (singleLineConfigAsset != null)
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(singleLineConfigAsset.bytes))
            {
                mainConfig = new SingleLineSlotConfig(stream);

                // Multi-scatters are handled in a unique way, since high and low payouts are 
                // possible with a single scatter result.
                ((SingleLineSlotConfig)mainConfig).AllowDuplicateResultsForLosses = true;
            }
        }
        else
        {
            using (System.IO.Stream stream = new System.IO.MemoryStream(physicalConfigAsset.bytes))
            {
                mainConfig = new SlotConfig(stream);
            }
        }
        // Allow configs to override bets by using SlotConfig.OverrideBets(betsInOrder)
        if(ConfigManager.Instance.MachineBets != null)
        {
            // Picks the first MachineBet whose Names list contains this config's name. If there is
            // none, or its Bets are null, the entry named Default is used, so a config absent from
            // every list gets the Default bets.
            Engine.Config.MachineBet machineBets = ConfigManager.Instance.MachineBets.FirstOrDefault(m => m.Names.Contains(mainConfig.Name));

            if (machineBets == null || machineBets.Bets == null)
            {
                machineBets = ConfigManager.Instance.MachineBets.FirstOrDefault(m => m.Names.Contains("Default"));
            }

            // Override order is config bets here, then mission bets below, which replace these
            // when a mission is active.
            mainConfig.OverrideBets(machineBets.Bets);
        }


        int variant = 0;

        // Only multi-variant machines use an experiment. A Split experiment whose Value is the
        // variant count is created only when the user lacks it, so a stored assignment is reused
        // on later loads; variant stays 0 otherwise.
        if (mainConfig.MachineVariants > 1)
        {
            UserManager userManager = UserManager.Instance;
          
            string experiment = Util.GetMachineExperimentName(mainConfig.Name);
            if (!userManager.HasExperiment(experiment))
            {
                List<ExperimentData> abTestingData = new List<ExperimentData>() {
                    new ExperimentData() { Name = experiment, Type = "Split", Value = mainConfig.MachineVariants }
                };

                userManager.SetExperimentValues(abTestingData);
            }
            variant = userManager.GetExperiment(experiment);
        }

        if (MissionManager.Instance.ActiveMission != null)
        {
            mainConfig.OverrideBets(MissionManager.Instance.ActiveMission.Bets);
        }

        // Applies the chosen variant to the primary config; plain SlotConfig secondaries get the
        // same variant below, so all parts of one machine agree.
        Util.SetupMachineExperiment(mainConfig, variant);

        // Load the configuration for Secondary Machine
        List<SecondaryMachine> configuredSecondaryMachines = new List<SecondaryMachine>();
        // Entries without a ConfigAsset, and ones whose typed config could not be created, never
        // reach configuredSecondaryMachines.
        foreach (SecondaryMachine machine in this.SecondaryMachines)
        {
            TextAsset configAsset = machine.ConfigAsset;
            if (configAsset != null)
            {
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream(configAsset.bytes))
                {
                    // PeekType consumes stream bytes, so Position is reset to 0 before the real
                    // parse. An empty type means a plain SlotConfig; any other type goes to the
                    // bonus-config factory.
                    string type = MachineConfig.PeekType(stream);
                    stream.Position = 0;

                    if (String.IsNullOrEmpty(type))
                    {
                        machine.Config = new SlotConfig(stream);

                        Util.SetupMachineExperiment(machine.Config as SlotConfig, variant);
                    }
                    else
                    {
                        MachineConfig created = MachineConfig.CreateBonusConfigBasedOnType(type, stream);
                        if (created != null)
                        {
                            machine.Config = created;
                        }
                        else
                        {
                            Debug.LogError("Unknown machine config type: " + type);
                        }
                    }

                    if (machine.Config != null)
                    {
                        configuredSecondaryMachines.Add(machine);
                    }
                }
            }
        }
        // The filtered list is also what SlotLogic receives, in the same order, which keeps view
        // index i aligned with Logic.SecondaryMachines[i] in both loops below.
        SecondaryMachines = configuredSecondaryMachines;

        // Setup the machine resources, such as whether to deduct credits etc.
        this.Logic = new SlotLogic(this, mainConfig, (from m in this.SecondaryMachines
                                                      select m.Config).ToList());

        // Make sure the view is in sync with the engine.
        this.MainMachineView.Init(this.Logic.PrimaryMachine, this);
        // Main music starts after the view is initialized and fades in over 2 seconds through
        // PlayMachineMusic's crossfade. The intro stinger plays independently on its own unique
        // source.
        if (this.MainMachineView.Music != null)
        {
            this.PlayMachineMusic(this.MainMachineView.Music, 2f, this.MainMachineView.MusicMixerGroup, this.MainMachineView.LoopMusic);
        }
        if (this.IntroStinger != null)
        {
            AudioSource source = SlotsAudioManager.Instance.PlayUnique(this.IntroStinger);
            if (this.IntroStingerMixerGroup != null)
            {
                source.outputAudioMixerGroup = this.IntroStingerMixerGroup;
            }
        }

        // Set up the view and engine for all secondary machines.
        for (int i = 0; i < this.SecondaryMachines.Count; i++)
        {
            // Make sure the view and the engine machines are in sync.
            SecondaryMachine machineView = this.SecondaryMachines[i];
            // When both sides are present, Init wires the view to the engine machine and the view
            // is then hidden until a transition shows it. When only one side is present, an error
            // is logged and that view stays uninitialized.
            ISlotMachine engineMachine = this.Logic.SecondaryMachines[i];
            if (machineView.View != null && engineMachine == null)
            {
                Debug.LogError(string.Format("Machine View exists but there is no config file named {0}",
                    this.MachineName + machineView.ConfigSuffix));
            }
            else if (engineMachine != null && machineView.View == null)
            {
                Debug.LogError(string.Format("Machine config named {0} exists but no view was set",
                    this.MachineName + machineView.ConfigSuffix));
            }
            else if (engineMachine != null && machineView.View != null)
            {
                machineView.View.Init(engineMachine, this);
                machineView.View.gameObject.SetActive(false);
            }
        }

        // Move UI elements if needed to make things look decent.
        AdjustUIForTournaments();

        // Initialize bet buttons, make sure they're in the right state etc.
        InitUI();

        // Logged after InitUI, so it marks the point where bet buttons and handlers are live.
        StatsManager.Instance.QuickEvent("Machine_StartComplete");

        UpdateMachineDailyChallengeGUI();

        // check for RT tournament
        RTTournamentManager rtt = RTTournamentManager.Instance;
        // Connects the real-time tournament only when the manager exists and reports that the user
        // can connect.
        if (rtt != null && rtt.CanConnect(UserManager.Instance))
        {
            rtt.Connect();
        }

        PersistedLogicManager.Instance.SetLoadingMusicOutputGroup();
        PersistedLogicManager.Instance.SetAmbienceMusicOutputGroup();

        MainMachineView.ChangeSnapshot();
        
        // Callbacks queued by SubscribeToInit run here once; later subscribers are invoked
        // immediately instead.
        Initialized = true;
        if (InitCallback != null)
        {
            InitCallback();
            InitCallback = null;
        }

        // An active bonus event for this config gets its UI set up, with remote images when it has
        // them.
        BaseBonusFeatureModifier eventModifier = GameEventManager.Instance.GetActiveBonusMachineEvent(this.MainMachineView.Machine.Config.Name, true);
        if (eventModifier != null)
        {
            if (eventModifier.RemoteImageURLs != null)
            {
                eventModifier.InitUI(this, eventModifier.RemoteImageURLs);
            }
            else
            {
                eventModifier.InitUI(this);
            }
        }

        // PostRootInit runs last, after Logic, UI and all views are initialized, for the main view
        // and then for each secondary that has both a view and an engine machine.
        MainMachineView.PostRootInit();
        for (int i = 0; i < this.SecondaryMachines.Count; i++)
        {
            // Make sure the view and the engine machines are in sync.
            SecondaryMachine machineView = this.SecondaryMachines[i];
            ISlotMachine engineMachine = this.Logic.SecondaryMachines[i];
            if (engineMachine != null && machineView.View != null)
            {
                machineView.View.PostRootInit();
            }
        }

        // If chat was left open, it is opened again through Open(false) in this machine's UI.
        if (ChatManager.Instance.IsActive() && UI.ChatUI != null && UI.ChatUI.IsChatOpen())
        {
            UI.ChatUI.Open(false);
        }
    }

    /// <summary>
    /// Currently only used for our tutorial component, can be extended to make scripting machines easier.
    /// </summary>
    /// <param name="callback"></param>
    public void SubscribeToInit(Action callback)
    {
        // Runs the callback at once when Start has already finished; otherwise it waits in
        // InitCallback until Start reaches that point.
        if (Initialized)
        {
            callback();
        }
        else
        {
            InitCallback += callback;
        }
    }

    public bool IsTurboModeEnabled()
    {
        return UserManager.Instance.User.TurboSpin;
    }

    /// <summary>
    /// ForceAutoSpinning outlives StopAutospin, which clears only AutoSpinning. While it is set,
    /// UISpin_Down on the primary machine leaves autospin running, and OnMachineIdle keeps chaining
    /// spins while either flag is set.
    /// </summary>
    public void EnableForceAutospin()
    {
        // USED FOR TUTORIALS: enables autospin on first spin for one tutorial then will disable for following tutorials
        if (UI != null && UI.CurrentSlotMachineUI != null)
        {
            UI.CurrentSlotMachineUI.SetSpinButtonState("autospin", string.Empty);
        }

        this.AutoSpinning = true;
        this.ForceAutoSpinning = true;
    }

    /// <summary>
    /// Clears only the forced flag; AutoSpinning stays as it is until StopAutospin or OnSpin clears
    /// it.
    /// </summary>
    public void DisableForceAutospin()
    {
        this.ForceAutoSpinning = false;
    }

    public void StartAutospin()
    {
        this.AutoSpinning = true;
    }

    /// <summary>
    /// Resets the spin button to its default look before clearing AutoSpinning; ForceAutoSpinning
    /// is left as it is.
    /// </summary>
    public void StopAutospin()
    {
        if (UI != null && UI.CurrentSlotMachineUI != null)
        {
            UI.CurrentSlotMachineUI.SetSpinButtonState("default", string.Empty);
        }
        this.AutoSpinning = false;
    }

    /// <summary>
    /// Runs only when the DailyChallenges experiment value is 1 and the machine UI is the classic
    /// kind.
    /// </summary>
    private void UpdateMachineDailyChallengeGUI()
    {
        if (UserManager.Instance.GetExperiment("DailyChallenges") == 1)
        {
            ClassicMachineSpecificUI machineUI = this.UI.CurrentSlotMachineUI as ClassicMachineSpecificUI;
            if (machineUI != null)
            {
                machineUI.UpdateDailyChallenges();
            }
        }
    }

    /// <summary>
    /// Sets IsProgressive from the machine name and lets the machine UI build its progressive
    /// display; FixedUpdate refreshes that display only while IsProgressive is true.
    /// </summary>
    private void SetupProgressiveJackpots()
    {
        IsProgressive = GameLogic.IsMachineProgressive(this.MachineName);
        UI.CurrentSlotMachineUI.InitProgressives(this.MachineName);
    }

    /// <summary>
    /// Teardown order is handlers and UI first, then tweens and coroutines, including those running
    /// on UnityRunner such as FadeToLobby, then leftover HOTween components and the slot loader.
    /// </summary>
    private void OnDestroy()
    {
        DestroyUI();

        // HOTween.Kill with no argument stops every tween in the scene, not only ones started by
        // this machine.
        HOTween.Kill(); // Stop all tweens between machines.
        
        StopAllCoroutines();
        UnityRunner.Instance.StopAllCoroutines();

        // Destroy any HOTween components leftover from the previous machine.
        HOTweenComponent[] tweens = FindObjectsOfType<HOTweenComponent>();
        foreach (HOTweenComponent tween in tweens)
        {
            Destroy(tween);
        }

        // The latest loader is cleaned up and both static references cleared, so a later machine
        // load starts without them.
        if (SlotLoader.LatestLoader != null)
        {
            SlotLoader.LatestLoader.Cleanup();
            SlotLoader.LatestLoader = null;
            SlotLoader.LatestMachine = null;
        }
    }

    /// <summary>
    /// Reads the name from the primary engine config, not from MachineName, which is set from the
    /// load target.
    /// </summary>
    public string GetMachineName()
    {
        return Logic.PrimaryMachine.Config.Name;
    }

    /// <summary>
    /// Both names are lowercased, so the match is case-insensitive. The first match wins, and a
    /// miss returns null, logging an error unless warnIfMissing is false.
    /// </summary>
    public SimpleTransition FindTransition(string transitionName, bool warnIfMissing = true)
    {
        transitionName = transitionName.ToLower();
        SimpleTransition result = this.Transitions.FirstOrDefault(t => t.GetName().ToLower() == transitionName);
        if (result == null && warnIfMissing)
        {
            Debug.LogError("Failed to find transition: " + transitionName);
        }
        return result;
    }

    /// <summary>
    /// Runs once from Start. Aspect ratio becomes t = (ratio - 4/3) / (16/9 - 4/3), and Mathf.Lerp
    /// clamps t to 0..1, so screens narrower than 4:3 or wider than 16:9 use the end values. For
    /// 1920x1080, t is 1 and the 16:9 values apply; for 1500x1000, t is 0.375.
    /// </summary>
    private void AdjustUIForTournaments()
    {
        // This is a kludge, but I wanted to get things released without a full overhaul.
        // So instead of just setting up the scene thing in the editor, we do a couple 
        // of game object transforms to make things fit nicely, depending on whether 
        // the tournaments widgets are active or not.
        if (UI.CurrentSlotMachineUI != null && UI.CurrentSlotMachineUI.HasSpecificMachineScale())
        {
            ApplyUISpecificScales(Scales);
        }
        else
        {
            Vector3 scaleTransform;

            // Basically, this is going off of the fact that all of the bet buttons are toward the bottom of the screen.
            // This function also doesn't deal with tweened objects (ones animating transforms).

            // unity reported aspect ratios are calculated wrong. 4 divine by 3 should give us the correct answer.
            float fourThree = 4f / 3f;
            float sixteenNine = 16f / 9f;
            float ratioRange = sixteenNine - fourThree;
            float cameraRatio = (float)Screen.width / Screen.height;

            // With no tournament or cross-promo widget, only the perspective camera moves, and
            // nothing moves if the camera is unassigned; with a widget, the view itself is scaled
            // and shifted.
            if (!UILogic.CanShowTournamentUI(Logic.PrimaryMachine.Config.Name) && 
                !RTTournamentManager.Instance.CanShow(UserManager.Instance) && 
                !UILogic.CanShowCrossPromoUI(Logic.PrimaryMachine.Config.Name))
            {
                //Perspective camera default is 15, use this to normalize across aspect ratios
                if (PerspectiveCamera != null)
                {
                    // With 4:3 set to 0.9 and 16:9 to 1.0 at t 0.375, scaleLerp is 0.9375, and a
                    // camera delta of 8 then gives a Z change of 0.5. With both defaults at 1.0
                    // the depth change is 0.
                    float scaleLerp = Mathf.Lerp(Scales.FourByThreeNoTournaments, Scales.SixteenByNineNoTournaments, (cameraRatio - fourThree) / ratioRange);
                    float depthChange = CameraPositionDelta * (1 - scaleLerp);

                    float xScreenOffset = 0;
                    float yScreenOffset = 0;
                    if (Scales.UseReelOffsets)
                    {
                        xScreenOffset = Mathf.Lerp(Scales.ReelFourByThreeXOffsetNoTournaments, Scales.ReelSixteenByNineXOffsetNoTournaments, (cameraRatio - fourThree) / ratioRange);
                        yScreenOffset = Mathf.Lerp(Scales.ReelFourByThreeYOffsetNoTournaments, Scales.ReelSixteenByNineYOffsetNoTournaments, (cameraRatio - fourThree) / ratioRange);
                    }

                    // The offset is added to the camera's current position, so the result depends
                    // on where the camera starts in the scene.
                    PerspectiveCamera.transform.localPosition += new Vector3(xScreenOffset, yScreenOffset, depthChange);
                }


            }
            else
            {
                // X and Z share scaleLerp and Y uses its own pair; with both default pairs at 0.8,
                // every aspect ratio gets 0.8.
                float scaleLerp = Mathf.Lerp(Scales.FourByThreeTournaments, Scales.SixteenByNineTournaments, (cameraRatio - fourThree) / ratioRange);
                float scaleLerpY = Mathf.Lerp(Scales.FourByThreeTournamentsY, Scales.SixteenByNineTournamentsY, (cameraRatio - fourThree) / ratioRange);
                Vector3 localScale = new Vector3(scaleLerp, scaleLerpY, scaleLerp);

                // This is theoretically suppose to align the UI the middle between the tournament widget and the edge
                if ((float)Screen.width/(float)Screen.height < 1.4f)
                {
                    // for iPAD
                    scaleTransform = new Vector3(5.1f, 0);
                }
                else
                {
                    // The 1.4 threshold falls between 4:3 (about 1.33) and 16:9 (about 1.78), so
                    // narrower screens take the 5.1 X shift and wider ones take 4.35.
                    scaleTransform = new Vector3(4.35f, 0);
                }
                
                // Reel offsets are added on top of the fixed X shift, lerped with the same t as
                // the scales.
                if (Scales.UseReelOffsets)
                {
                    float xScreenOffset = Mathf.Lerp(Scales.ReelFourByThreeXOffsetTournaments, Scales.ReelSixteenByNineXOffsetTournaments, (cameraRatio - fourThree) / ratioRange);
                    float yScreenOffset = Mathf.Lerp(Scales.ReelFourByThreeYOffsetTournaments, Scales.ReelSixteenByNineYOffsetTournaments, (cameraRatio - fourThree) / ratioRange);

                    scaleTransform += new Vector3(xScreenOffset, yScreenOffset, 0);
                }                

                MainMachineView.gameObject.transform.localPosition += scaleTransform;

                MainMachineView.gameObject.transform.localScale = localScale;

                // Every object in ObjectsToScale gets the same scale and offset as the main view
                // so they stay aligned with it; scale is assigned while position is added.
                foreach (GameObject objectToScale in ObjectsToScale)
                {
                    objectToScale.transform.localScale = localScale;
                    objectToScale.transform.localPosition += scaleTransform;
                }
            }
        }
    }

    /// <summary>
    /// A nonzero OverrideChallengeUIShift experiment forces the inactive case. Machines with their
    /// own UI scale go to ApplyUISpecificScales, which applies at most once. Otherwise the view
    /// moves only when the requested state differs from m_isAdjustedForChallenges: 1.5 units up
    /// when turning on and 1.5 down when turning off, the same on both aspect branches.
    /// </summary>
    public void AdjustUIForChallenges(bool isChallengesActive)
    {
        isChallengesActive = isChallengesActive && UserManager.Instance.GetExperiment("OverrideChallengeUIShift") == 0;

        if (UI.CurrentSlotMachineUI != null && UI.CurrentSlotMachineUI.HasSpecificMachineScale())
        {
            ApplyUISpecificScales(Scales);
        }
        else
        {
            if (m_isAdjustedForChallenges != isChallengesActive)
            {
                Vector3 scaleTransform;
                if ((float)Screen.width / (float)Screen.height < 1.4f)
                {
                    //iPad
                    if (isChallengesActive)
                    {
                        scaleTransform = new Vector3(0f, 1.5f);
                    }
                    else
                    {
                        scaleTransform = new Vector3(0f, -1.5f);
                    }
                }
                else
                {
                    if (isChallengesActive)
                    {
                        scaleTransform = new Vector3(0f, 1.5f);
                    }
                    else
                    {
                        scaleTransform = new Vector3(0f, -1.5f);
                    }
                }

                MainMachineView.gameObject.transform.localPosition += scaleTransform;

                foreach (GameObject objectToScale in ObjectsToScale)
                {
                    objectToScale.transform.localPosition += scaleTransform;
                }

                m_isAdjustedForChallenges = isChallengesActive;
            }
        }
    }

    /// <summary>
    /// Applies at most once per root because of UIScaled. Position and scale come from the machine
    /// UI using the scales argument, while the reel-offset check and lerp endpoints read the Scales
    /// field. The offsets follow whether any tournament or cross-promo widget can show, using the
    /// same t as AdjustUIForTournaments.
    /// </summary>
    public void ApplyUISpecificScales(ScaleOptions scales = null)
    {
        if(UIScaled)
        {
            return;
        }

        if (scales == null)
        {
            scales = this.Scales;
        }

        Vector3 scaleTransform = UI.CurrentSlotMachineUI.GetSpecificMachinePosition(scales);
        Vector3 localScale = UI.CurrentSlotMachineUI.GetSpecificMachineScale(scales);

        if (Scales.UseReelOffsets)
        {
            float fourThree = 4f / 3f;
            float sixteenNine = 16f / 9f;
            float ratioRange = sixteenNine - fourThree;
            float cameraRatio = (float)Screen.width / Screen.height;

            float xScreenOffset = 0;
            float yScreenOffset = 0;

            if (UILogic.CanShowTournamentUI(Logic.PrimaryMachine.Config.Name) || RTTournamentManager.Instance.CanShow(UserManager.Instance) || UILogic.CanShowCrossPromoUI(Logic.PrimaryMachine.Config.Name))
            {
                xScreenOffset = Mathf.Lerp(Scales.ReelFourByThreeXOffsetTournaments, Scales.ReelSixteenByNineXOffsetTournaments, (cameraRatio - fourThree) / ratioRange);
                yScreenOffset = Mathf.Lerp(Scales.ReelFourByThreeYOffsetTournaments, Scales.ReelSixteenByNineYOffsetTournaments, (cameraRatio - fourThree) / ratioRange);
            }
            else
            {
                xScreenOffset = Mathf.Lerp(Scales.ReelFourByThreeXOffsetNoTournaments, Scales.ReelSixteenByNineXOffsetNoTournaments, (cameraRatio - fourThree) / ratioRange);
                yScreenOffset = Mathf.Lerp(Scales.ReelFourByThreeYOffsetNoTournaments, Scales.ReelSixteenByNineYOffsetNoTournaments, (cameraRatio - fourThree) / ratioRange);
            }

            scaleTransform += new Vector3(xScreenOffset, yScreenOffset, 0);
        }

        // Offsets are added and scale is replaced, for the main view and for each object in
        // ObjectsToScale alike.
        MainMachineView.gameObject.transform.localPosition += scaleTransform;
        MainMachineView.gameObject.transform.localScale = localScale;

        foreach (GameObject objectToScale in ObjectsToScale)
        {
            objectToScale.transform.localScale = localScale;
            objectToScale.transform.localPosition += scaleTransform;
        }
        UIScaled = true;
    }

    /// <summary>
    /// Puts the machine UI into its starting state, chooses which side widget to show and hooks the
    /// spin and bet handlers. Only after that does it set up progressives and run a zero bet
    /// adjustment.
    /// </summary>
    private void InitUI()
    {
        // Set the initial UI state.
        this.UI.InitMachineUI(this.Logic.PrimaryMachine.Config);
        // Depth-only clearing lets the UI camera draw over the image the machine cameras have
        // already rendered.
        this.UI.Camera.gameObject.SetActive(true);
        this.UI.Camera.clearFlags = CameraClearFlags.Depth;

        if (BottomUIOverride != null)
        {
            SetBottomUIOverride(BottomUIOverride, BottomUIText);
        }

        this.UI.CurrentSlotMachineUI.UpdateBetButton();
        this.UI.CurrentSlotMachineUI.SetHighRollerUIState(false);
        this.UI.UIAdjustmentsAllowed = true;
        this.UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, true, false);
        this.UI.CurrentSlotMachineUI.UpdateWin(0, false, true);
        this.UI.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, instant: true, delay: 1f);
        // The displayed bet starts from the user's stored BetAmount rather than a config default.
        this.UI.CurrentSlotMachineUI.Bet = this.User.BetAmount;

        // set bet buttons max/min states based on level ranges
        var betsForLevel = ConfigManager.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum + 10, Logic.PrimaryMachine.Config.Name);
        // Bet buttons are enabled only when the bet list for the level number plus 10 has a count
        // other than one; a single available bet leaves nothing to step through.
        this.UI.CurrentSlotMachineUI.SetBetButtonStates(betsForLevel.Count != 1);

        // The three widget cases are exclusive and checked in this order. A real-time tournament
        // window is instantiated and placed where the regular tournament window sits, and that one
        // is hidden. Otherwise the regular tournament window is shown when allowed, else the
        // cross-promo window when allowed.
        if (this.UI.YoloTournamentWindowPrefab != null && RTTournamentManager.Instance.CanShow(UserManager.Instance))
        {
            tournamentWindow = Instantiate(this.UI.YoloTournamentWindowPrefab);
            tournamentWindow.gameObject.SetActive (true);

            if (UI.TournamentWindow != null) {
                tournamentWindow.gameObject.transform.parent = UI.TournamentWindow.transform.parent;
                tournamentWindow.gameObject.transform.localPosition = new Vector3 (0, 0, 0);
                tournamentWindow.gameObject.transform.localScale = Vector3.one;
                UI.TournamentWindow.gameObject.SetActive (false);
            }
        }
        else if (this.UI.TournamentWindow != null && this.UI.TournamentWindow.gameObject != null)
        {
            bool showTourny = UILogic.CanShowTournamentUI(Logic.PrimaryMachine.Config.Name);
            if (showTourny)
            {
                UI.TournamentWindow.gameObject.SetActive(true);
                this.UI.TournamentWindow.StartTournament(Logic.PrimaryMachine.Config.Name);
            }
                
            UI.TournamentWindow.gameObject.SetActive(showTourny);
        }
        else if (UI.CrossPromoWindow != null && UI.CrossPromoWindow.gameObject != null)
        {
            bool showWindow = UILogic.CanShowCrossPromoUI(Logic.PrimaryMachine.Config.Name);
            UI.CrossPromoWindow.gameObject.SetActive(showWindow);
        }

        // The UICamera is the one responsible for detecting clicks on the 2D UI.
        // It must be setup in a case like this, since we're switching between
        // 3D elements, for machines, and 2D elements, for lobby.
        tk2dUIManager.Instance.UICamera = UI.Camera;

        // Subscribe to user changes.
        Logic.OnBetChange += OnBetChanged;
        // The spin, bet, menu, lobby, help and jump handlers added here are removed again in
        // DestroyUI.
        Logic.OnBetChangedAutomatically += OnBetChangedAutomatically;
        UI.OnUISpin_Down += UISpin_Down;
        UI.OnUISpin_Up += UISpin_Up;
        UI.OnUIAddBet += UIAddBet;
        UI.OnUISubBet += UISubBet;
        UI.OnUIMaxBet += UIMaxBet;
        UI.OnGotoLobby += UI_OnGotoLobby;
        UI.OnUIMenuClicked += UI_OnUIMenuClicked;
        UI.OnDisplayingHelp += InfoButton_OnClick;
        UI.OnJumpToMachine += UI_OnJumpToMachine;
        UI.OnSetAutoSpin += EnableForceAutospin;
        UI.OnUnsetAutoSpin += DisableForceAutospin;
        UI.OnStopAutoSpin += StopAutospin;
        
        UI.ActivateUI();

        // this must be done after adding listeners because it sets the machine up
        SetupProgressiveJackpots();
        Logic.AdjustBet(0, 0, changeLevel: false, newLevel: false);

        // When a progressive jackpot dialog is shown, it takes over the progressive display and
        // the toasters are hidden; without a dialog the machine UI shows the progressive UI
        // itself.
        if (GameConfig.Instance.GetProgressiveConfigForMachine(MachineName) != null)
        {
            // if JackpotDialog is shown, it handles the Progressive UI instead
            SimpleProgressiveBetDialog dialog = UI.ShowProgressiveJackpotDialog(Logic.PrimaryMachine.Config);
            if (dialog == null)
            {
                UI.CurrentSlotMachineUI.ModifyProgressiveUI(true);
            }
            else
            {
                UI.CurrentSlotMachineUI.HideProgressiveToasters(false);
            }
        }

        // Runs last so BetSoundIndex matches the bet as it stands after the zero adjustment above.
        InitBetSoundIndexBasedOnUserBetAmount();
    }

    /// <summary>
    /// Virtual so a machine subclass can set up its own bottom bar; the base version forwards to
    /// the machine UI.
    /// </summary>
    protected virtual void SetBottomUIOverride(BaseBottomUI BottomUIOverride, string BottomUIText)
    {
        UI.CurrentSlotMachineUI.SetBottomUIOverride(BottomUIOverride, BottomUIText);
    }

    /// <summary>
    /// Each part is null-checked because Start can return before Logic or UI is set. UI is cleared
    /// after the machine UI is destroyed.
    /// </summary>
    private void DestroyUI()
    {
        if (tournamentWindow != null)
        {
            Destroy(tournamentWindow.gameObject);
            tournamentWindow = null;
        }

        if (Logic != null)
        {
            Logic.OnBetChange -= OnBetChanged;
        }

        if (Logic != null)
        {
            Logic.OnBetChangedAutomatically -= OnBetChangedAutomatically;
        }

        if (UI == null)
        {
            return;
        }
        UI.OnUISpin_Down -= UISpin_Down;
        UI.OnUISpin_Up -= UISpin_Up;
        UI.OnUIAddBet -= UIAddBet;
        UI.OnUISubBet -= UISubBet;
        UI.OnUIMaxBet -= UIMaxBet;
        UI.OnGotoLobby -= UI_OnGotoLobby;
        UI.OnUIMenuClicked -= UI_OnUIMenuClicked;
        UI.OnDisplayingHelp -= InfoButton_OnClick;
        UI.OnJumpToMachine -= UI_OnJumpToMachine;

        UI.DestroyMachineUI();
        UI = null;
    }

    /// <summary>
    /// Logs the jump, then hides this root and the UI camera before GameLogic loads the target
    /// machine.
    /// </summary>
    private void UI_OnJumpToMachine(string machineName, string loadType, bool isHighRoller)
    {
        StatsManager.Instance.LogEvent("Machine_DirectJump", new Dictionary<string, object> { { "MachineName", machineName } }, false, 0L, false, 0d);

        this.gameObject.SetActive(false);
        this.UI.Camera.gameObject.SetActive(false);
        GameLogic.JumpToMachine(machineName, loadType, isHighRoller);
    }

    /// <summary>
    /// Loads from the latest slot loader's bundle when one exists, else from Resources; any
    /// exception is swallowed and null is returned.
    /// </summary>
    private static TextAsset TryLoadConfig(string configName)
    {
        try
        {
            if (SlotLoader.LatestLoader != null)
            {
                return SlotLoader.LatestLoader.Bundle.LoadAsset<TextAsset>(configName);
            }
            else
            {
                return Resources.Load<TextAsset>(configName);
            }
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Refreshes the progressive jackpot display every physics step while IsProgressive is true.
    /// </summary>
    private void FixedUpdate()
    {
        // Set the progressive jackpot count, if this is a progressive machine.
        if (this.IsProgressive)
        {
            this.UI.CurrentSlotMachineUI.UpdateProgressiveUI(this.MachineName);

        }
    }

    /// <summary>
    /// A bet can change only when neither the previous spin's view nor the current view blocks UI
    /// actions and the current machine is the primary one.
    /// </summary>
    protected bool CanChangeBet()
    {
        if (this.LastMachineIsBlockingUIActions())
        {
            return false;
        }

        // The current machine is expected to map to a view here, since the result is used without
        // a null check.
        SimpleMachineFeature currentView = this.GetMachineViewForMachine(
            this.Logic.CurrentMachine);
        if (currentView.IsBlockingUIActions())
        {
            return false;
        }
        else if (this.Logic.CurrentMachine != this.Logic.PrimaryMachine)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Needs a previous spin, since LastSpinResult is written directly. It records the machine and
    /// its view as the last ones, then lets Logic pick the current machine for the user's bet.
    /// </summary>
    public void SetLastMachine(ISlotMachine machine)
    {
        this.LastSpinResult.PreviousMachine = machine;
        this.LastSpinResult.CurrentView = this.GetMachineViewForMachine(machine);
        this.Logic.CurrentMachine = this.Logic.DecideCurrentMachine(this.User.BetAmount);
    }

    /// <summary>
    /// Handles one spin press from start to finish. It sets the button label, skips any running
    /// animation and checks the FTUE and credit gates. It then notifies bet listeners, calls
    /// Logic.Spin, updates credits, handles machine changes, starts the view's spin and hooks its
    /// OnIdle. Each early return leaves SpinCount and LastSpinResult unchanged.
    /// </summary>
    protected virtual void OnSpin(bool forceTransition = false)
    {
        // Button labelling here applies only outside free spins; inside them, the free-spin count
        // is set further down.
        if (!this.Logic.IsInFreeSpin())
        {
            if (!string.IsNullOrEmpty(this.ButtonStateOverride))
            {
                string freeSpinCount = string.Empty;


                // If the previous machine was a free machine, then we know that
                // the bonus resource contains the remaining number of free spins.
                if (this.LastSpinResult.PreviousMachine.GetMachineIdentifier() == MachineConfig.MACHINE_TYPE_FREE_SPIN)
                {
                    // The bonus resource count is truncated to an int for display. freeSpinCount
                    // stays empty unless the previous machine was the free-spin type, and an empty
                    // count leaves the button as it is.
                    freeSpinCount = ((int)UserManager.Instance.User.GetResource(
                        this.LastSpinResult.PreviousMachine.GetBetResourceName()).Count).ToString();
                }

                if (!string.IsNullOrEmpty(freeSpinCount))
                {
                    this.UI.CurrentSlotMachineUI.SetSpinButtonState(
                        this.ButtonStateOverride, freeSpinCount);
                }
            }
            // Otherwise, the main machine should display AUTOSPIN if autospin is enabled.
            else if (this.AutoSpinning || this.ForceAutoSpinning)
            {
                // The autospin label is shown only when the current machine has a config.
                if (this.Logic.CurrentMachine.Config != null)
                {
                this.UI.CurrentSlotMachineUI.SetSpinButtonState("autospin", string.Empty);
            }
            }
            else
            {
                this.UI.CurrentSlotMachineUI.SetSpinButtonState("default", string.Empty);
            }
        }

        // If the machine is animating, then we're trying to skip it.
        SimpleMachineFeature currentView = this.GetMachineViewForMachine(this.Logic.CurrentMachine);
        // A press while the previous spin still animates acts as a skip. Sound stops, the previous
        // machine and the current view are asked to skip, and the spin goes ahead only if the skip
        // finished at once. Hold-started autospins skip nothing and just return while the
        // animation runs.
        if (this.LastMachineIsAnimating())
        {
            this.Sound.Stop();
            if (!this.UserTriggeredAutoSpin)
            {
                if (this.Logic.CurrentMachine != this.LastSpinResult.PreviousMachine)
                {
                    this.SkipOnLastMachine();
                }
                currentView.TrySkip();
            }
            if (this.LastMachineIsAnimating())
            {
                return;
            }
        }

        // If the current machine view isn't ready, don't try to do anything.
        if (currentView != null && !currentView.CanSpin())
        {
            // A view that is not ready gets a skip request, unless the classic spin button is in
            // its special state, in which case the press is ignored outright.
            bool isInSpecialState = this.UI.CurrentSlotMachineUI is ClassicMachineSpecificUI && ((ClassicMachineSpecificUI)this.UI.CurrentSlotMachineUI).SpinImageButton.State == (int)ClassicMachineSpecificUI.SpinButtonState.INSPECIAL;
            if (isInSpecialState)
            {
                return;
            }

            this.Sound.Stop();
            currentView.TrySkip();
            return;
        }

        Mission mission = MissionManager.Instance.ActiveMission;
        // During a FreeMaxBetMission each spin sets FreeSpin to the opposite of what
        // IsInFreeSpin() returns.
        if (mission is FreeMaxBetMission)
        {
            this.Logic.FreeSpin = !this.Logic.IsInFreeSpin();
        }

        // With FtueForceWin at 1, the FTUE dialog blocks the spin for a user one level above
        // FtueUserLevel, or at or below it after more than FtueDays days. With FtueUserLevel 5 and
        // FtueDays 3, level 6 triggers on day 1, and level 4 triggers on day 4 but not on day 2.
        // It shows only on the primary machine and only while the user lacks HasSeenFtueDialog.
        if (UserManager.Instance.GetExperiment("FtueForceWin") == 1)
        {
            // Whole days since install, rounded down; a missing install date counts as 0 days.
            int daysSinceInstall = (int)Math.Floor((DateTime.UtcNow - (UserManager.Instance.User.Stats.InstallDate ?? DateTime.UtcNow)).TotalDays);
            if (this.User.Level.LevelNum == ConfigManager.Instance.FtueUserLevel + 1 ||
                (daysSinceInstall > ConfigManager.Instance.FtueDays && this.User.Level.LevelNum <= ConfigManager.Instance.FtueUserLevel))
            {
                if (!UserManager.Instance.User.HasFlag("HasSeenFtueDialog") && this.Logic.CurrentMachine == this.Logic.PrimaryMachine)
                {
                    UI.ShowFtueLevelUpDialog();
                    UI.CurrentSlotMachineUI.SetSpinButtonState("default", string.Empty);
                    return;
                }
            }
        }
        else if (UserManager.Instance.User.HasFlag("Ftue_Has_Ended") == false)
        {
            // Without the experiment, the Ftue_Has_Ended flag is set on the first spin where it is
            // missing.
            UserManager.Instance.User.SetFlag("Ftue_Has_Ended");
        }

        // If the user can't spin for whatever reason, tell them they need to refresh and start over.
        if (!this.Logic.CanSpin() && this.Logic.CurrentMachine == this.Logic.PrimaryMachine)
        {
            // Out-of-credits handling applies only on the primary machine. The dialog opens, the
            // button resets and the event is logged, plus a gameplay ooc event when
            // PivDataPipeline is above 0, and no spin happens.
            this.UI.DisplayOutOfCreditsDialog(null);
            this.UI.CurrentSlotMachineUI.SetSpinButtonState("default", string.Empty);

            // Log that the usered is out of credits.
            StatsManager.Instance.LogEvent("outOfCredits", new Dictionary<string, object>
            {
                {"level", this.User.Level.LevelNum.ToString()},
                {"machine", this.Logic.PrimaryMachine.Config.Name},
                {"isFeatured", UserManager.Instance.User.GetResource("isFeatured").Count == 1},
            }, false, 0L, true, 0d);

            // Log out of credit event in new format for PIV pipeline
            if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
            {
                PivStatManager.Instance.LogEvent("gameplay", "ooc", new Dictionary<string, object>
                {
                    {"domain", this.Logic.PrimaryMachine.Config.Name}
                });
            }

            return;
        }

        // Stop listening to current machine changes.
        if (this.CurrentFeatureView != null)
        {
            // The old view's idle handler is removed before switching views, and it is added again
            // after DoSpin. A view that spins repeatedly therefore keeps a single OnMachineIdle
            // subscription.
            this.CurrentFeatureView.OnIdle -= OnMachineIdle;
        }

        // This gets called before the spin, since there might be transitions to reset etc.
        this.CurrentFeatureView = currentView;

        // Update spin button with free spins remaining during a free spin
        if (this.Logic.IsInFreeSpin())
        {
            // Need to decrement count since resource is not updated until we get the ServerManager response
            int freeSpinCount = (int)UserManager.Instance.User.GetResource(this.LastSpinResult.CurrentView.Machine.GetBetResourceName()).Count - 1;
            // A resource of 5 shows 4. The count is read through LastSpinResult.CurrentView, so
            // this path relies on an earlier spin.
            this.UI.CurrentSlotMachineUI.SetSpinButtonState("freespin", freeSpinCount.ToString());
        }

        // Consume the spin, and check if we won anything, and adjust the bets etc.
        ChallengeManager.Instance.OnBet(this.User.BetPlusAnteAmount, this.UI);
        // Challenge, mission and piggy bank listeners hear the bet plus ante before the spin
        // resolves. Missions also learn whether this is a free spin or a non-free secondary
        // machine spin.
        MissionManager.Instance.OnBet(this.User.BetPlusAnteAmount,
            this.MachineName, this.Logic.IsInFreeSpin(),
            this.Logic.CurrentMachine != this.Logic.PrimaryMachine && !this.Logic.IsInFreeSpin());
        PiggyBankManager.Instance.OnBet(this.User.BetPlusAnteAmount);

        if (UserManager.Instance.GetExperiment("Purchase_Protection") > 0)
        {
            PlatformConstants.PurchaseManager.PurchaseProtectedSpin();
        }

        this.UI.CurrentSlotMachineUI.SpinBetDoober();

        // Captured before Logic.Spin so the display can show the balance changed by the spin cost
        // alone.
        double preBalance = this.User.Credits;

        currentView.PrepForSpin();
        
        // From here on the outcome is fixed; the remaining steps only present it, chain machines
        // and update counters.
        this.LastSpinResult = this.Logic.Spin();
        this.LogSpinStat();

        HandleMailboxFreespinResource();

        // BEFORE THIS LINE, THE SPIN RESULT HAS BEEN DETERMINED
        if (this.OnSpinObserver != null)
        {
            this.OnSpinObserver(LastSpinResult.Spin);
        }

        // Update the credit display to reflect the new win, and any bets removed up front.
        // This would cause an incorrect value to display if there was a mailbox resource that was automatically applied to the client.
        if (currentView == this.MainMachineView && UserManager.Instance.User.GetResource("mailFreespins").Count == 0)
        {
            // Credits are shown as preBalance plus SpinCost.Count, only on the main view and only
            // with no mailbox free spins. A balance of 1000 and a Count of -50 display 950. A
            // non-Credits cost leaves the display alone, and a missing cost throws.
            if (this.LastSpinResult.Spin.Result.SpinCost != null)
            {
                if (this.LastSpinResult.Spin.Result.SpinCost.Name == "Credits")
                {
                    double balance = preBalance + this.LastSpinResult.Spin.Result.SpinCost.Count;

                    this.UI.CurrentSlotMachineUI.UpdateCredits(balance);
                }
            }
            else
            {
                throw new Exception("Spin Cost is not specified in Engine");
            }   
        }

        // If this spin will change machines when it completes, then set it up.
        if (this.LastSpinResult.ChangedMachine != null)
        {
            // TurnOnAutospinOnce runs on this view's next idle and restores autospin only if the
            // machine then differs from the primary. If the previous machine does not auto-spin in
            // transition, the change is undone: ChangedMachine and CurrentMachine revert to the
            // previous machine and the current view is kept.
            currentView.OnIdle += TurnOnAutospinOnce;
            // Setup the current view to avoid any view skips.
            // Set the current machine and view to point to the changed machine,
            // and turn on the turbo spin cookie so we do the change quickly.
            if (this.LastSpinResult.PreviousMachine.ShouldAutoSpinInTransition())
            {
                this.LastSpinResult.CurrentView = this.GetMachineViewForMachine(
                    this.LastSpinResult.ChangedMachine);
            }
            else
            {
                this.LastSpinResult.CurrentView = currentView;
                this.LastSpinResult.ChangedMachine = this.LastSpinResult.PreviousMachine;
                this.Logic.CurrentMachine = this.LastSpinResult.PreviousMachine;
                
            }
            this.Logic.AdjustBet(newLevel: false);
        }
        else
        {
            // Otherwise we just set the current view.
            this.LastSpinResult.CurrentView = currentView;
        }

        // Spinning from a machine that does not auto-spin in transition ends autospin;
        // ForceAutoSpinning is untouched, so a forced autospin carries on.
        if (this.LastSpinResult.PreviousMachine != null &&
            !this.LastSpinResult.PreviousMachine.ShouldAutoSpinInTransition())
        {
            this.AutoSpinning = false;
        }

        // Kick off the spin.
        currentView.DoSpin(this.LastSpinResult);
        // Hooked after DoSpin; when this view goes idle, OnMachineIdle saves and chains the next
        // autospin.
        currentView.OnIdle += OnMachineIdle;

        this.UI.CurrentSlotMachineUI.HideProgressiveToasters();
        UpdateMachineDailyChallengeGUI();

        // On the first spin, post-first-spin music replaces any earlier post-spin source and
        // crossfades in over 0.01 seconds, and the idle-fade loop starts. CrossfadeTo does nothing
        // while another crossfade, such as Start's 2-second one, is still running.
        if (this.SpinCount == 0)
        {
            if (currentView.PostFirstSpinMusic != null)
            {
                if (this.PostSpinMusic != null)
                {
                    SlotsAudioManager.Instance.KillAudioSource(this.PostSpinMusic);
                }
                if (currentView.LoopPostFirstSpinMusic)
                {
                    this.PostSpinMusic = SlotsAudioManager.Instance.Loop(currentView.PostFirstSpinMusic);
                }
                else
                {
                    this.PostSpinMusic = SlotsAudioManager.Instance.PlayNewSource(currentView.PostFirstSpinMusic);
                }

                if (currentView.PostFirstSpinMusicMixerGroup != null)
                {
                    this.PostSpinMusic.outputAudioMixerGroup = currentView.PostFirstSpinMusicMixerGroup;
                }

                this.CrossfadeTo(PostSpinMusic, 0.01f);
            }

            StartCoroutine(FadeMusicIfIdle());
        }

        // Only reached by spins that went through Logic.Spin.
        this.SpinCount++;
    }

    // If the user has mailbox freespins resource but their last spin results were not a free spin, decrement the resource and update ui
    // We check user's current machine resource also pull down mailbox resource (current machine is show if current machine is base machine and that is the only machine currently accessible)
    private void HandleMailboxFreespinResource()
    {
        // Counts down mailbox free spins on ordinary primary spins. The decremented value is
        // stored only when a MailboxFreespinUI is present, but reaching zero still stops autospin
        // and re-enables the bet buttons. A count of 1 becomes 0 and ends autospin, while 3
        // becomes 2 and autospin continues.
        if (Logic.IsInFreeSpin() == false && Logic.PrimaryMachine == Logic.CurrentMachine)
        {
            double freespins = UserManager.Instance.User.GetResource("mailFreespins").Count;
            if (freespins > 0)
            {
                freespins--;
                MailboxFreespinUI freeSpinModifier = UnityEngine.Object.FindObjectOfType<MailboxFreespinUI>();
                if (freeSpinModifier != null)
                {
                    UserManager.Instance.User.SetResource("mailFreespins", freespins);
                    freeSpinModifier.UpdateCounter();
                }
                if (freespins == 0)
                {
                    this.DisableForceAutospin();
                    this.StopAutospin();
                    UI.CurrentSlotMachineUI.SetBetButtonStates(true);
                }
            }
        }
    }

    // This function is used to turn autospin back on after it is used once for a feature machine (such as freespins)
    private void TurnOnAutospinOnce()
    {
        // Autospin is restored only when the machine reached at idle is not the primary. The
        // handler then unsubscribes itself from the main view and every secondary view, since it
        // cannot tell which one it was attached to.
        AutoSpinning = (this.Logic.CurrentMachine != this.Logic.PrimaryMachine);
        // Removes itself from every view so it fires after one idle only, whichever view it was
        // subscribed to.
        this.MainMachineView.OnIdle -= TurnOnAutospinOnce;
        foreach (SecondaryMachine machine in this.SecondaryMachines)
        {
            if (machine.View != null)
            {
                machine.View.OnIdle -= TurnOnAutospinOnce;
            }
        }
    }

    /// <summary>
    /// Adds 1 to a per-machine session counter, auto or manual according to AutoSpinning at this
    /// point, which is after Logic.Spin but before OnSpin may clear autospin.
    /// </summary>
    private void LogSpinStat()
    {
        if (AutoSpinning)
        {
            User.UpdateResource(new Resource() { Name = MachineName + "_AutoSpinCountSession", Count = 1 });
        }
        else
        {
            User.UpdateResource(new Resource() { Name = MachineName + "_ManualSpinCountSession", Count = 1 });
        }

        // The user's spin count is updated in either:
        // AuthorizeResult.SimpleUpdate(..), or AuthorizeResult.Update(..)
    }

    protected bool LastMachineIsAnimating()
    {

        // No previous spin, no previous machine or no view for it all count as not animating;
        // otherwise a view that cannot spin is treated as still animating.
        if (this.LastSpinResult == null || this.LastSpinResult.PreviousMachine == null)
        {
            return false;
        }
        SimpleMachineFeature lastMachine = this.GetMachineViewForMachine(
        this.LastSpinResult.PreviousMachine);
        if (lastMachine == null)
        {
            return false;
        }
        return !lastMachine.CanSpin();
    }

    protected bool LastMachineIsBlockingUIActions()
    {

        // Same fallbacks as LastMachineIsAnimating, but asks the previous view whether it blocks
        // UI actions.
        if (this.LastSpinResult == null || this.LastSpinResult.PreviousMachine == null)
        {
            return false;
        }
        SimpleMachineFeature lastMachine = this.GetMachineViewForMachine(
        this.LastSpinResult.PreviousMachine);
        if (lastMachine == null)
        {
            return false;
        }
        return lastMachine.IsBlockingUIActions();
    }

    protected void SkipOnLastMachine()
    {
        
        // Asks the previous spin's view to skip; does nothing when there is no previous spin or no
        // view for its machine.
        if (this.LastSpinResult == null || this.LastSpinResult.PreviousMachine == null)
        {
            return;
        }
        SimpleMachineFeature lastMachine = this.GetMachineViewForMachine(
            this.LastSpinResult.PreviousMachine);
        if (lastMachine == null)
        {
            return;
        }
        lastMachine.TrySkip();
    }

    /// <summary>
    /// The primary machine matches by reference. Any other machine matches the first secondary
    /// whose view's machine has the same bet resource name, so those names need to be unique among
    /// secondaries. Every secondary entry needs a view here, since the lookup reads m.View.Machine
    /// directly.
    /// </summary>
    public SimpleMachineFeature GetMachineViewForMachine(ISlotMachine machine)
    {

        // The primary machine is easy to find.
        if (this.MainMachineView.Machine == machine)
        {
            return this.MainMachineView;
        }
        else if (machine == null)
        {
            return null;
        }

        // Otherwise we need to find the machine view to match the machine.
        SecondaryMachine found = this.SecondaryMachines.FirstOrDefault(m => m.View.Machine.GetBetResourceName()
            == machine.GetBetResourceName());
        return (found == null) ? null : found.View;
    }

    protected virtual void OnBetChanged(double previousBet, double newBet,
                              bool canDecrease, bool canIncrease)
    {
        // Path for button-driven bet changes, which may play a bet sound.
        OnBetChangedAction(previousBet, newBet, canDecrease, canIncrease);
    }
    
    protected virtual void OnBetChangedAutomatically(double previousBet, double newBet, bool canDecrease, bool canIncrease)
    {
        // Bet changes made by the engine itself pass fromButtonPress false, which suppresses the
        // bet sound.
        OnBetChangedAction(previousBet, newBet, canDecrease, canIncrease, false);
    }
    
    /// <summary>
    /// Updates the bet display, paylines, daily minimum bet text and progressives, then picks a bet
    /// sound. RecentBetButtonPressed keeps the last button's name, so the index steps in that
    /// button's direction whenever this runs. With 10 bets and index 3, Add gives 4 and
    /// Sound_BetAscending04. Add at index 10 clamps to 10 and plays Sound_BetAscendingMax, and Sub
    /// at index 1 clamps to 1 and plays Sound_BetDescending01.
    /// </summary>
    protected void OnBetChangedAction(double previousBet, double newBet, bool canDecrease, bool canIncrease, bool fromButtonPress = true)
    {
        this.UI.CurrentSlotMachineUI.Bet = newBet;
        this.UI.CurrentSlotMachineUI.UpdateBetButton(canIncrease: canIncrease, canDecrease: canDecrease);

        // Update Paylines UI if the user changes their bet
        BasicFeatureUI featureUI = UnityEngine.Object.FindObjectOfType<BasicFeatureUI>();
        if (featureUI != null)
        {
            featureUI.UpdateUI();
        }

        if (UserManager.Instance.GetExperiment("DailyChallenges") == 1)
        {
            ClassicMachineSpecificUI machineUI = this.UI.CurrentSlotMachineUI as ClassicMachineSpecificUI;
            if (machineUI != null)
            {
            machineUI.UpdateDailyMinBetText(newBet);
        }
        }

        // Has to be called last since it can trigger the Jackpot Dialog
        UI.CurrentSlotMachineUI.ModifyProgressiveUI(previousBet, newBet);

        AudioClip betNumberClip = null;
        // Count of bets available for the level number plus 10 on this machine; it caps
        // BetSoundIndex and is where a max bet press sets it.
        int countOfAvailableBets = ConfigManager.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum + 10, Logic.PrimaryMachine.Config.Name).Count;
        // Need to close any open missions betbuilder for any bet button press
        if (UI.TournamentWindow != null)
        {
            UI.TournamentWindow.StartTournament("null");
        }

        switch (RecentBetButtonPressed)
        {
            case "UIMaxBet":

                BetSoundIndex = countOfAvailableBets;
                betNumberClip = LoadAsset<AudioClip>("Audio/Sound_BetAscendingMax");
                break;
            case "UIAddBet":

                ++BetSoundIndex;
                // Audio/Sound_BetAscending26;
                betNumberClip = LoadAsset<AudioClip>("Audio/Sound_BetAscending" + string.Format("{0:D2}", BetSoundIndex));
                break;
            case "UISubBet":

                --BetSoundIndex;
                // Audio/Sound_BetDescending01
                betNumberClip = LoadAsset<AudioClip>("Audio/Sound_BetDescending" + string.Format("{0:D2}", BetSoundIndex));
                break;
        }

        // Lower clamp: an index at or below 1 is pinned to 1 and takes the lowest descending clip.
        if (BetSoundIndex <= 1)
        {
            BetSoundIndex = 1;
            // Audio/Sound_BetDescending01
            betNumberClip = LoadAsset<AudioClip>("Audio/Sound_BetDescending" + string.Format("{0:D2}", BetSoundIndex));
        }

        // Don't go past the number of available bets, and don't exceed the tiers of bet audio we have.
        if (BetSoundIndex >= countOfAvailableBets)
        {
            BetSoundIndex = countOfAvailableBets;
            betNumberClip = LoadAsset<AudioClip>("Audio/Sound_BetAscendingMax");
        }

        // The bet boundary was hit, so play different sound.
        if (previousBet == newBet)
        {
            // An unchanged bet means a limit was hit: Add plays the max clip and Sub plays the
            // descending clip for the current index.
            switch (RecentBetButtonPressed)
            {
                case "UIAddBet":
                    betNumberClip = LoadAsset<AudioClip>("Audio/Sound_BetAscendingMax");
                    break;
                case "UISubBet":
                    betNumberClip = LoadAsset<AudioClip>("Audio/Sound_BetDescending" + string.Format("{0:D2}", BetSoundIndex));
                    break;
            }
        }

        // Sound plays only for button presses; automatic changes still move the index silently.
        if (betNumberClip != null && fromButtonPress)
        {
            SlotsAudioManager.Instance.Play(betNumberClip);
        }

        // For multi-scatter jackpot machines, the jackpot texts follow the new bet, and a bet
        // under the config's MinBet is logged as an error naming the current feature view's
        // config.
        MultiScatterJackpotConfig msjConfig = GetSlotConfig().GetMultiScatterJackpotConfigForMachine(this.MachineName);
        if (msjConfig != null)
        {
            MultiScatterJackpotFeatureView jackpotFeatureView = FindObjectOfType<MultiScatterJackpotFeatureView>();
            if (jackpotFeatureView != null)
            {
                jackpotFeatureView.UpdateJackpotTexts(msjConfig);

                if (newBet < msjConfig.MinBet)
                {
                    Debug.LogError("Bet is not meeting the minBet requirements for multiScatterJackpots.  Fix config for machine: " + this.CurrentFeatureView.Machine.Config.Name);
                }
            }
        }
    }

    //For some users and machines, we hit the bet boundary 1 bet level higher than expected due to the first bet changes being incorrect, so init BetSoundIndex based on device state
    private void InitBetSoundIndexBasedOnUserBetAmount()
    {
        // Finds the user's bet by exact amount in the level's bet list and stores its one-based
        // position: with bets of 100, 200 and 500 and a current bet of 200, the index is 2. No
        // match leaves BetSoundIndex unchanged.
        var betsForLevel = ConfigManager.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum + 10, Logic.PrimaryMachine.Config.Name);

        for (int betIndex = 0; betIndex < betsForLevel.Count; betIndex++)
        {
            if (UserManager.Instance.User.BetAmount == betsForLevel[betIndex].BetAmount)
            {
                BetSoundIndex = betIndex + 1;
                break;
            }
        }
    }

    protected virtual void UISpin_Down()
    {
        // A press spins at once unless the button already counts as held, then arms a one-second
        // hold check. On the primary machine a press also stops a non-forced autospin, so tapping
        // ends an autospin run.
        this.UserTriggeredAutoSpin = false;
        if (!HeldSpinTimeElapsed())
        {
            // Try to perform the spin normally, which might cause a skip for animations, or if its the end of
            // a freespin series, would stop the sequence.
            //
            // OnSpin() will call the CanSpin() function, which will not let the user to spin more than once during an animation.
            OnSpin();
        }

        // If its the primary machine, when spin down is called, just turn off
        // autospin right away.
        if (this.Logic.CurrentMachine == this.Logic.PrimaryMachine && !ForceAutoSpinning)
        {
            this.StopAutospin();
        }

        // Each press starts its own HoldSpin, and an older coroutine reads the newer
        // LastSpinClick. With a press at 0, release, and a press at 0.5, the first check at 1.0
        // sees only 0.5 seconds and does nothing.
        this.SpinDown = true;
        this.LastSpinClick = Time.time;
        StartCoroutine(HoldSpin());
    }

    private void UISpin_Up()
    {
        this.SpinDown = false;
    }

    private IEnumerator HoldSpin()
    {
        // After one second, a button still down at least 0.9 seconds after the last press turns on
        // autospin and spins. A press at 10.0 still held at 11.0 gives 1.0 and starts autospin; a
        // release at 10.5 clears SpinDown and nothing happens.
        yield return new WaitForSeconds(1);
        if (HeldSpinTimeElapsed())
        {
            this.UserTriggeredAutoSpin = true;
            this.AutoSpinning = true;
            OnSpin();
        }
        yield return null;
    }

    private bool HeldSpinTimeElapsed()
    {
        return (this.SpinDown && (Time.time - this.LastSpinClick) >= 0.9);
    }

    void UI_OnUIMenuClicked()
    {
        UI.OpenMenu("slotmachine");
    }

    void InfoButton_OnClick()
    {
        ShowInfoDialog(IndividualMachineInfoDialog.INFO_BUTTON);
    }

    public bool UseAutoInfoPaylines;
    public GameObject FeatureTabPrefab;
    public tk2dSpriteCollectionData InfoDialogSymbolArtSet;
    void ShowInfoDialog(string source)
    {
        // UseAutoInfoPaylines picks the auto-built paylines dialog with its symbol art and feature
        // tab; otherwise the individual info dialog is built with InfoAndPaylinesPrefab. Both are
        // queued and report Play through the same handler.
        if (this.UseAutoInfoPaylines)
        {
            AutoInfoPaylinesDialog infoDialog = this.UI.DialogManager.CreateDialog<AutoInfoPaylinesDialog>(
               "AutoRewardPaylines/AutoRewardPaylines", "DialogPrefabs/");
            infoDialog.ArtSet = this.InfoDialogSymbolArtSet;
            infoDialog.Init(source, Logic.PrimaryMachine.Config, FeatureTabPrefab);
            infoDialog.OnPlayClicked += IndividualMachineInfoDialog_OnPlayClicked;
            this.UI.DialogManager.Queue(infoDialog);
        }
        else
        {
            IndividualMachineInfoDialog infoDialog = this.UI.DialogManager.CreateDialog<IndividualMachineInfoDialog>(
               "IndividualMachineInfoDialog", "DialogPrefabs/");
            infoDialog.Init(Logic.PrimaryMachine.Config, source, InfoAndPaylinesPrefab);
            infoDialog.OnPlayClicked += IndividualMachineInfoDialog_OnPlayClicked;
            this.UI.DialogManager.Queue(infoDialog);
        }
    }

    void IndividualMachineInfoDialog_OnPlayClicked()
    {
        // Closing help records that this machine's help was viewed, reactivates the UI and turns
        // modal mode off.
        StatsManager.Instance.QuickEvent("Machine_HelpClosed");
        UserManager.Instance.User.SetViewedHelpForMachine(this.MachineName);
        UI.ActivateUI();
        UI.Modal = ModalMode.Off;
    }

    public void UI_OnGotoLobby(object sender, EventArgs e)
    {
        // Leaving is refused while on a secondary machine, while the previous or current view
        // blocks UI actions, or during free spins.
        if (this.Logic.CurrentMachine != this.Logic.PrimaryMachine
            || this.LastMachineIsBlockingUIActions()
            || this.GetMachineViewForMachine(this.Logic.CurrentMachine).IsBlockingUIActions()
            || this.Logic.IsInFreeSpin())
        {
            // This is a problem, since you can't leave the machine while it's
            // doing bonus events.
            return;
        }

        // The fade runs on UnityRunner rather than on this component; OnDestroy stops
        // UnityRunner's coroutines, so a fade still running at teardown does not reach GoToLobby.
        UXConfig uxConfig = PlatformConstants.GetConfig<UXConfig>();
        if (uxConfig != null && uxConfig.FadeoutTransitionToLobby)
        {
            UnityRunner.Instance.StartCoroutine(FadeToLobby());
        }
        else
        {
            GoToLobby();
        }
    }
    
    public IEnumerator FadeToLobby()
    {
        // Mission and hourly machine UIs fade out first, and the lobby load waits for their
        // FadeOutTime; other UIs go straight to GoToLobby.
        if (UI.CurrentSlotMachineUI is MissionMachineSpecificUI)
        { 
            MissionMachineSpecificUI machineUI = UI.CurrentSlotMachineUI as MissionMachineSpecificUI;
            if (machineUI != null)
            {
                UnityRunner.Instance.StartCoroutine(machineUI.BeginFadeOut(fadeSpeed: 0.5f));
                yield return new WaitForSeconds(machineUI.FadeOutTime);
            }
        }

        if (UI.CurrentSlotMachineUI is HourlyMachineSpecificUI)
        {
            HourlyMachineSpecificUI machineUI = UI.CurrentSlotMachineUI as HourlyMachineSpecificUI;
            if (machineUI != null)
            {
                UnityRunner.Instance.StartCoroutine(machineUI.BeginFadeOut(fadeSpeed: 0.5f));
                yield return new WaitForSeconds(machineUI.FadeOutTime);
            }
        }

        GoToLobby();
    }

    private void GoToLobby()
    {
        // Restores the default mixer, clears this machine's buffs, may queue the survey, then
        // loads the LobbyLoader scene; the buffs and survey steps are skipped when the primary
        // config is missing.
        SlotsAudioManager.Instance.UnsetOverrideMixer();
        if (this.User != null && this.User.BuffManager != null && this.Logic.PrimaryMachine != null && this.Logic.PrimaryMachine.Config != null)
        {
            this.User.BuffManager.ClearBuffs(this.Logic.PrimaryMachine.Config.Name, this.Logic.PrimaryMachine.Config.BetResource);
        }
        if (this.Logic.PrimaryMachine != null && this.Logic.PrimaryMachine.Config != null)
        {
            ShowNPSSurvey();
        }

        SceneManager.LoadScene("LobbyLoader");
    }

    protected IEnumerator GotoLobbyInSeconds(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        // Goes through UI_OnGotoLobby, so the same guards apply and the call may do nothing.
        UI_OnGotoLobby(this, new EventArgs());
    }

    private void ShowNPSSurvey()
    {
        // Apps with a MissionAppConfig do not show the survey.
        MissionAppConfig missionConfig = PlatformConstants.GetConfig<MissionAppConfig>();
        if (missionConfig != null)
        {
            return;
        }

        User user = UserManager.Instance.User;
        SlotConfig config = this.Logic.PrimaryMachine.Config;
        double spinCount = user.GetResource(config.Name + "_SpinCount").Count;
        int nps = (int)user.GetResource(config.Name + "_NPSRated").Count;

        double dismissedTime = user.GetResource("NPSDismissedTime").Count;
        // Both times are seconds since DateTime.MinValue, so a stored dismissal time of 0 gives a
        // very large span and passes the time check.
        double currentTime = DateTime.UtcNow.Subtract(DateTime.MinValue).TotalSeconds;
        double dismissedTimeSpan = currentTime - dismissedTime;

        // Shows when the machine has more than 100 spins, no rating is recorded and more than
        // 259200 seconds have passed since the last dismissal.
        if (spinCount > 100 && 
            nps == 0 &&
            dismissedTimeSpan > 259200)
        {
            NPSDialog npsDialog = UI.DialogManager.CreateDialog<NPSDialog>("NPSDialog", "DialogPrefabs/");
            npsDialog.Init(config.Name, spinCount);
            UI.DialogManager.Queue(npsDialog);
        }
    }

    #region Bet Change

    /// <summary>
    /// A PreBetAction subscriber receives the bet action and decides whether and when to run it; if
    /// it never calls it, the bet does not change. Every subscriber receives the same action, so
    /// two subscribers that both call it would change the bet twice.
    /// </summary>
    public event Action<Action> PreBetAction;
    public event Action PostBetAction;

    /// <summary>
    /// With a PreBetAction subscriber, the actual max-bet step is handed to it; otherwise the step
    /// runs at once. Sub and Add follow the same pattern.
    /// </summary>
    void UIMaxBet()
    {
        if (PreBetAction != null)
        {
            PreBetAction(UIMaxBetAction);
        }
        else
        {
            UIMaxBetAction();
        }
    }

    void UIMaxBetAction()
    {
        if (this.CanChangeBet())
        {
            // The button name is set before AdjustBet so OnBetChangedAction, if it is raised
            // during the adjustment, picks the matching sound.
            RecentBetButtonPressed = "UIMaxBet";

            // The bets before and after feed ModifyProgressiveUI, then UIPostBet notifies
            // PostBetAction subscribers; the Sub and Add actions follow the same steps with steps
            // of -1 and +1.
            double currBet = UserManager.Instance.User.BetAmount;

            // changeLevel jumps straight to the highest valid bet.
            this.Logic.AdjustBet(1, changeLevel: true);

            double newBet = UserManager.Instance.User.BetAmount;

            // Has to be called last since it can trigger the Jackpot Dialog
            UI.CurrentSlotMachineUI.ModifyProgressiveUI(currBet, newBet);

            UIPostBet();
        }
    }

    void UISubBet()
    {
        if (PreBetAction != null)
        {
            PreBetAction(UISubBetAction);
        }
        else
        {
            UISubBetAction();
        }
    }

    void UISubBetAction()
    {
        if (this.CanChangeBet())
        {
            RecentBetButtonPressed = "UISubBet";

            double currBet = UserManager.Instance.User.BetAmount;

            this.Logic.AdjustBet(-1, changeLevel: false);

            double newBet = UserManager.Instance.User.BetAmount;

            // Has to be called last since it can trigger the Jackpot Dialog
            UI.CurrentSlotMachineUI.ModifyProgressiveUI(currBet, newBet);

            UIPostBet();
        }
    }

    void UIAddBet()
    {
        if (PreBetAction != null)
        {
            PreBetAction(UIAddBetAction);
        }
        else
        {
            UIAddBetAction();
        }
    }

    void UIAddBetAction()
    {
        if (this.CanChangeBet())
        {
            RecentBetButtonPressed = "UIAddBet";

            double currBet = UserManager.Instance.User.BetAmount;

            this.Logic.AdjustBet(1, changeLevel: false);

            double newBet = UserManager.Instance.User.BetAmount;

            // Has to be called last since it can trigger the Jackpot Dialog
            UI.CurrentSlotMachineUI.ModifyProgressiveUI(currBet, newBet);

            UIPostBet();
        }
    }

    /// <summary>
    /// Runs only after a bet button action passed CanChangeBet; refused presses do not reach
    /// PostBetAction.
    /// </summary>
    void UIPostBet()
    {
        if (PostBetAction != null)
        {
            PostBetAction();
        }
    }

    [Obsolete("SetBet() is deprecated, please use SlotLogic.AdjustBet() instead.")]
    public void SetBet(double newBet)
    {
        // Converts a target amount into a step count relative to the current bet within the valid
        // bets. With valid bets 100, 200, 500 and 1000, a current bet of 200 and a target of 1000
        // give indices 1 and 3, so AdjustBet(2). Both amounts must be in the list, or First
        // throws.
        List<Bet> validBets = this.Logic.GetValidBets();
        int increaseAmount = validBets.Select((bet, index) => new {bet, index}).First(pb => pb.bet.BetAmount == newBet).index;
        int alreadyInIndex = validBets.Select((bet, index) => new {bet, index}).First(pb => pb.bet.BetAmount == UserManager.Instance.User.BetAmount).index;

        int total = increaseAmount - alreadyInIndex;

        this.Logic.AdjustBet(total, changeLevel: false);
    }

    #endregion

    private void OnMachineIdle()
    {
        // Each idle forces a save, then either schedules the next autospin or clears the main
        // view's AutoSpinHint.
        UserManager.Instance.Save(forceSave: true);
        if (this.AutoSpinning || this.ForceAutoSpinning)
        {
            StartCoroutine(TryAutoSpin());
        }
        else if (this.MainMachineView.AutoSpinHint)
        {
            this.MainMachineView.AutoSpinHint = false;
        }
    }

    public IEnumerator TryOneAutoSpin()
    {
        // Waits one frame so the spin starts after the current frame's handling finishes, and while
        // the last spin still animates: a spin then would be taken as a tap that skips it.
        yield return null;
        yield return new WaitWhile(this.LastMachineIsAnimating);
        this.OnSpin();
    }
    private IEnumerator TryAutoSpin()
    {
        // Delay before the next autospin is 1.0 s after a win and 0.5 s after a spin with no
        // winnings. Turbo overrides this with 0.5 s after the main view's last win and 0.1 s
        // otherwise.
        float waitTime = 1.0f;
        if (this.LastSpinResult != null && this.LastSpinResult.Spin != null && this.LastSpinResult.Spin.Result.Winnings.Count == 0)
        {
            waitTime = 0.5f;
        }
        if (UserManager.Instance.User.TurboSpin)
        {
            if (this.MainMachineView.lastSpinWasWin)
            {
                waitTime = 0.5f;
            }
            else
            {
                waitTime = 0.1f;
            }
        }

        yield return new WaitForSeconds(waitTime);

        // Flags are checked again after the wait, so stopping autospin during the delay cancels
        // this spin.
        if (this.AutoSpinning || this.ForceAutoSpinning)
        {
            this.OnSpin();
        }
    }

    #region Music Mixer

    public void CrossfadeTo(AudioSource nextSource, float durationSeconds)
    {
        // A request made while a crossfade runs is dropped, not queued; otherwise the fade goes
        // from whatever CurrentMusic is now to nextSource.
        if (this.IsCrossfading)
        {
            return;
        }
        
        this.NextMusic = nextSource;
        StartCoroutine(DoCrossfade(this.CurrentMusic, nextSource, durationSeconds));
    }

    /// <summary>
    /// Turns fading on and restarts the idle countdown that FadeMusicIfIdle uses.
    /// </summary>
    public void StartFadeMusic()
    {
        this.EnableMusicFade = true;
        this.ResetIdleElapsedTime();
    }
        
    public void ResetIdleElapsedTime() 
    {
        this.IdleElapsedTime = 0;
    }
    
    /// <summary>
    /// Restores full volume and turns fading off, only when some music is current.
    /// </summary>
    public void ResetMusicIdle()
    {
        if (CurrentMusic != null)
        {
            this.CurrentMusic.volume = 1;
            this.EnableMusicFade = false;
        }       
    }
    
    /// <summary>
    /// Waits until IdleElapsedTime reaches 6 seconds, adding Time.fixedDeltaTime each frame. Then,
    /// if the view allows it and music is audible, it lowers volume linearly over 6 more seconds
    /// while EnableMusicFade stays true, so 3 seconds in the volume is 0.5. It resets both counters
    /// and starts itself again, so the check repeats for the life of this component; it does
    /// nothing when FadeMusicOnIdle is off at start.
    /// </summary>
    private IEnumerator FadeMusicIfIdle()
    {
        if(!FadeMusicOnIdle)
        {
            yield break;
        }

        while(this.IdleElapsedTime < IDLE_MUSIC_FADE_TIME)
        {
            yield return null;
            this.IdleElapsedTime += Time.fixedDeltaTime;
        }

        // CurrentFeatureView is read here; OnSpin sets it before it first starts this coroutine.
        if(this.CurrentFeatureView.AllowMusicFading && this.CurrentMusic != null && this.CurrentMusic.volume > 0)
        {
            float elapsed = 0;

            while(elapsed < IDLE_MUSIC_FADE_TIME && this.EnableMusicFade)
            {
                if(this.CurrentMusic != null)
                {
                    this.CurrentMusic.volume = Mathf.Lerp(1, 0, elapsed / IDLE_MUSIC_FADE_TIME);
                }
                yield return null;
                elapsed += Time.fixedDeltaTime;
            }

            // Leaves music silent after a completed fade, or at full volume if the fade was
            // cancelled part way; music stopped meanwhile (StopCurrentMusic) is left as it is.
            if(this.CurrentMusic != null && this.EnableMusicFade)
            {
                this.CurrentMusic.volume = 0;
            } 
            else if(this.CurrentMusic != null)
            {
                this.CurrentMusic.volume = 1;
            }
        }

        this.IdleElapsedTime = 0;
        this.EnableMusicFade = false;
        StopCoroutine(FadeMusicIfIdle());
        StartCoroutine(FadeMusicIfIdle());
    }

    /// <summary>
    /// Linear crossfade: at 0.5 seconds into a 2-second fade, the old source is at 0.75 and the new
    /// one at 0.25. Whether the loop ends by time or by IsCrossfading being cleared, volumes end at
    /// 0 and 1, the new source becomes CurrentMusic and the old one is stopped.
    /// </summary>
    private IEnumerator DoCrossfade(AudioSource primary, AudioSource secondary, float durationSeconds)
    {
        this.IsCrossfading = true;

        float elapsed = 0.0f;
#pragma warning disable 1717
        while (elapsed < durationSeconds && this.IsCrossfading)
        {
            if (primary != null)
            {
                primary.volume = Mathf.Lerp(1.0f, 0.0f, elapsed / durationSeconds);
            }

            if (secondary != null)
            {
                secondary.volume = Mathf.Lerp(0.0f, 1.0f, elapsed / durationSeconds);
            }

            yield return null;
            elapsed += Time.fixedDeltaTime;
        }

        if (primary != null)
        {
            primary.volume = Mathf.Lerp(1.0f, 0.0f, 1.0f);
        }

        if (secondary != null)
        {
            secondary.volume = Mathf.Lerp(0.0f, 1.0f, 1.0f);
        }

        CurrentMusic = secondary;
        NextMusic = null;

        if (primary != null)
        {
            primary.Stop();
        }

        this.IsCrossfading = false;
    }

    /// <summary>
    /// Toggles the spin, bet and lobby buttons on classic machine UIs only; other UIs are left
    /// unchanged.
    /// </summary>
    public void EnableDisableUIButtons(bool isEnable)
    {
        BaseMachineSpecificUI machineUI = UI.CurrentSlotMachineUI;

        if (machineUI != null && machineUI is ClassicMachineSpecificUI)
        {
            ((ClassicMachineSpecificUI)machineUI).SpinButton.enabled = isEnable;
            ((ClassicMachineSpecificUI)machineUI).BetAddButton.enabled = isEnable;
            ((ClassicMachineSpecificUI)machineUI).BetSubtractButton.enabled = isEnable;
            ((ClassicMachineSpecificUI)machineUI).LobbyButton.enabled = isEnable;
        }
    }

    #endregion

    #region Asset Loading

    /// <summary>
    /// Overrides are matched by the last path segment, so Audio/Sound_BetAscendingMax looks up
    /// Sound_BetAscendingMax. GameObjects check PrefabReferences and AudioClips check
    /// AudioReferences. Any other type, or a name in neither list, is loaded from Resources with
    /// the full path.
    /// </summary>
    public T LoadAsset<T>(string assetName) where T : UnityEngine.Object
    {
        string baseName = assetName;

        int finalPathSlash = baseName.LastIndexOf('/');
        if (finalPathSlash >= 0)
        {
            baseName = assetName.Substring(finalPathSlash + 1);
        }

        // Check the override prefabs list before the AssetBundle.
        if (this.PrefabReferences != null && typeof(T) == typeof(GameObject)
            && this.PrefabReferences.Contains(baseName))
        {
            return this.PrefabReferences.Get(baseName) as T;
        }

        // Check the overridden audio list before the AssetBundle.
        if (AudioReferences != null && typeof(T) == typeof(AudioClip)
                        && AudioReferences.Contains(baseName))
        {
            return AudioReferences.Get(baseName) as T;
        }

        // Otherwise, just try to load from the AssetBundle.
        return Resources.Load<T>(assetName);
    }

    #endregion

    /// <summary>
    /// Returns the config held by SlotLogic; the bet handler reads multi-scatter jackpot settings
    /// through it.
    /// </summary>
    public Engine.SlotConfig GetSlotConfig()
    {
        return this.Logic.Config;
    }

    public void MuteCurrentMusic()
    {
        if (CurrentMusic != null)
        {
            CurrentMusic.volume = 0;
        }
    }

    /// <summary>
    /// Restarts the idle countdown, then fades CurrentMusic from 0 to 1 after the delay; 1 second
    /// into a 2-second fade the volume is 0.5. With a duration of 0 the loop never runs and the
    /// volume stays where it was.
    /// </summary>
    public void StartFadeInCurrentMusic(float durationSeconds = 0f, float delay = 0f)
    {
        ResetIdleElapsedTime();
        StopCoroutine(FadeInCurrentMusic(durationSeconds, delay));
        StartCoroutine(FadeInCurrentMusic(durationSeconds, delay));
    }
    
    private IEnumerator FadeInCurrentMusic(float durationSeconds, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);
        
        if(CurrentMusic != null)
        {
            float elapsed = 0;
        
            while(elapsed < durationSeconds)
            {
                if(CurrentMusic != null)
                {
                    CurrentMusic.volume = Mathf.Lerp(0, 1, elapsed / durationSeconds);
                }
                yield return null;
                elapsed += Time.fixedDeltaTime;
            }
        }
    }

    /// <summary>
    /// Also clears IsCrossfading, which ends a running DoCrossfade on its next frame; that fade
    /// still finishes by setting its end volumes and making its target CurrentMusic.
    /// </summary>
    public void StopCurrentMusic()
    {
        if (CurrentMusic != null)
        {
            CurrentMusic.Stop();
            CurrentMusic = null;
        }

        IsCrossfading = false;
    }
    /// <summary>
    /// Funtion uses SlotsAudioManager to play music in the main music source. Pass in -1 for durationSeconds if you want the previous music to stop instantly
    /// </summary>
    public void PlayMachineMusic(AudioClip music, float durationSeconds, AudioMixerGroup mixerGroup = null, bool loopMusic = true, bool fadeMusicWhenIdle = true)
    {
        // A null clip changes nothing, not even the idle-fade setting. The previous MainMusic
        // source is killed before the new one starts. Crossfading happens only for positive
        // durations, and CrossfadeTo runs before CurrentMusic is reassigned, so the old current
        // track is the one faded out. With 0 or -1 there is no fade and CurrentMusic is simply
        // switched.
        if (music == null)
        {
            return;
        }

        this.FadeMusicOnIdle = fadeMusicWhenIdle;

        if (this.MainMusic != null)
        {
            SlotsAudioManager.Instance.KillAudioSource(MainMusic);
        }
        if(loopMusic)
        {
            this.MainMusic = SlotsAudioManager.Instance.Loop(music);
        }
        else
        {
            this.MainMusic = SlotsAudioManager.Instance.PlayNewSource(music);
        }
                
        if(this.MainMusic != null && mixerGroup != null)
        {
            this.MainMusic.outputAudioMixerGroup = mixerGroup;
        }

        if(durationSeconds > 0)
        {
            CrossfadeTo(this.MainMusic, durationSeconds);
        }

        CurrentMusic = MainMusic;
    }
    #region Misc.
    /// <summary>
    /// This prepares the machine for a standard spin, usually done after a bonus.
    /// </summary>
    public void ReturningToPrimary()
    {
        // Resets the cross-feature container created in Start so state kept across features does
        // not carry into primary spins.
        CFStateContainer.Reset();
    }
    #endregion
#pragma warning restore 60005
}
