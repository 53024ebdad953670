/*
 * Runs app startup from the loading scene. Start sets up the core managers, builds a dependency
 * graph of init steps, waits two frames and then runs the graph. Each finished step fires
 * OnStepCompleted, which moves the progress bar to completed over total steps; once every step has
 * finished, EnterGame adjusts user state, saves, and loads the next scenes. Loading analytics are
 * sent for only about one percent of sessions, chosen once in Start. The object survives scene
 * loads, so its Update keeps running the user manager's delayed actions afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talvirio.Api;
using Engine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Logger = Engine.Logger;

public class PreLobbyLogic : MonoBehaviour
{
    /// <summary>
    /// Passed to the LoadRemoteConfig step and later read by FinalizeConfig, which the graph runs
    /// only after that step has completed.
    /// </summary>
    private RemoteConfig config = new RemoteConfig();
    public static string CONFIG_LOADED_FROM;

    public Camera LoadCam;
    public LoadingBar ProgressBar;

    /// <summary>
    /// File names handed to the LoadGameConfig and LoadBundleConfig steps respectively.
    /// </summary>
    public static string DISK_GAME_BYTES_NAME = "Game.bytes";
    public static string DISK_BUNDLE_BYTES_NAME = "Bundles.bytes";

    DateTime StartLoadTime;
    AsyncOperation Async;
    
    bool shouldInstrumentPipeline;
    /// <summary>
    /// Kept as a field because EnterGame fades it after the pipeline ends; it is assigned inside
    /// BuildInitializationPipeline, so that method must run first.
    /// </summary>
    StartLoadingMusic startLoadingMusic;

    void Awake()
    {
        // Keeps this object alive through the LoadScene calls in EnterGame, so Update keeps
        // running in later scenes.
        DontDestroyOnLoad(this);
    }

    IEnumerator Start()
    {
        // Local clock time; EnterGame subtracts it from DateTime.Now to report the total load
        // time.
        StartLoadTime = DateTime.Now;
        NetworkManager.Instance.Start();
        StatsManager.Instance.Init(true);
        Logger.LogHandlers += Util.LogHandler;
        BundleConfig.CurrentPlatform = Util.GetPromoPlatform();

        LoadCam.transparencySortMode = TransparencySortMode.Orthographic;

        // Must come before the first LogEvent call, otherwise "loadingStart" would always be
        // dropped.
        DecideIfInitPipelineShouldBeInstrumented();

        ProgressBar.Value = 0.0f;

        InitPipeline pipeline = BuildInitializationPipeline();
        // Subscribed before Run so that no step completion is missed.
        pipeline.OnStepCompleted += OnStepCompleted;

        // Two end-of-frame waits let the camera draw the zeroed bar before the step work begins.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        LogEvent("loadingStart");

        pipeline.Run();
    }

    private void Update()
    {
        UserManager.Instance.CheckAndRunDelayedActions();
    }

    private InitPipeline BuildInitializationPipeline()
    {
        UnityRunner runner = UnityRunner.Instance;

        IInitStep initTalvirio                 = InitLambda.Action("InitTalvirio", StartTalvirio);
        InitDeviceOrientation init          = new InitDeviceOrientation();
        InjectJavascriptForWeb injectJS     = new InjectJavascriptForWeb();
        InitPlugins initPlugins             = new InitPlugins();
        InitStoreKitManager initStoreKit    = new InitStoreKitManager();
        LoadGameConfig loadGameConfig       = new LoadGameConfig(DISK_GAME_BYTES_NAME);
        LoadUser loadUser                   = new LoadUser(runner);
        IInitStep authTalvirioNetwork          = InitLambda.Action("AuthRocketNetwork", Talvirio.RocketNetwork.Authenticate);
        IInitStep initNetworkConfig         = InitLambda.Action("InitNetworkConfig", Talvirio.NetworkConfig.LoadConfig);
        IInitStep initCrossPromo            = InitLambda.Action("InitCrossPromo", CrossPromotionManager.Init);
        LoadBundleConfig loadBundleConfig   = new LoadBundleConfig(runner, DISK_BUNDLE_BYTES_NAME);
        LoadRemoteConfig loadRemoteConfig   = new LoadRemoteConfig(config, 5.0f);
        LoadRemoteSeedConfig loadRemoteSeed = new LoadRemoteSeedConfig(8.0f);
        InitAppboy initAppboy               = new InitAppboy();
        InitMoPub initMoPub                 = new InitMoPub();
        IInitStep mergeCreds                = InitLambda.Action("FinalizeConfig", FinalizeConfig);
        IInitStep pushHandler               = InitLambda.Action("InitPushHandler", PushHandler.Instance.Init);
        SetDeviceOrientation setOrientation = new SetDeviceOrientation();
        startLoadingMusic                   = new StartLoadingMusic();

        // A step starts only after every step it depends on has finished; steps with no
        // dependency, such as initTalvirio and injectJS, can start at once. Almost everything waits
        // on loadUser, which waits on loadGameConfig.
        return InitPipeline.Create(graph =>
        {
            graph.AddItem(init);
            graph.AddItem(setOrientation)   .DependsOn(init);
            graph.AddItem(initTalvirio);
            graph.AddItem(injectJS);
            graph.AddItem(loadGameConfig)   .DependsOn(init);
            graph.AddItem(loadUser)         .DependsOn(loadGameConfig);
            graph.AddItem(initPlugins)      .DependsOn(loadUser);
            graph.AddItem(initStoreKit)     .DependsOn(loadUser);
            graph.AddItem(initAppboy)       .DependsOn(loadUser);
            // Authentication needs the cached Talvirio state, the loaded user and Appboy, so it has
            // three dependencies instead of one.
            graph.AddItem(authTalvirioNetwork) .DependsOn(initTalvirio, loadUser, initAppboy);
            graph.AddItem(initNetworkConfig).DependsOn(loadUser);
            graph.AddItem(initCrossPromo)   .DependsOn(loadUser);
            graph.AddItem(loadBundleConfig) .DependsOn(loadUser);
            graph.AddItem(loadRemoteConfig) .DependsOn(loadUser);
            graph.AddItem(loadRemoteSeed)   .DependsOn(loadUser);
            // FinalizeConfig merges bundle and remote config, so it waits for both of those loads.
            graph.AddItem(mergeCreds)       .DependsOn(loadBundleConfig, loadRemoteConfig);
            graph.AddItem(startLoadingMusic).DependsOn(loadUser);
            graph.AddItem(pushHandler)      .DependsOn(initPlugins);
            graph.AddItem(initMoPub)        .DependsOn(loadUser);
        });
    }

    /// <summary>
    /// The casts avoid integer division, which would give 0 until the last step; for example, 7 of
    /// 20 steps gives 0.35.
    /// </summary>
    void OnStepCompleted(object sender, PipelineStatusArgs e)
    {
        float progress = (float) e.CompletedSteps/(float) e.TotalSteps;
        ProgressBar.Value = progress;

        LogEvent("loadingStep", new Dictionary<string, object>
            {
                {"stepName", e.CompletedStepName}
            });

        // True only for the final completion, so EnterGame and the Appboy attributes run once,
        // after every step.
        if (e.CompletedSteps == e.TotalSteps)
        {
            EnterGame();
            LogAppboyExperimentData();
        }
    }

    void EnterGame()
    {
        //  Common Steps
        MachineModifierManager.Instance.Init();
        UserManager.Instance.CheckPlayerLevelFallback();
        StatsManager.Instance.SessionStart(false);
        
        // The filter is reset to "All" if any one of three checks holds: VideoSlotsIntro is 0, no
        // filter is saved, or RememberLobbyPosition is not positive.
        if (UserManager.Instance.GetExperiment("VideoSlotsIntro") == 0 || 
            !UserManager.Instance.User.HasString("LobbyFilter") || 
            UserManager.Instance.GetExperiment("RememberLobbyPosition") <= 0 )
        {
            UserManager.Instance.User.SetString("LobbyFilter", "All");
        }

        User user = UserManager.Instance.User;
        // The cast truncates TotalDays, so the flag is set only after a full day has passed: 1.5
        // days gives 1 and sets it, while 0.9 gives 0 and does not.
        if (user.Stats.InstallDate.HasValue &&
            ((int) (DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays) > 0)
        {
            user.SetFlag("VerifiedAge");
        }

        LogEvent("loadingFinish");

        TimeSpan totalSeconds = DateTime.Now - StartLoadTime;
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "load_time", new Dictionary<string, object>() 
                {
                    {"domain", "Initialization"}, {"value1", totalSeconds.TotalSeconds}
                });
        }
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "lobby", new Dictionary<string, object>() {{"domain", "main lobby"}});
        }

        // Runs before the lobby position reset below, so that reset is not part of this save.
        UserManager.Instance.Save(true);

        UserManager.Instance.User.LastLobbyPosition = 0;
        UserManager.Instance.User.LobbyPositionSaved = false;

        PlatformConstants.PurchaseManager.DoGameStartActions();

        startLoadingMusic.FadeLoadingMusic(2.0f);

        SceneManager.LoadScene("PersistedElements");

        // With no target machine the player goes to the lobby; otherwise to the slot scene.
        if (Util.LevelLoadTarget.MachineName == null)
        {
            // Load to lobby
            SceneManager.LoadScene("LobbyLoader");
        }
        else
        {
            // Load to Machine
            SceneManager.LoadScene("Slot");
        }
    }

    /// <summary>
    /// Starts the core and restores network state from the cache; the graph makes authentication
    /// wait for this step.
    /// </summary>
    private static void StartTalvirio()
    {
        TalvirioCore.Start();
        Talvirio.RocketNetwork.InitFromCache();
        Talvirio.NetworkConfig.InitFromCache();
    }

    void FinalizeConfig()
    {
        config.UpdateGameFromConfig();
        UserManager.Instance.TryPublishBlob();
    }

    void DecideIfInitPipelineShouldBeInstrumented()
    {
        float randomNumber = UnityEngine.Random.value;
        // Random.value is in the range 0 to 1, so roughly one session in a hundred is
        // instrumented.
        if (randomNumber <= 0.01f)
        {
            shouldInstrumentPipeline = true;
        }
    }

    void LogEvent(string eventName)
    {
        LogEvent(eventName, new Dictionary<string, object>());
    }
    
    /// <summary>
    /// Every loading event goes through here and is dropped unless this session was picked for
    /// instrumentation.
    /// </summary>
    void LogEvent(string eventName, Dictionary<string, object> parameters)
    {
        if (shouldInstrumentPipeline)
        {
            StatsManager.Instance.LogEvent(eventName, parameters, false, 0L, true, 0d);
        }
    }
    
    void LogAppboyExperimentData()
    {
        // Picks only experiments whose names contain "AppboyCohort"; each cohort number is sent as
        // text, so cohort 2 becomes "2".
        IEnumerable<string> experimentNames = UserManager.Instance.GetAllExperimentNames().Where(exp => exp.Contains("AppboyCohort"));
        foreach (string experimentName in experimentNames)
        {
            int cohort = UserManager.Instance.GetExperiment(experimentName);
            AppboyManager.Instance.SetCustomUserAttribute(experimentName, "" + cohort);
        }
    }
}
