/*
 * Keeps one scene-independent manager alive that drives the lobby-wide timers and the app
 * lifecycle. Start seeds the jackpot event, ambient music, the MatchX progressive and the optional
 * third-party game setup. Update then does the periodic work each frame: it ticks the fake jackpot
 * counter, advances the scaling progressives, announces jackpot resets for the current machine,
 * polls internet reachability, updates challenges and expires old tournaments. The machine filter
 * set by SetMachineFilter is the shared state that decides whose jackpot toasters show and which
 * tournament results are deferred. Pause, resume and quit hooks end or restart stats sessions and
 * re-run the incentive check.
 */
using Talvirio;
using Assets.SlotMachineLogic;
using Engine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using SnowplowTracker;

public class PersistedLogicManager : MonoBehaviour
{
    private const string MACHINE_LOADING_AUDIO_PATH = "Audio/MachineLoadingMusic_uc";

    private const float CHECK_FOR_INTERNET_COOLDOWN = 10f;
    private const int INTERNET_FAIL_RETRY_COUNT = 6;
    /// <summary>
    /// Counts consecutive unreachable checks. It is reset to zero by a reachable check or when the
    /// dialog is raised.
    /// </summary>
    private int InternetFailCounter { get; set; }

    #region 7th Revision
    
    private const float JACKPOT_EVENT_PERIOD = 0.1f;
    /// <summary>
    /// Accumulates frame time so the jackpot tick in Update fires once per JACKPOT_EVENT_PERIOD,
    /// independent of frame rate.
    /// </summary>
    private float RunTime = 0;
    /// <summary>
    /// While true, Update asks the user for jackpot counters every frame and shows toasters for the
    /// current machine.
    /// </summary>
    private bool RunJackpotResetLogic;

    public bool JackpotEventEnabled;

    #endregion

    public static PersistedLogicManager Instance { get; private set; }
	public TournamentManager TournamentManager { get; private set; }

    private DateTime m_LastCheckForInternet;

    public bool ThirdPartyGamesReady;

    #region Filters

    /// <summary>
    /// Name of the machine currently being played. It is null or empty in the lobby, which is what
    /// IsInMachine reports.
    /// </summary>
    private string Filter;

    public bool IsInMachine
    {
        get
        {
            return !string.IsNullOrEmpty(Filter);
        }
    }

	#endregion
    
    #region Headers

    public Texture2D profilePicYou;
    public Texture2D profilePicLoading;
    public ScalingProgressiveManager MatchXProgManager { get; private set; }

    public UILogic UI;

    #endregion

    #region Ambient Music

    public AudioSource AmbientMusicSource;

    public AudioSource MachineLoadingMusicSource;

    #endregion

    #region ScalingProgressives

    /// <summary>
    /// Keyed by machine name. Being sorted, Update iterates the managers in name order. It is only
    /// created in Start, so the add and get calls below need Start to have run.
    /// </summary>
    public SortedDictionary<string, ScalingProgressiveManager> MachineScalingProgManagers;

    #endregion

    private void Awake()
	{
		// The object survives scene loads, so Instance stays valid for every later scene.
		DontDestroyOnLoad( gameObject );
		Instance = this;

        // Created in Awake rather than Start so other components can reach it from their own
        // Start.
        TournamentManager = new TournamentManager();
    }

	private void Start()
	{
		CheckIncentives();
        InitJackpotEvent();

        #region Ambient Music

        if (AmbientMusicSource != null)
        {
            // A missing UX config counts as music enabled. Only an explicit DisableAmbientMusic
            // stops playback.
            var uxConfig = PlatformConstants.GetConfig<UXConfig>();
            if (uxConfig == null || !uxConfig.DisableAmbientMusic)
            {
                AmbientMusicSource.Play();
            }
        }

        #endregion

        m_LastCheckForInternet = DateTime.Now;

        #region MatchX Scaling Prog

        // Builds the MatchX progressive and registers it with the same 1000000 value that Update
        // passes while in the lobby.
        var matchX = new ScalingProgressiveData(0, true, 500.0f, 600.0f, 5.0f, 60.0f, 0.0f);
        MatchXProgManager = new ScalingProgressiveManager();
        MatchXProgManager.AddProgressive(matchX, 1000000.0f);

        #endregion

        #region Machine Scaling Progs

        MachineScalingProgManagers = new SortedDictionary<string, ScalingProgressiveManager>();

        #endregion

        // Kick off the 3rd party web games init
        if (UserManager.Instance.GetExperiment("ThirdPartyWebGames") == 1)
        {
            StartCoroutine(InitThirdPartyWebGames());
        }

    }

    private InitCreateCustomer initCreateCustomer;
    private InitThirdPartySessionCleanup initThirdPartySessionCleanup;
    private InitCustomer initCustomer;

    /// <summary>
    /// Polls every 0.25 seconds until all three init objects report a result, then flips
    /// ThirdPartyGamesReady. If any one never returns, the flag stays false and the loop keeps
    /// polling.
    /// </summary>
    private IEnumerator InitThirdPartyWebGames()
    {
        initCreateCustomer = new InitCreateCustomer(UnityRunner.Instance);
        initThirdPartySessionCleanup = new InitThirdPartySessionCleanup();
        initCustomer = new InitCustomer();

        while (!initCreateCustomer.ResultReturned || !initThirdPartySessionCleanup.ResultReturned || !initCustomer.ResultReturned)
        {
            yield return new WaitForSeconds(0.25f);
        }

        ThirdPartyGamesReady = true;

        Debug.Log("Third Party Games Ready To Roll");
    }

    #region Rest

    /// <summary>
    /// Used only when the TournamentsV2 experiment is off. Every expired tournament on the user is
    /// completed with 0. The keys are copied into a list first so that completing a tournament
    /// cannot change the collection being iterated.
    /// </summary>
    private void RecordTournamentRunIfComplete()
    {
        var user = UserManager.Instance.User;
        var TournamentsV2Enabled = UserManager.Instance.GetExperiment("TournamentsV2") == 1;

        if (!TournamentsV2Enabled)
        {
            if (user.TournamentCollection != null && user.TournamentCollection.Tournaments != null && user.TournamentCollection.Tournaments.Keys != null)
            {
                var tournamentIds = user.TournamentCollection.Tournaments.Keys.ToList();
                foreach (var tournId in tournamentIds)
                {
                    if (user.HasTournamantExpired(tournId))
                    {
                        TournamentManager.CompleteTournament(tournId, 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns the reset logic on only when at least one progressive jackpot config exists. Otherwise
    /// the call does nothing.
    /// </summary>
    public void StartJackpotResetLogic()
    {
        // 7th Revision
        if (GameConfig.Instance.ProgressiveJackpotConfigs.Count > 0)
        {
            RunJackpotResetLogic = true;
        }
    }

    public void SuspendJackpotResetLogic()
    {
        RunJackpotResetLogic = false;
    }

    #endregion

    #region 7th Revision

    /// <summary>
    /// Enables the simulated jackpot event only when exactly one JackpotMachine is active.
    /// Re-initialisation happens when the stored amount is not positive, or, when it is positive
    /// and a LastPlayed time exists, when isReset is true or the amount plus the seconds component
    /// of the time since last play exceeds the machine max. Example: stored 500, last play 1m30s
    /// ago, seconds component 30, adjusted 530. With a max of 1000 and no reset, 500 is written
    /// back unchanged. A positive amount with no LastPlayed leaves everything untouched.
    /// </summary>
    public void InitJackpotEvent(bool isReset = false)
    {
        var doInit = false;

        var machines = Modifier.GetAllActive<JackpotMachine>();

        if (machines != null && machines.Count == 1)
        {
            JackpotEventEnabled = true;
            var machine = machines[0];

            if (machine != null)
            {
                var currentEventAmount = UserManager.Instance.User.GetResource("ProgressiveJackpotEventAmount").Count;

                if (currentEventAmount > 0)
                {
                    if (UserManager.Instance.User.Stats.LastPlayed.HasValue)
                    {
                        var playedTimeDifference = DateTime.UtcNow - UserManager.Instance.User.Stats.LastPlayed.Value;

                        var periodSinceFirstRun = 0;

                        periodSinceFirstRun = playedTimeDifference.Seconds;

                        var adjustedAmount = currentEventAmount + periodSinceFirstRun;

                        if (adjustedAmount > machine.MaxJackpotAmount || isReset)
                        {
                            doInit = true;
                        }
                        else
                        {
                            UserManager.Instance.User.SetResource("ProgressiveJackpotEventAmount", currentEventAmount);
                        }

                    }
                }
                else
                {
                    if (currentEventAmount <= 0 || currentEventAmount > machine.MaxJackpotAmount)
                    {
                        doInit = true;
                    }
                }

                if (doInit)
                {
                    // Restarts the event from the machine's min, max and chance values, which also
                    // sets a new other-winner threshold that CheckJackpotEventTrigger compares
                    // against.
                    UserManager.Instance.User.InitProgressiveJackpotEvent(machine.MinJackpotAmount, machine.MaxJackpotAmount, machine.JackpotChance);
                }
            }
        }
    }

    /// <summary>
    /// Called once per tick, which is about ten times a second, and raises the amount by 1 each
    /// time. When it reaches the other-winner threshold, and is above 1, a toaster announces a
    /// generated winner name and the event is re-initialised with isReset. Otherwise the new amount
    /// is stored.
    /// </summary>
    private void CheckJackpotEventTrigger()
    {
        if (JackpotEventEnabled)
        {
            var newAmount = UserManager.Instance.User.GetResource("ProgressiveJackpotEventAmount").Count + 1;

            // Check for win
            if (newAmount >= UserManager.Instance.User.GetResource("ProgressiveJackpotEventOtherWinnerAmount").Count && newAmount > 1)
            {
                UI.ShowProgressiveToaster(new ToasterConfig
                {
                    Title = NameGenerator.GenerateName() + " just won the jackpot: " + string.Format("{0:n0}", newAmount) + "!",
                    Duration = TimeSpan.FromSeconds(5)
                });

                InitJackpotEvent(true);
            }
            else
            {
                UserManager.Instance.User.SetResource("ProgressiveJackpotEventAmount", newAmount);
            }
        }
    }

    #endregion

    private void Update()
    {
        // Leftover time is carried over, not zeroed. With a frame delta of 0.25, one tick fires
        // and 0.15 remains, so the next frame fires again. At most one tick runs per frame.
        RunTime += Time.deltaTime;

        if (RunTime >= JACKPOT_EVENT_PERIOD)
        {
            RunTime -= JACKPOT_EVENT_PERIOD;

            #region 7th Revision

            CheckJackpotEventTrigger();

            #endregion
        }

        var user = UserManager.Instance.User;

        #region Run Jackpot Logic

        if (MatchXProgManager != null)
        {
            // In the lobby the progressives advance with the fixed 1000000 value. In a machine
            // they use the user's current bet, so growth follows the bet size.
            if (StatsManager.Instance.GameLocation == "lobby")
            {
                if (MatchXProgManager != null)
                {
                    MatchXProgManager.UpdateProgressives(Time.deltaTime, 1000000.0f);
                }

                if (MachineScalingProgManagers != null)
                {
                    foreach (var scalingProgMan in MachineScalingProgManagers)
                    {
                        scalingProgMan.Value.UpdateProgressives(Time.deltaTime, 1000000.0f);
                    }
                }
            }
            else
            {
                if (MatchXProgManager != null)
                {
                    MatchXProgManager.UpdateProgressives(Time.deltaTime, (float)UserManager.Instance.User.BetAmount);
                }

                if (MachineScalingProgManagers != null)
                {
                    foreach (var scalingProgMan in MachineScalingProgManagers)
                    {
                        scalingProgMan.Value.UpdateProgressives(Time.deltaTime, (float)UserManager.Instance.User.BetAmount);
                    }
                }
            }
        }

        #endregion

        #region Reset Jackpots Request

        if (RunJackpotResetLogic)
        {
            if (user != null)
            {
                // Skipped entirely in the lobby, because the Filter check makes every counter
                // irrelevant there. Entries with a value of 0 are ignored. An unknown jackpot name
                // leaves jackpotType empty but still shows the toaster.
                var infos = user.InitJackpotCounters();
                if (infos != null && !string.IsNullOrEmpty(Filter))
                {
                    foreach (var info in infos)
                    {
                        // Did I win? Let's show something then
                        if (info.MachineName == Filter)
                        {
                            if (info.JackpotValue == 0)
                            {
                                // Don't Show Anything
                                continue;
                            }

                            string jackpotType = string.Empty;

                            switch (info.JackpotName)
                            {
                                case "MiniJackpot":
                                    jackpotType = "Mini Jackpot";
                                    break;
                                case "MajorJackpot":
                                    jackpotType = "Major Jackpot";
                                    break;
                                case "GrandJackpot":
                                    jackpotType = "Grand Jackpot";
                                    break;
                            }

                            UI.ShowProgressiveToaster(new ToasterConfig
                            {
                                Title = NameGenerator.GenerateName() + " just won the " + jackpotType + ": " + string.Format("{0:n0}", info.JackpotValue) + "!",
                            });
                        }
                        
                    }
                }
            }
        }

        #endregion

        HandleInternetStatus();

        ChallengeManager.Instance.OnUpdate();

        var TournamentsV2Enabled = UserManager.Instance.GetExperiment("TournamentsV2") == 1;

        // If TM isn't ready..
        if (TournamentManager != null && !TournamentManager.Ready)
        {
            // Bail out
            return;
        }

        #region Record a Newly Ran Tournament

        RecordTournamentRunIfComplete();

        #endregion
    }

    /// <summary>
    /// Does nothing unless the InternetRequired experiment is on. It checks at most once every 10
    /// seconds. Six unreachable results in a row, about a minute, queue the no-internet dialog, and
    /// the counter restarts for another six checks.
    /// </summary>
    private void HandleInternetStatus()
    {
        if (UserManager.Instance.GetExperiment("InternetRequired") == 1)
        {
            if (m_LastCheckForInternet.AddSeconds(CHECK_FOR_INTERNET_COOLDOWN) < DateTime.Now)
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    StatsManager.Instance.QuickEvent("internetConnectionCheckFailed");
                    ++InternetFailCounter;

                    if (InternetFailCounter >= INTERNET_FAIL_RETRY_COUNT)
                    {
                        InternetFailCounter = 0;
                        var dialog = UI.DialogManager.CreateDialog<InternetRequiredDialog>("Dialog_No_Internet", "DialogPrefabs/");
                        if (dialog != null)
                        {
                            dialog.Init();
                            UI.DialogManager.Queue(dialog);
                            StatsManager.Instance.QuickEvent("internetRequiredDialogView");
                        }
                    }
                }
                else
                {
                    InternetFailCounter = 0;
                }

                // The timestamp moves on after every check, whether it passed or failed, so the
                // cooldown always counts from the last check.
                m_LastCheckForInternet = DateTime.Now;
            }
        }
    }

    /// <summary>
    /// UpdateTournaments runs before any early return, so the user's tournaments are always
    /// refreshed even when V2 is off. Results are deferred while real-time tournament UI can show.
    /// The current machine's tournament is also left alone, since that machine's own flow handles
    /// it.
    /// </summary>
    public void CheckForCompletedTournamentsWhereRewardsWereNotAccepted()
    {
        var user = UserManager.Instance.User;
        var updatedTournamentIds = user.UpdateTournaments();
        var TournamentsV2Enabled = UserManager.Instance.GetExperiment("TournamentsV2") == 1;

        // So, imagine we run a slot machine day ending tournament. When we run the tournament, it updates the
        // tournament scoreboard, gives you a rank, awards you prizes, but then it doesn't display the results!
        // The reason? Because if we're not in the lobby when the tournament ends, we don't see the tournament
        // results. We need this case handled for when you rejoin the lobby, and that's what this is for!

        // No Updated Tournaments? Go home
        if (!TournamentsV2Enabled || updatedTournamentIds == null)
        {
            return;
        }

        // If RTTournamentManager can show, abort!
        if (RTTournamentManager.Instance.CanShow(UserManager.Instance))
        {
            return;
        }

        // Loop all updated tournaments
        foreach (var updatedTournamentId in updatedTournamentIds)
        {
            // If the updatedTournamentId is the machine we're in, skip it
            if (updatedTournamentId == Filter)
            {
                continue;
            }

            // Get the tournament, if we can't grab it, skip it
            var tournament = user.GetTournamentForMachine(updatedTournamentId);
            // Tournaments without a won spin are skipped before CompleteTournament is reached, so
            // they stay pending for a later call.
            if (tournament == null || !tournament.HasWonOneSpin)
            {
                continue;
            }

            if (!UserManager.Instance.User.TournamentsDisabled)
            {
                // Get the place in tournament for this tournament
                var placeInTournament = user.GetPlaceInTournament(updatedTournamentId);

                // Get the reward for this tournament
                var reward = user.GrantTournamentReward(updatedTournamentId);

                // Is it in the top 3?
                if (placeInTournament < 3)
                {
                    // Show the results to the end user
                    var uiLogic = FindObjectOfType<UILogic>();
                    if (uiLogic != null )
                    {
                        var dialog = uiLogic.DialogManager.CreateDialog<TournamentResultsDialog>("TournamentResults", "DialogPrefabs/");
                        if (dialog != null)
                        {
                            Debug.Log("PersistedLogicManager tournament win machine: " + updatedTournamentId);

                            // The dialog is queued as normal priority and initialised after
                            // queuing, with the place and reward computed above.
                            uiLogic.DialogManager.Queue(dialog, isHighPriority: false);
                            dialog.Init(placeInTournament, reward);
                        }
                    }
                }
            }

            // Regardless of show or not, complete the tournament            
            TournamentManager.CompleteTournament(updatedTournamentId, 0);


        }
    }




    public void SetMachineFilter(string filter)
    {
        Filter = filter;
    }

    /// <summary>
    /// Pausing ends the stats session. Resuming starts a new one, checks app links, clears the
    /// pending notification id, refreshes network config and re-runs CheckIncentives.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            StatsManager.Instance.SessionEnd();
        }
        else
        {
            IncentiveManager.Instance.CheckAppLink();
            StatsManager.Instance.SessionStart(true);

            Debug.Log("NOTIF ID: " + ELANManager.GetNotifID());
            ELANManager.ClearNotifID();

            RocketNetwork.Refresh();
            NetworkConfig.ReloadConfig();
            CheckIncentives();
            // If we are in the app, we wont get the daily refresh notif,
            // see the comment at the top of LobbyLogic, CheckIncentives
        }
    }


    void OnApplicationQuit()
    {
        // Clearing the saved lobby position means the next launch starts the lobby from its
        // default position.
        UserManager.Instance.User.LastLobbyPosition = 0;
        UserManager.Instance.User.LobbyPositionSaved = false;

        StatsManager.Instance.SessionEnd();
    }

    /// <summary>
    /// The order matters: stale incentives are cleaned, rewards are collected, then the list is
    /// refreshed. The scan stops at the first reward named Credits. That match logs one event and
    /// plays the roll-up and payout sounds, and the user is saved whether or not anything was
    /// found.
    /// </summary>
    public void CheckIncentives()
    {
        IncentiveManager.Instance.CheckCleanIncentives();
        var megaIncentives = IncentiveManager.Instance.CollectRewards();
        IncentiveManager.Instance.RefreshIncentives();

        var shouldPlaySound = false;

        foreach (var megaIncentive in megaIncentives)
        {
            if (megaIncentive.Reward != null && megaIncentive.Reward.Count > 0)
            {
                foreach (var res in megaIncentive.Reward)
                {
                    if (res.Name == "Credits")
                    {
                        shouldPlaySound = true;
                        break;
                    }
                }
                if (shouldPlaySound)
                {
                    break;
                }
            }
        }

        if (shouldPlaySound)
        {
            StatsManager.Instance.QuickEvent("Incentives_ReceivedCredits");
        }

        if (shouldPlaySound)
        {
            SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
            SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip);
        }

        UserManager.Instance.Save(true);

        // Consuming the login incentive. CheckIncentives is called in OnApplicationPause
        // which happens to be exactly AFTER the OS has auto cleared the notification.
        // Thus, the "Daily Login" tray notification goes away.
        // In the case where you are in the app when the notif fires, it won't work like this.
        Notif.ClearAllNotifs();
    }

    #region Ambient Music

    public void PlayMachineLoadingMusic(string machineName)
    {
        if (MachineLoadingMusicSource != null)
        {
            // The machine name is prefixed directly to the path, so it has to carry its own
            // separator, for example "Foo/" resolves to "Foo/Audio/MachineLoadingMusic_uc". If no
            // such clip exists, the shared clip is used. If neither exists, nothing plays.
            var clip = Resources.Load<AudioClip>(machineName + MACHINE_LOADING_AUDIO_PATH);

            if (clip == null)
            {
                clip = Resources.Load<AudioClip>(MACHINE_LOADING_AUDIO_PATH);
            }            

            if (clip != null)
            {                
                MachineLoadingMusicSource.clip = clip;
                MachineLoadingMusicSource.outputAudioMixerGroup = SlotsAudioManager.Instance.GetMixerGroup("Loading");
                MachineLoadingMusicSource.Play();
            }
        }
    }

    /// <summary>
    /// Requires MachineLoadingMusicSource to be assigned, since there is no null check here.
    /// </summary>
    public void SetLoadingMusicOutputGroup()
    {
        MachineLoadingMusicSource.outputAudioMixerGroup = SlotsAudioManager.Instance.GetMixerGroup("Loading");
    }

    public void SetAmbienceMusicOutputGroup()
    {
        if (AmbientMusicSource != null)
        {
            AmbientMusicSource.outputAudioMixerGroup = SlotsAudioManager.Instance.GetMixerGroup("Ambience");
        }
    }

    #endregion

    /// <summary>
    /// SortedDictionary.Add throws on a duplicate or null machine name, so each machine can
    /// register only once.
    /// </summary>
    public void AddMachineScalingProgManager(string machineName, ScalingProgressiveManager progManager)
    {
        MachineScalingProgManagers.Add(machineName, progManager);
    }

    /// <summary>
    /// Returns null for an unknown machine instead of throwing.
    /// </summary>
    public ScalingProgressiveManager GetScalingProgManagerForMachine(string machineName)
    {
        ScalingProgressiveManager progManager = null;
        MachineScalingProgManagers.TryGetValue(machineName, out progManager);

        return progManager;
    }
}
