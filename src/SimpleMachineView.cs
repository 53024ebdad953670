/*
 * Turns each spin result into an ordered chain of operations on the inherited OperationQueue and
 * drives the reels, paylines, win displays, respins, replays and machine transitions from that
 * chain. Init prepares the payline renderer, reels and scaling progressives, runs callbacks
 * waiting in SubscribeToInit, then queues start-up work. DoSpin stores the result in
 * LastSpinResult and calls BuildQueue, which chains pre-spin cleanup, machine-event bookkeeping,
 * spin-and-stop, post-spin features, the win presentation, then either a machine transition or
 * retrigger and replay handling, and finally post-win steps before the queue is executed. The
 * queued operations and the reel-stop callbacks read shared state here: LastSpinResult,
 * WinningSymbolsWithPosition, TintTweener and the respin counter flags.
 * FindWinningSymbolsWithPosition must therefore run before any highlight update, and Init must run
 * before the first spin because it creates the lists the operations fill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Engine;
using UnityEngine.UI;
using System.Linq;
using DigitalRuby.FastLineRenderer;

/// <summary>
/// Unity component configured mostly through its public inspector fields; a second Init call
/// returns at once, so set-up happens once per instance.
/// </summary>
public class SimpleMachineView : SimpleMachineFeature
{
  /// <summary>
  /// Places a symbol behind or in front of the automatic payline renderer; the two sort-order
  /// override properties read it.
  /// </summary>
  public enum PaylineRelativeOrder
  {
    Behind,
    InFront,
  }

  /// <summary>
  /// Raised from OnReelsStopped with the last spin once the stop operation reports every reel
  /// stopped.
  /// </summary>
  public SimpleMachineView.OnSpinStoppedBroadcast OnSpinStoppedReceiver;
  /// <summary>
  /// Raised at the end of DoSpin, after the queue has been built and Execute has been called.
  /// </summary>
  public SimpleMachineView.OnSpinStartBroadcast OnSpinStartReceiver;
  /// <summary>
  /// Raised while the queue is being built, once the spin-and-stop operations are queued and before
  /// any of them has run.
  /// </summary>
  public SimpleMachineView.OnBuildSpinAndStopQueueCompleteBroadcast OnBuildSpinAndStopQueueCompleteReceiver;
  /// <summary>
  /// Must hold one entry per reel in the machine config; on a count mismatch SetupReels logs an
  /// error and initializes none of them.
  /// </summary>
  public List<SimpleReelView> Reels;
  public SimplePaylines Paylines;
  public AnimationCurve ReelStopCurve;
  public AudioClip LineCycleAudio;
  public NamedPrefab[] SymbolAnticipations;
  public GameObject ReelAnticipationPrefab;
  public NamedSymbolSFX[] SpecialSymbolSFX;
  public bool ResetWinCounterOnSpin;
  public GameObject[] HypeObjects;
  /// <summary>
  /// When above zero, replaces the config's visible symbols per reel as the height passed to each
  /// reel's Init.
  /// </summary>
  public int VisibleSymbolOverride;
  public GameObject GUIGraphic;
  /// <summary>
  /// A value of zero is replaced by 2 in Start.
  /// </summary>
  public float SpinReelsSpeed;
  public float SpinAcceleration;
  public float SpinDelayBetweenReels;
  public bool CycleWildsAndScatterWins;
  public bool CycleTallSymbolMultiWinEffect;
  /// <summary>
  /// Start copies the inspector value into LineCycleSecondsNormal; BuildQueue then resets this
  /// field on every spin to the normal or turbo value.
  /// </summary>
  public float LineCycleSeconds = 1f;
  public bool PlayMusicWhenTransitionInto = true;
  public bool UseReelSound = true;
  /// <summary>
  /// Set in DoSpin to whether the spin's result held any winnings at all.
  /// </summary>
  public bool lastSpinWasWin;
  public bool SkippableBigWins;
  public GameObject PrefabOnBonusWin;
  public tk2dTextMesh PaylineText;
  public bool AutomaticPaylineGeneration;
  public bool AutomaticPaylineShowBoxes = true;
  public FastLineRenderer AutomaticPaylineRenderer;
  public int PaylineSortOrder = 2;
  public bool ShowPaylineAnimations = true;
  public bool AutoCompletePaylineAnimations = true;
  public float PaylineWidth = 0.1f;
  public SimpleMachineView.PaylineRelativeOrder SymbolSortOrder;
  public SimpleMachineView.PaylineRelativeOrder WinningSymbolSortOrder;
  private float LineCycleSecondsNormal = 1f;
  private float LineCycleSecondsTurbo = 0.5f;
  /// <summary>
  /// Adds the credits awarded on every spin made while this view is not the primary machine; both
  /// transition methods reset it to zero, and the return transition passes it to FinalizeExitBonus
  /// first.
  /// </summary>
  public double FeatureTotal = 0;
  public AudioClip[] ReelSpinSound;
  public bool DisableBigWinMusicFade;
  /// <summary>
  /// Set to true when entering a machine whose bet resource is not "credits"; this class never sets
  /// it back to false.
  /// </summary>
  public bool KeepWinDisplayBetweenMultipleMachines;
  public bool SkipWinAnimationBetweenMachines;
  public GameObject PaylineBoardDimmer;

  public tk2dSprite FeatureSprite { get; set; }

  /// <summary>
  /// Index into ReelSpinSound, advanced before each read in GetReelAudioClip.
  /// </summary>
  private int counter = 0;

  /// <summary>
  /// Sort order for ordinary symbols; zero when automatic paylines are off. With PaylineSortOrder
  /// 2, Behind gives 0 and InFront gives 3.
  /// </summary>
  public int SymbolSortOrderOverride
  {
    get
    {
      return (AutomaticPaylineGeneration
        ? SymbolSortOrder == PaylineRelativeOrder.Behind ? PaylineSortOrder - 2 : PaylineSortOrder + 1 : 0);
    }
  }

  /// <summary>
  /// Sort order for winning symbols. Behind gives one above the ordinary Behind value, so with
  /// PaylineSortOrder 2 winners sit at 1 over dimmed symbols at 0 and still under the line at 2.
  /// </summary>
  public int WinningSymbolSortOrderOverride
  {
    get
    {
      return (AutomaticPaylineGeneration
        ? WinningSymbolSortOrder == PaylineRelativeOrder.Behind ? PaylineSortOrder - 1 : PaylineSortOrder + 1 : 0);
    }
  }

  /// <summary>
  /// Clone of AutomaticPaylineRenderer made in Init; stays null when no template renderer is
  /// assigned.
  /// </summary>
  public FastLineRenderer PaylineRendererInstance { get; protected set; }

  /// <summary>
  /// The spin most recently passed to DoSpin; the queue builders read this rather than their
  /// argument, so DoSpin sets it before BuildQueue.
  /// </summary>
  public FeatureActionResult LastSpinResult { get; protected set; }

  public bool AutoSpinHint { get; set; }

  public int CurrentWinDisplay { get; set; }

  /// <summary>
  /// Rebuilt by FindWinningSymbolsWithPosition on each spin and read by UpdateWinningHighlight.
  /// </summary>
  public List<SymbolWithPosition> WinningSymbolsWithPosition { get; set; }

  public bool IsJackpotZoomed { get; set; }

  /// <summary>
  /// True from OpenRespinsDialog until CloseRespinsDialog; keeps OnReelsStopped from opening a
  /// second counter dialog.
  /// </summary>
  private bool IsShowingRespinCounter { get; set; }

  private RespinCounterDialog RespinCounterDialog { get; set; }

  private bool IsLastReplay { get; set; }

  /// <summary>
  /// Holds every tint tween started through TintOverTime so KillSymbolTintTweens can stop them
  /// together.
  /// </summary>
  public List<Tweener> TintTweener { get; set; }

  public float TintTweenTime { get; set; }

  public string BonusSymbolName { get; protected set; }

  public int MinBonusTriggerCount { get; protected set; }

  /// <summary>
  /// Becomes true near the end of Init; OnEnable does nothing before then, and SubscribeToInit
  /// either runs a callback at once or stores it.
  /// </summary>
  private bool Initialized { get; set; }
  /// <summary>
  /// Callbacks added before Init finishes; Init invokes them once and then clears the event.
  /// </summary>
  private event Action InitCallback;

  /// <summary>
  /// Shared with the flush VFX operations, which fill and clear it together with
  /// SymbolVFXInstances.
  /// </summary>
  public List<FlushSpawnDatum> FinalFlushSpawnData { get; set; }

  public List<GameObject> SymbolVFXInstances { get; set; }
  public List<GameObject> MissionCollectVFXInstances { get; set; }
  public GameObject WildSymbolOverlayPrefab { get; set; }

  /// <summary>
  /// Unity start hook; it only logs when no reels are assigned and does not stop.
  /// </summary>
  protected virtual void Start()
  {
    if (this.Reels == null || this.Reels.Count == 0)
      Debug.LogError("No Reels defined in SimpleMachineView");
    if (this.Paylines != null)
      this.Paylines.HideAllLines();
    if ((double) this.SpinReelsSpeed == 0.0)
      this.SpinReelsSpeed = 2f;
    // Captures the inspector cycle time before BuildQueue starts overwriting LineCycleSeconds.
    this.LineCycleSecondsNormal = this.LineCycleSeconds;
  }

  public override void FlushBackgroundQueue()
  {
    OperationQueue.ClearBackgroundQueue();
  }

  /// <summary>
  /// Machine is only set by base.Init, so once set the early return turns any later call into a
  /// no-op.
  /// </summary>
  public override void Init(ISlotMachine machine, SimpleMachineRoot root)
  {
    if (Machine != null)
      return;
    base.Init(machine, root);
    FinalFlushSpawnData = new List<FlushSpawnDatum>();
    SymbolVFXInstances = new List<GameObject>();
    MissionCollectVFXInstances = new List<GameObject>();
    TintTweener = new List<Tweener>();
    TintTweenTime = 0.2f;
    if (AutomaticPaylineRenderer != null)
    {
      // The template's shared material is copied onto it before cloning, so the instance is
      // created with that material.
      AutomaticPaylineRenderer.Material = AutomaticPaylineRenderer.gameObject.GetComponent<Renderer>().sharedMaterial;
      // The renderer is parented to this object, drawn at PaylineSortOrder on the "Ortho" layer,
      // placed one unit toward the camera on z, and set to world-space points.
      PaylineRendererInstance = FastLineRenderer.CreateWithParent(gameObject, AutomaticPaylineRenderer);
      PaylineRendererInstance.SortOrderInLayer = PaylineSortOrder;
      PaylineRendererInstance.transform.localPosition = new Vector3(0.0f, 0.0f, -1f);
      PaylineRendererInstance.gameObject.layer = LayerMask.NameToLayer("Ortho");
      PaylineRendererInstance.UseWorldSpace = true;
      PaylineRendererInstance.BoundsScale = Vector3.one;
    }
    SetupReels();
    CurrentWinDisplay = 0;
    SetupProgressives();
    // For the MultiStickyRespin pattern, clears any buffs the user holds for this machine and bet
    // resource, so earlier locked-reel state does not carry into this view.
    if (Machine.Config.StickyPattern == "MultiStickyRespin")
      UserManager.Instance.User.BuffManager.ClearBuffs(Machine.Config.Name, Machine.Config.BetResource);
    if (GUIGraphic != null)
      GUIGraphic.SetActive(false);
    // The UX acceleration overrides the inspector value only when it is positive.
    if (UXData != null && (double) UXData.SpinAcceleration > 0.0)
      SpinAcceleration = UXData.SpinAcceleration;
    // Initialized is set before the callbacks run, so a callback that calls SubscribeToInit again
    // is invoked at once instead of being stored and lost when the event is cleared.
    Initialized = true;
    if (InitCallback != null)
    {
      InitCallback();
      InitCallback = null;
    }
    // The start-up flush VFX and the machine-event load run through the queue, after Init has
    // built the reels the flush operation needs.
    ExecutePostInitOperations();
  }

  /// <summary>
  /// Runs the callback now when Init has finished; otherwise it runs once, at the end of Init.
  /// </summary>
  public void SubscribeToInit(Action callback)
  {
    if (Initialized)
      callback();
    else
      InitCallback += callback;
  }

  private void ExecutePostInitOperations()
  {
    OperationQueue.Push(new ShowReelStartFlushOperation(this, SymbolVFXInstances, FinalFlushSpawnData));
    OperationQueue.Push(new LambdaOperation((Action) (() => MachineEventManager.Instance.LoadMachineEvent(Machine.Config.Name))));
    OperationQueue.Execute();
  }

  /// <summary>
  /// hasBonus is true for any machine whose category is neither free spin nor bonus. The view is
  /// deactivated in every case and reactivated only when hasBonus is true, so free-spin and bonus
  /// views stay inactive.
  /// </summary>
  public override void PostRootInit()
  {
    var hasBonus = Machine.Config.MachineCategory != MachineConfig.MACHINE_TYPE_FREE_SPIN && Machine.Config.MachineCategory != MachineConfig.MACHINE_TYPE_BONUS;
    // The active bonus event, if one exists, is started on this view before the activation toggle
    // below.
    BaseBonusFeatureModifier activeBonusMachineEvent = GameEventManager.Instance.GetActiveBonusMachineEvent(Machine.Config.Name, hasBonus);
    if (activeBonusMachineEvent != null)
      activeBonusMachineEvent.StartBonusFeature(this);
    gameObject.SetActive(false);
    if (!hasBonus)
      return;
    gameObject.SetActive(true);
  }

  /// <summary>
  /// Each time the view becomes active after Init, the basic feature UI is shown when a bonus
  /// machine event is active for this machine and hidden otherwise.
  /// </summary>
  protected override void OnEnable()
  {
    base.OnEnable();
    if (!Initialized)
      return;
    var hasBonus = Machine.Config.MachineCategory != MachineConfig.MACHINE_TYPE_FREE_SPIN && Machine.Config.MachineCategory != MachineConfig.MACHINE_TYPE_BONUS;
    if (GameEventManager.Instance.GetActiveBonusMachineEvent(Machine.Config.Name, hasBonus) != null)
      ShowBasicFeatureUI();
    else
      HideBasicFeatureUI();
  }

  /// <summary>
  /// Resets every reel before the next spin is queued.
  /// </summary>
  public override void PrepForSpin()
  {
    for (var i = 0; i < Reels.Count; i++)
      Reels[i].ResetReel();
  }

  /// <summary>
  /// Order matters: winning positions are collected first for the highlight code, LastSpinResult is
  /// stored before BuildQueue reads it, and the respin counter is checked only after the queue has
  /// started executing.
  /// </summary>
  public override void DoSpin(FeatureActionResult spin)
  {
    lastSpinWasWin = spin.Spin.Result.Winnings.Count > 0;
    FindWinningSymbolsWithPosition(spin.Spin.Result.Winnings);

    if (Machine.Config.StickyWinningReset)
    {
      Root.UI.CurrentSlotMachineUI.UpdateWinText(0);
    }

    if (ResetWinCounterOnSpin)
    {
      Root.UI.CurrentSlotMachineUI.ResetWinAmount();
    }

    LastSpinResult = spin;
    // Spins on non-primary machines add their credits to FeatureTotal, which is paid out on the
    // transition back to the primary machine.
    if (!LastSpinResult.IsPrimaryMachine)
    {
      FeatureTotal += LastSpinResult.Spin.GetCreditsAwarded();
    }

    if (Paylines != null)
      Paylines.HideAllLines();
    // Discards background operations left from the previous spin before the new chain is queued.
    OperationQueue.ClearBackgroundQueue();
    BuildQueue(LastSpinResult, spin.ForceTransition);
    OperationQueue.Execute();
    // When the respin counter dialog is open it is refreshed; once no turns remain, autospin is
    // stopped, the dialog closed and the basic feature UI brought back after 1.5 seconds.
    if (IsRespinMachine() && IsShowingRespinCounter)
    {
      UpdateRespinDialog();
      if (RespinsRemaining() == 0)
      {
        Root.DisableForceAutospin();
        Root.StopAutospin();
        CloseRespinsDialog();
        StartCoroutine(CoShowBasicFeatureUIAfterDelay(1.5f));
      }
    }

    if (OnSpinStartReceiver != null)
      OnSpinStartReceiver(LastSpinResult.Spin);
  }

  /// <summary>
  /// Queues the clean-up that must finish before reels move: hiding previous wins, resetting
  /// payline text, updating experience, sticky and expanding wilds, and clearing flush, mission,
  /// wild burst, mega symbol and reel animation effects.
  /// </summary>
  private void PreSpinFeatureOperationQueue(FeatureActionResult spin)
  {
    // Previous wins are hidden only on the primary machine and not during locked reels or after
    // the first old-style respin, so wins stay on screen across respins.
    if (spin.IsPrimaryMachine && !LockedReelsFeature() && !IsInOldRespinAfterFirstSpin())
      OperationQueue.Push(new HideWinsOperation(this, false) { Delayed = true });
    // The respin display is hidden only when the user holds no locked-reel buffs for this machine.
    if (UserManager.Instance.User.BuffManager.GetLockedReels(Machine.Config.Name).Length <= 0)
      OperationQueue.Append(new HideRespinOperation(this));
    OperationQueue.Push(new ResetPaylineInfoText(this));
    OperationQueue.Push(new UpdateExpOperation(this));
    OperationQueue.Push(new ShowStickyWildOperation(this));
    OperationQueue.Push(new ShowExpandingWildOperation(this));
    OperationQueue.Push(new ClearFlushVFXOperation(this, SymbolVFXInstances, FinalFlushSpawnData));
    OperationQueue.Push(new CalculateFlushVFXOperation(this, LastSpinResult.Spin, FinalFlushSpawnData));
    OperationQueue.Push(new ClearVFXInstanceOperation(this, MissionCollectVFXInstances));
    OperationQueue.Push(new ClearWildBurstVFXInstanceOperation(this));
    OperationQueue.Push(new ClearMegaSymbolVFXInstanceOperation(this));
    OperationQueue.Push(new ClearReelAnimationOperation(this));
    OperationQueue.Push(new SetAllSymbolsVisibleOperation(this));
    // The pre-spin basic feature step is queued only when some basic feature is anticipating on
    // this result.
    if (!LastSpinResult.Spin.Result.AnyBasicFeaturesAnticipating)
      return;
    OperationQueue.Push(new PrespinBasicFeatureOperation(this, LastSpinResult.Spin));
  }

  /// <summary>
  /// Queues reel tint reset, spin start, the wait before the first stop, wild burst and mega symbol
  /// displays, the reel-stop subscription, the stop step and an optional mastery display.
  /// </summary>
  protected virtual void BuildSpinAndStopQueue(FeatureActionResult spin)
  {
    OperationQueue.Push(new TintReelsOperation(this, Color.white));
    OperationQueue.Push(new SpinAllReelsOperation(this, SpinReelsSpeed, SpinAcceleration, SpinDelayBetweenReels) { DisableSound = !spin.IsPrimaryMachine, OnReelSpun = OnReelSpin, UseSound = UseReelSound });
    OperationQueue.Push(new WaitOperation(Machine.Config.SpinTimeBeforeFirstStop));
    // FirstOrDefault gives null when the spin has no such mechanic, and the operation is queued
    // either way.
    OperationQueue.Push(new ShowWildBurstOperation(this, spin.Spin.Result.DisplayMechanics.FirstOrDefault(d => d is WildBurstDisplayMechanic) as WildBurstDisplayMechanic));
    OperationQueue.Push(new ShowMegaSymbolOperation(this, spin.Spin.Result.DisplayMechanics.FirstOrDefault(d => d is MegaSymbolDisplayMechanic) as MegaSymbolDisplayMechanic));
    this.OperationQueue.Push(new LambdaOperation((Action)(() =>
    {
      // Removing the handler before adding it keeps exactly one subscription per reel, even though
      // this lambda runs on every spin.
      for (int index = 0; index < Reels.Count; index++)
      {
        Reels[index].OnReelStopped -= OnReelStopped;
        Reels[index].OnReelStopped += OnReelStopped;
      }
    })));
    if (LastSpinResult.Spin.Result.AnyBasicFeaturesAnticipating)
      OperationQueue.Push(new PrestopBasicFeatureOperation(this, LastSpinResult.Spin));
    // Machines with concurrent scatters use the scatter-aware stop operation; both variants call
    // OnReelsStopped when they finish.
    if (HasConcurrentScatters())
      OperationQueue.Push(new StopAllReelsWithScattersOperation(this, Machine.Config.SpinTimeBetweenEachStop) { StopCurve = ReelStopCurve, OnReelsStopped = OnReelsStopped });
    else
      OperationQueue.Push(new StopAllReelsOperation(this, Machine.Config.SpinTimeBetweenEachStop) { StopCurve = ReelStopCurve, OnReelsStopped = OnReelsStopped });

    if (spin.UpdatedMastery)
      OperationQueue.Push(new ShowMasteryOperation(this, spin.NewMasteryLevel));
    // The receiver is called while building, before any of these operations has run.
    if (OnBuildSpinAndStopQueueCompleteReceiver == null)
      return;
    OnBuildSpinAndStopQueueCompleteReceiver(spin.Spin);
  }

  /// <summary>
  /// Returns the shift list only when at least one entry is non-zero; null, empty or all-zero lists
  /// give null. For example [0,0,0] gives null and [0,2,0] returns the list.
  /// </summary>
  protected List<int> GetSpinPositionShifts(FeatureActionResult spin)
  {
    if (spin.Spin.Result.PositionShifts != null && spin.Spin.Result.PositionShifts.Count() > 0)
    {
      foreach (int positionShift in spin.Spin.Result.PositionShifts)
      {
        if (positionShift != 0)
          return spin.Spin.Result.PositionShifts;
      }
    }
    return null;
  }

  /// <summary>
  /// Queued last in BuildQueue, after mission completion and music fade-out.
  /// </summary>
  private void BuildPostWinQueue(FeatureActionResult spin)
  {
    OperationQueue.Push(new CheckHotSeatOperation(this, Root, spin.Spin));
    OperationQueue.Push(new TrailProgressionOperation(this, false, spin.Spin));
  }

  private void PostSpinFeatureOperationQueue(FeatureActionResult spin)
  {
    // The sliding-symbol step runs only when some reel actually shifts.
    if (GetSpinPositionShifts(spin) != null)
      OperationQueue.Push(new SlidingSymbolOperation(this, spin.Spin.Result.PositionShifts));
    if (LastSpinResult.Spin.Result.MysteryReveal != null)
      OperationQueue.Push(new ShowMysteryReveal(this, LastSpinResult.Spin));
    // An anticipating basic feature is always revealed, then played when it hit or shown as lost
    // when it did not.
    if (LastSpinResult.Spin.Result.AnyBasicFeaturesAnticipating)
    {
      OperationQueue.Push(new ShowBasicFeatureOperation(this, LastSpinResult.Spin));
      if (LastSpinResult.Spin.Result.AnyBasicFeaturesHit)
        OperationQueue.Push(new PlayBasicFeatureOperation(this, LastSpinResult.Spin));
      else
        OperationQueue.Push(new LoseBasicFeatureOperation(this, LastSpinResult.Spin));
    }
    OperationQueue.Push(new ShowBreakChainOperation(this));
    OperationQueue.Push(new MissionOnSpinResultOperation(this, Root.Logic, spin.Spin, UserManager.Instance.User));
    OperationQueue.Push(new ShowRacingOperation(this));
    OperationQueue.Push(new ShowRacingReachedGoalOperation(this));
    OperationQueue.Push(new ShowLockedReelVFXOperation(this));
    // The reel animation is told whether this spin paid any credits.
    OperationQueue.Push(new ShowReelAnimationOperation(this, spin.Spin.GetCreditsAwarded() > 0));
    OperationQueue.Push(new ShowUnlockedMachinesToasterOperation(this, Root.UI));
    OperationQueue.Push(new ShowTicketsRewardedToasterOperation(this, Root.Logic, spin.Spin));
    OperationQueue.Push(new TrailProgressionOperation(this, true, null));
  }

  /// <summary>
  /// Hook for subclasses; SpinAllReelsOperation calls it for each reel that starts spinning.
  /// </summary>
  public virtual void OnReelSpin(SimpleReelView reelView)
  {
  }

  /// <summary>
  /// Hook for subclasses; subscribed to every reel's stop event during BuildSpinAndStopQueue.
  /// </summary>
  public virtual void OnReelStopped(SimpleReelView reelView)
  {
  }

  /// <summary>
  /// Queues one deferred step that records the bet with the machine event manager, awards any event
  /// resource won and then makes a bonus attempt; it runs when the queue reaches it, not while
  /// building.
  /// </summary>
  private void SetupMachineEventManager(FeatureActionResult spin)
  {
    OperationQueue.Push(new LambdaOperation((Action) (() =>
    {
      string name = spin.PrimaryMachine.Config.Name;
      MachineEventManager.Instance.AttemptBet(name, spin.Spin.BetAmount);
      GenericMachineEventWinning machineEventResourceWinning = MachineEventManager.Instance.GetMachineEventResourceWinning(spin.PrimaryMachine.Config.Name, spin.Spin.BetAmount, new System.Random());
      // A resource winning is added to the user's resources and reported as a spin win before the
      // bonus attempt, which is made whether or not anything was won.
      if (machineEventResourceWinning != null)
      {
        UserManager.Instance.User.UpdateResource(new Resource()
        {
          Name = machineEventResourceWinning.Payout.RewardType,
          Count = machineEventResourceWinning.Payout.Amount
        });
        MachineEventManager.Instance.SpinWin(spin.PrimaryMachine.Config.Name, null, true);
      }
      MachineEventManager.Instance.TriggerBonusAttempt(name, null);
    })));
  }

  /// <summary>
  /// Ways-pay machines are never multi-line; otherwise more than one payline is needed, so a
  /// 20-line machine gives true and a single-line one gives false.
  /// </summary>
  public bool IsMultiLine()
  {
    return !Machine.Config.WaysPay && Machine.Config.Paylines.Count > 1;
  }

  /// <summary>
  /// Assembles the whole spin in queue order: pre-spin, machine events, spin and stop, post-spin
  /// features, jackpots, the win presentation or locked-reel handling, then either a machine
  /// transition or retrigger, respin and replay handling, and finally bet-button, autospin,
  /// mission, music and post-win steps.
  /// </summary>
  protected virtual void BuildQueue(FeatureActionResult spin, bool forceTransition = false)
  {
    PreSpinFeatureOperationQueue(spin);
    SetupMachineEventManager(spin);
    BuildSpinAndStopQueue(spin);
    PostSpinFeatureOperationQueue(spin);

    WinningProgressiveJackpot jackpotWin = null;
    List<Engine.Winning> ScalingProgWinnings = new List<Winning>();
    // The three checks are independent, so one winning can enter more than one branch; with
    // several progressive jackpot winnings, jackpotWin ends up as the last one.
    foreach (Engine.Winning winning in LastSpinResult.Spin.Result.Winnings)
    {
      if ((winning as WinningProgressiveJackpot) != null)
      {
        jackpotWin = winning as WinningProgressiveJackpot;
        StatsManager.Instance.LogEvent("ProgressiveJackpotWin", new Dictionary<string, object>()
        {
          {
            "JackpotTier",
            jackpotWin.JackPotTier
          },
          {
            "Machine",
            Root.GetMachineName()
          },
          {
            "Amount",
            jackpotWin.Payout.Amount
          }
        });
        BuildJackpotWinQueue(jackpotWin);
      }
      if ((winning as WinningJackpot) != null)
      {
        BuildMultiScatterJackpotWinQueue(spin);
      }
      if (winning.Payout.RewardType == "Progressive")
      {
        ScalingProgWinnings.Add(winning);
      }
    }

    // True when at least one "Progressive" reward was found; it changes the big win display and
    // adds the resume step near the end.
    bool IsScalingProgWin = false;
    foreach (Engine.Winning progWin in ScalingProgWinnings)
    {
      BuildScalingProgWinQueue(progWin, LastSpinResult.Spin.Result);
      IsScalingProgWin = true;
    }

    bool multiLine = (Machine.Config.WaysPay ? false : Machine.Config.Paylines.Count > 1);
    double replayCount = spin.Spin.Result.ReplayCount;
    // Built even when it is never queued, because its ShouldShow decides which win branch runs
    // below.
    ShowBigWinOperation showBigWinOperation = new ShowBigWinOperation(this, jackpotWin, new double?(), IsScalingProgWin, SkippableBigWins);
    RandomWildMultiplierFeatureView multiplierView = this.gameObject.GetComponent<RandomWildMultiplierFeatureView>();
    RandomWildMultiplierDisplayMechanic rwMultiMech = null;
    List<RandomWildSymbolMultiplierDisplayMechanic> rwsMultiMech = new List<RandomWildSymbolMultiplierDisplayMechanic>();
    // A symbol-multiplier view collects every matching mechanic and leaves rwMultiMech null; any
    // other view, or none, uses the first plain multiplier mechanic.
    if (multiplierView is RandomWildSymbolMultiplierFeatureView)
    {
      for (int d = 0; d < spin.Spin.Result.DisplayMechanics.Count; d++)
      {
        if (spin.Spin.Result.DisplayMechanics[d] is RandomWildSymbolMultiplierDisplayMechanic)
          rwsMultiMech.Add(spin.Spin.Result.DisplayMechanics[d] as RandomWildSymbolMultiplierDisplayMechanic);
      }
    }
    else
      rwMultiMech = spin.Spin.Result.DisplayMechanics.FirstOrDefault(d => d is RandomWildMultiplierDisplayMechanic) as RandomWildMultiplierDisplayMechanic;
    ShowStandardWinOperation showStandardWinOperation = new ShowStandardWinOperation(this, jackpotWin);
    // Turbo mode turns off payline cycling and uses the shorter turbo cycle time; otherwise the
    // normal time captured in Start is restored.
    bool cycleLines = multiLine;
    LineCycleSeconds = LineCycleSecondsNormal;
    if (Root.IsTurboModeEnabled())
    {
      cycleLines = false;
      LineCycleSeconds = LineCycleSecondsTurbo;
    }

    // Locked reels replace the normal win presentation entirely with DoLockedReelOperations.
    if (LockedReelsFeature())
    {
      DoLockedReelOperations(multiLine);
    }
    else if ((showBigWinOperation.ShouldShow || showStandardWinOperation.ShouldShow) && replayCount < 1.0)
    {
      // winPauseSeconds is the hold after the credit tally, and seconds2 the win animation length
      // handed to ShowWinsOperation.
      float winPauseSeconds = 0.0f;
      float seconds2 = 0.0f;
      // Paylines are shown first and cannot be skipped.
      OperationQueue.Push(new ShowPaylinesOperation(this, Machine.Config.Paylines, AutoCompletePaylineAnimations)
      {
        CycleLines = cycleLines,
        CycleTimeSeconds = LineCycleSeconds,
        WaitSeconds = LineCycleSeconds,
        Skippable = false
      });
      // When a basic feature hit, neither the big nor the standard win operation is queued here.
      if (!LastSpinResult.Spin.Result.AnyBasicFeaturesHit)
      {
        if (showBigWinOperation.ShouldShow)
        {
          OperationQueue.Push(showBigWinOperation);
          seconds2 = showBigWinOperation.AnimationDuration;
          // With a jackpot the tally excludes the jackpot amount, which BuildJackpotWinQueue shows
          // separately; 5000 awarded with a 4000 jackpot tallies 1000 here.
          if (jackpotWin != null)
          {
            OperationQueue.Append(new ShowWinsOperation(this, seconds2, LastSpinResult.Spin.GetCreditsAwarded() - jackpotWin.Payout.Amount, spin.IsPrimaryMachine, false, true));
          }
          else if (CheckIfRandomWildMultiplierIsActive(multiplierView, rwMultiMech, rwsMultiMech))
          {
            OperationQueue.Push(new WaitOperation(multiplierView.StartDelay + multiplierView.EndDelay));
            OperationQueue.Append(new ShowWinsOperation(this, 2, 0.0, false, false, true));
          }
          else if (UXData != null && UXData.VariableWinSpeed)
          {
            // Compares the win multiple with the mega-win threshold: 2500 awarded on a 50 bet is a
            // multiple of 50.
            if (LastSpinResult.Spin.GetCreditsAwarded() / LastSpinResult.Spin.BetAmount >= Machine.Config.MegaWinThreshold)
            {
              float winTallySecondsForMultiplier = BaseMachineSpecificUI.GetRollupSecondsForMultiplier(LastSpinResult.Spin.GetCreditsAwarded() / LastSpinResult.Spin.BetAmount, Machine.Config, true);
              // A zero rollup time falls back to 60% of the big win animation, so a 5-second
              // animation gives 3 seconds, plus any start delay set on the animation prefab's
              // credit target.
              if (winTallySecondsForMultiplier == 0.0)
              {
                winTallySecondsForMultiplier = showBigWinOperation.AnimationDuration * 0.6f;
              }

              if (showBigWinOperation.AnimationToUse != null && showBigWinOperation.AnimationToUse.Prefab != null)
              {
                var rollupTarget = showBigWinOperation.AnimationToUse.Prefab.GetComponent<CreditAmountTarget>();
                if (rollupTarget != null)
                {
                  winTallySecondsForMultiplier += rollupTarget.StartRollupDelay;
                }
              }
              OperationQueue.Append(new ShowWinsOperation(this, winTallySecondsForMultiplier, 0.0, spin.IsPrimaryMachine, false, true));
            }
            else if (IsSecondaryMachine() || IsInOldRespin(true))
              OperationQueue.Append(new ShowWinsOperation(this, seconds2, 0.0, false, true, true));
            else
              OperationQueue.Append(new ShowWinsOperation(this, seconds2, 0.0, spin.IsPrimaryMachine, true, true));
          }
          else if (IsSecondaryMachine() || IsInOldRespin(true))
            OperationQueue.Append(new ShowWinsOperation(this, seconds2, 0.0, false, true, true));
          else
            OperationQueue.Append(new ShowWinsOperation(this, seconds2, 0.0, spin.IsPrimaryMachine, true, true));
          // The UX big-win pause applies only when it is positive.
          if (UXData != null && UXData.SpinBigWinPause > 0)
            winPauseSeconds = UXData.SpinBigWinPause;
        }
        else if (showStandardWinOperation.ShouldShow)
        {
          // When the spin changes machine and SkipWinAnimationBetweenMachines is set, the standard
          // win animation is left out and seconds2 stays zero.
          if (spin.ChangedMachine != null)
          {
            if (!SkipWinAnimationBetweenMachines)
            {
              OperationQueue.Push(showStandardWinOperation);
              seconds2 = showStandardWinOperation.DurationSeconds;
            }
          }
          else
          {
            OperationQueue.Push(showStandardWinOperation);
            seconds2 = showStandardWinOperation.DurationSeconds;
          }

          if (CheckIfRandomWildMultiplierIsActive(multiplierView, rwMultiMech, rwsMultiMech))
          {
            OperationQueue.Push(new WaitOperation(multiplierView.StartDelay + multiplierView.EndDelay));
            OperationQueue.Append(new ShowWinsOperation(this, 2, 0.0, false, false, false));
          }
          else if (IsSecondaryMachine() || IsInOldRespin(true))
            OperationQueue.Append(new ShowWinsOperation(this, 0.0f, 0.0, false, false, false));
          else
            OperationQueue.Append(new ShowWinsOperation(this, 0.0f, 0.0, true, false, false));
          if (UXData != null && UXData.SpinStandardWinPause > 0)
            winPauseSeconds = UXData.SpinStandardWinPause;
          // The five-of-a-kind toaster follows every standard win.
          OperationQueue.Append(new ShowFiveOfAKindToasterOperation(this));
        }
      }
      // The root's extra pause is added on top of whichever pause was chosen above.
      if ((double) Root.AdditionalWinPauseTime > 0.0)
        winPauseSeconds += Root.AdditionalWinPauseTime;
      // The symbol-multiplier list is used when it has entries; otherwise the single mechanic is
      // passed, even when it is null.
      if (rwsMultiMech != null && rwsMultiMech.Count > 0)
        OperationQueue.Append(new ShowRandomWildMultiplierOperation(this, rwsMultiMech, LastSpinResult.Spin));
      else
        OperationQueue.Append(new ShowRandomWildMultiplierOperation(this, rwMultiMech));

      // Without a machine-specific win animation, credits are tallied, held for winPauseSeconds
      // and then completed; otherwise the machine UI queues its own steps with the same pause.
      if (!Root.UI.CurrentSlotMachineUI.HasSpecificWinAnimation())
      {
        OperationQueue.Append(new ShowCreditsOperation(this));
        OperationQueue.Push(new WaitOperation(winPauseSeconds));
        OperationQueue.Push(new CompleteCreditsOperation(this));
        OperationQueue.Push(new CompleteWinsOperation(this));
      }
      else
      {
        Root.UI.CurrentSlotMachineUI.AddWinAnimationToQueue(this, OperationQueue, winPauseSeconds);
      }
    }
    else if (UXData != null && UXData.SpinLossPause > 0)
      OperationQueue.Append(new WaitOperation(UXData.SpinLossPause));

    // enteringBonus is true whenever ChangedMachine is not the primary machine, so moving to any
    // secondary machine goes through TransitionIntoSecondaryMachine.
    if (spin.ChangedMachine != null || forceTransition)
    {
      bool enteringBonus = spin.ChangedMachine != spin.PrimaryMachine;
      if (enteringBonus)
        OperationQueue.Push(new PlayBonusWinAudioOperation(BonusWinAudio));
      // Returning to the primary machine with nothing shown still queues a zero-length win
      // display.
      if (!showBigWinOperation.ShouldShow && !showStandardWinOperation.ShouldShow && spin.ChangedMachine == spin.PrimaryMachine)
        OperationQueue.Push(new ShowWinsOperation(this, 0.0f, 0.0, true, false, false));
      if (!showBigWinOperation.ShouldShow && !showStandardWinOperation.ShouldShow)
      {
        // A move into a bonus-type machine shows paylines once for one second and runs them in the
        // foreground; any other target cycles them with a three-second wait.
        if (spin.ChangedMachine != null && spin.ChangedMachine.GetMachineIdentifier() == MachineConfig.MACHINE_TYPE_BONUS)
          OperationQueue.Push(new ShowPaylinesOperation(this, Machine.Config.Paylines, AutoCompletePaylineAnimations)
          {
            RunInBackground = false,
            WaitSeconds = 1f,
            Skippable = true,
            ShowPaylineAnimations = ShowPaylineAnimations
          });
        else
          OperationQueue.Append(new ShowPaylinesOperation(this, Machine.Config.Paylines, AutoCompletePaylineAnimations)
          {
            CycleLines = cycleLines,
            CycleTimeSeconds = LineCycleSeconds,
            WaitSeconds = 3f,
            Skippable = true,
            ShowPaylineAnimations = ShowPaylineAnimations
          });
      }
      // Wild burst and mega symbol effects are cleared before the transition starts.
      OperationQueue.Push(new ClearWildBurstVFXInstanceOperation(this));
      OperationQueue.Push(new ClearMegaSymbolVFXInstanceOperation(this));
      if (enteringBonus)
        TransitionIntoSecondaryMachine(spin);
      else
        TransitionInToPrimaryMachine(spin);
    }
    else
    {
      // Retrigger count is non-zero only on machines that do not bet credits; it is stored as the
      // "RetriggerAmount" resource before the retrigger transition runs.
      double retriggerCount = GetRetriggerCount();
      if (retriggerCount > 0.0)
      {
        UserManager.Instance.User.SetResource("RetriggerAmount", retriggerCount);
        OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("Retrigger" + Machine.GetMachineIdentifier(), true), null, false));
      }
      if (UserManager.Instance.User.BuffManager.GetLockedReels(Machine.Config.Name).Length > 0)
        OperationQueue.Push(new ShowRespinOperation(this));
      // Each replay runs a full spin-and-stop cycle, so a replay count of 2 queues two cycles.
      // OnRewindReelStopped is attached first so winners are re-highlighted as reels stop, and the
      // last lambda detaches it.
      if (replayCount >= 1.0)
      {
        OperationQueue.Push(new ShowReplayWinOperation(this, true, Convert.ToInt32(replayCount)));
        OperationQueue.Push(new ShowBetButtonStateOperation(this, false));
        OperationQueue.Push(new LambdaOperation((Action)(() =>
        {
          for (int index = 0; index < Reels.Count; index++)
            Reels[index].OnReelStopped += OnRewindReelStopped;
        })));
        for (int index = 0; (double) index < replayCount; ++index)
        {
          OperationQueue.Push(new SetSpinButtonStateOperation(this, null, string.Empty, false));
          OperationQueue.Push(new ShowReplayOperation(this, false));
          OperationQueue.Push(new WaitOperation(1.5f));
          OperationQueue.Push(new ShowReplayOperation(this));
          OperationQueue.Push(new SetSpinButtonStateOperation(this, null, string.Empty, true));
          OperationQueue.Push(new SpinAllReelsOperation(this, SpinReelsSpeed, SpinAcceleration, SpinDelayBetweenReels) { DisableSound = !spin.IsPrimaryMachine });
          OperationQueue.Push(new WaitOperation(Machine.Config.SpinTimeBeforeFirstStop));
          if (HasConcurrentScatters())
            OperationQueue.Push(new StopAllReelsWithScattersOperation(this, Machine.Config.SpinTimeBetweenEachStop) { StopCurve = ReelStopCurve, OnReelsStopped = OnReelsStopped });
          else
            OperationQueue.Push(new StopAllReelsOperation(this, Machine.Config.SpinTimeBetweenEachStop) { StopCurve = ReelStopCurve, OnReelsStopped = OnReelsStopped });
          OperationQueue.Push(new ShowReplayWinOperation(this, true, Convert.ToInt32(replayCount)));
          OperationQueue.Push(new WaitOperation(1f));
        }
        if (showBigWinOperation.ShouldShow)
          OperationQueue.Push(showBigWinOperation);
        OperationQueue.Push(new ShowCreditsOperation(this));
        OperationQueue.Append(new ShowPaylinesOperation(this, Machine.Config.Paylines, AutoCompletePaylineAnimations)
        {
          CycleLines = cycleLines,
          CycleTimeSeconds = LineCycleSeconds,
          Skippable = true,
          ShowPaylineAnimations = ShowPaylineAnimations
        });
        OperationQueue.Push(new ShowBetButtonStateOperation(this, true));
        OperationQueue.Push(new CompleteCreditsOperation(this));
        OperationQueue.Push(new CompleteWinsOperation(this));
        OperationQueue.Push(new LambdaOperation((Action) (() =>
        {
          for (int i = 0; i < Reels.Count; i++)
            Reels[i].OnReelStopped -= OnRewindReelStopped;
        })));
      }
      // The level-up check is made while building, and the operation is queued only if it should
      // show at that point.
      if (spin.IsPrimaryMachine)
      {
        ShowLevelUpOperation operation = new ShowLevelUpOperation(this);
        if (operation.ShouldShow)
          OperationQueue.Push(operation);
      }
      // Free play, challenge, special offer and rate-app checks run only on a non-secondary
      // machine with no locked reels.
      if (!IsSecondaryMachine() && UserManager.Instance.User.BuffManager.GetLockedReels(Machine.Config.Name, Machine.Config.MachineType).Length <= 0)
      {
        OperationQueue.Push(new FreePlayOnSpinResultOperation(this, spin.Spin, UserManager.Instance.User));
        OperationQueue.Push(new ChallengeOnSpinResultOperation(this, spin.Spin, UserManager.Instance.User));
        OperationQueue.Push(new SpecialOfferOnSpinResultOperation(this, UserManager.Instance.User));
        OperationQueue.Push(new RateAppOnSpinResultOperation(this, UserManager.Instance.User));
      }
    }
    // For old-style respin patterns the bet button is enabled, then disabled again while locked
    // reels remain, and re-enabled on the last locked spin; the buff check is made while building
    // the queue.
    if (Machine.Config.StickyPattern == "MultiStickyRespin" || Machine.Config.StickyPattern == "ReelRespin")
    {
      OperationQueue.Push(new ShowBetButtonStateOperation(this, true));
      LockedReelBuff[] lockedReels = UserManager.Instance.User.BuffManager.GetLockedReels(Machine.Config.Name, Machine.Config.MachineType);
      if (lockedReels.Length > 0)
      {
        OperationQueue.Push(new ShowBetButtonStateOperation(this, false));
        if (spin.Spin.Result.IsLockedReelsLastSpin)
          OperationQueue.Push(new ShowBetButtonStateOperation(this, true));
      }
    }
    OperationQueue.Push(new LambdaOperation((Action) (() => RTTournamentManager.Instance.TryPostResults(spin.Spin))));
    // Runs after everything above: autospin restarts when a classic UI spin button is still
    // Spinning or SpinToStop, and stops when a blocking dialog is open and the spin won no "Bonus"
    // resource.
    OperationQueue.Push(new LambdaOperation((Action) (() =>
    {
      if (Root.UI.CurrentSlotMachineUI is ClassicMachineSpecificUI)
      {
        ClassicMachineSpecificUI machineSpecificUi = (ClassicMachineSpecificUI) Root.UI.CurrentSlotMachineUI;
        if (machineSpecificUi.SpinImageButton != null && (machineSpecificUi.SpinImageButton.State == ClassicMachineSpecificUI.EnumButtonStates.Spinning || machineSpecificUi.SpinImageButton.State == ClassicMachineSpecificUI.EnumButtonStates.SpinToStop))
          Root.StartAutospin();
      }
      foreach (DialogView currentDialog in Root.UI.DialogManager.GetCurrentDialogs())
      {
        if (currentDialog.blockingDialog)
        {
          List<Resource> list = LastSpinResult.Spin.AllWinnings();
          if (list.FirstOrDefault(win => win.Name == "Bonus") == null)
            Root.StopAutospin();
        }
      }
    })));
    OperationQueue.Push(new MissionOnCompletionOperation(this, Root.Logic, UserManager.Instance.User));
    OperationQueue.Push(new FadeOutCurrentMachineMusicOperation(this));
    if (IsScalingProgWin)
      OperationQueue.Push(new ResumeScalingProgressiveWinOperation(this));
    BuildPostWinQueue(spin);
  }

  /// <summary>
  /// Returns false when there is no view or no mechanic; otherwise it uses the single mechanic if
  /// given, else the first list entry's IsActiveInSpin.
  /// </summary>
  public bool CheckIfRandomWildMultiplierIsActive(RandomWildMultiplierFeatureView view, RandomWildMultiplierDisplayMechanic mech, List<RandomWildSymbolMultiplierDisplayMechanic> mechs)
  {
    if ((UnityEngine.Object) view == (UnityEngine.Object) null)
      return false;
    if (mech == null)
    {
      if (mechs == null)
        return false;
      if (mechs.Count <= 0)
        return false;
    }
    if (mech != null)
      return mech.IsActiveInSpin;
    return mechs.Count > 0 && ((RandomWildMultiplierDisplayMechanic) mechs[0]).IsActiveInSpin;
  }

  private bool IsOldRespinTech()
  {
    return this.Machine.Config.StickyPattern == "MultiStickyRespin" || this.Machine.Config.StickyPattern == "ReelRespin";
  }

  /// <summary>
  /// True while old-style locked reels remain; with includeLastSpin false the final locked spin is
  /// excluded, which is how IsBlockingUIActions uses it.
  /// </summary>
  private bool IsInOldRespin(bool includeLastSpin = true)
  {
    if (this.IsOldRespinTech())
    {
      LockedReelBuff[] lockedReels = UserManager.Instance.User.BuffManager.GetLockedReels(this.Machine.Config.Name, this.Machine.Config.MachineType);
      if (lockedReels.Length > 0)
      {
        if (includeLastSpin)
          return true;
        return !this.LastSpinResult.Spin.Result.IsLockedReelsLastSpin;
      }
    }
    return false;
  }

  /// <summary>
  /// True when any buff has used more than one turn: with TotalTurns 3, TurnsRemaining 2 gives
  /// false and 1 gives true.
  /// </summary>
  private bool IsInOldRespinAfterFirstSpin()
  {
    if (!this.IsOldRespinTech())
      return false;
    return ((IEnumerable<LockedReelBuff>) UserManager.Instance.User.BuffManager.GetLockedReels(this.Machine.Config.Name, this.Machine.Config.MachineType)).Any<LockedReelBuff>((Func<LockedReelBuff, bool>) (b => b.TurnsRemaining < b.TotalTurns - 1));
  }

  /// <summary>
  /// Resets FeatureTotal, records the bonus entry, and queues a bet-button lock, win-amount resets,
  /// the "Enter" transition for the target's submachine name (or "Progressive" for a progressive
  /// view) and the current music.
  /// </summary>
  private void TransitionIntoSecondaryMachine(FeatureActionResult spin)
  {
    FeatureTotal = 0.0;
    TrackEnterBonus(spin.ChangedMachine);
    string str = spin.ChangedMachine.GetSubmachineName();
    SimpleMachineFeature machineViewForMachine = this.Root.GetMachineViewForMachine(spin.ChangedMachine);
    if ((UnityEngine.Object) machineViewForMachine != (UnityEngine.Object) null && machineViewForMachine.IsProgressive)
      str = "Progressive";
    if (spin.ChangedMachine.GetBetResourceName().ToLower() != "credits")
      KeepWinDisplayBetweenMultipleMachines = true;
    OperationQueue.Push(new ShowBetButtonStateOperation(this, false));
    if (!KeepWinDisplayBetweenMultipleMachines)
      OperationQueue.Push(new ResetWinAmountOperation(this));

    // The minimal reset runs whether or not the full win display is kept.
    OperationQueue.Push(new ResetWinAmountMinimalOpeartion(this));

    OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("Enter" + str, true), null, false));
    OperationQueue.Push(new ChangeMusicOperation(this, spin.CurrentView.GetCurrentMusic(), 3f, spin.CurrentView.GetCurrentMusicMixer(), true));
  }

  /// <summary>
  /// FeatureTotal is paid through FinalizeExitBonus before it is cleared, so the order of these two
  /// lines matters.
  /// </summary>
  private void TransitionInToPrimaryMachine(FeatureActionResult spin)
  {
    FinalizeExitBonus(FeatureTotal, false);
    Root.UI.UnsetAutoSpin();
    FeatureTotal = 0.0;
    string SlotName = spin.PreviousMachine.GetSubmachineName();

    SimpleMachineFeature machineViewForMachine = Root.GetMachineViewForMachine(spin.PreviousMachine);
    if ((UnityEngine.Object) machineViewForMachine != (UnityEngine.Object) null && machineViewForMachine.IsProgressive)
    {
      SlotName = "Progressive";
    }

    // While the user has the "FeatureSpinLocked" flag, the queue waits for the stored delay and
    // then clears both the flag and the delay resource.
    if (UserManager.Instance.User.HasFlag("FeatureSpinLocked"))
    {
      OperationQueue.Push(new WaitOperation((float)UserManager.Instance.User.GetResource("TransitionSpinLockDelay").Count));
      OperationQueue.Push(new LambdaOperation((() =>
      {
        UserManager.Instance.User.UnsetFlag("FeatureSpinLocked");
        UserManager.Instance.User.SetResource("TransitionSpinLockDelay", 0);
      })));
    }

    OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("Exit" + SlotName, true), this, true));
    OperationQueue.Push(new ClearStickyWildOperation(this));
    if (PlayMusicWhenTransitionInto)
      OperationQueue.Push(new ChangeMusicOperation(this, spin.CurrentView.GetCurrentMusic(), 3f, spin.CurrentView.GetCurrentMusicMixer(), true));
    OperationQueue.Push(new SetSpinButtonStateOperation(this, null, "0", true));
    OperationQueue.Push(new ShowBetButtonStateOperation(this, true));
    OperationQueue.Push(new ShowLevelUpOperation(this));
    // Mission completion is checked against the root's main machine view, not this view.
    OperationQueue.Push(new MissionOnCompletionOperation(Root.MainMachineView, Root.Logic, UserManager.Instance.User));
  }

  /// <summary>
  /// Subscribed only during replays, so each stopped reel refreshes the winner highlighting.
  /// </summary>
  private void OnRewindReelStopped(SimpleReelView reelView)
  {
    UpdateWinningHighlight();
  }

  /// <summary>
  /// Reel and row indexes below zero, or a reel index past the last reel, give null; a row past the
  /// reel's end is left to GetSymbolAtIndex.
  /// </summary>
  public Symbol GetSymbol(int x, int y)
  {
    if (x < 0 || x >= Reels.Count)
      return (Symbol) null;
    if (y < 0)
      return (Symbol) null;
    SimpleSymbol symbolAtIndex = Reels[x].GetSymbolAtIndex(y);
    if ((UnityEngine.Object) symbolAtIndex == (UnityEngine.Object) null)
      return (Symbol) null;
    return symbolAtIndex.Symbol;
  }

  /// <summary>
  /// The mask needs one column per reel or nothing is visited. A column shorter than the visible
  /// row count logs an error and stops that reel, and the callback only gets true cells that hold a
  /// symbol view.
  /// </summary>
  public void MaskSymbols(MachineMask mask, Action<SimpleSymbol> callback)
  {
    if (mask.Count != Reels.Count)
    {
      Debug.LogError(string.Format("MachineMask reel count does not match the config. Mask has {0} Config has {1}", mask.Count, Reels.Count));
      return;
    }
    for (int reelIndex = 0; reelIndex < Reels.Count; ++reelIndex)
    {
      for (int rowIndex = 0; rowIndex < Machine.Config.VisibleSymbolsPerReel; ++rowIndex)
      {
        if (rowIndex >= mask[reelIndex].Count)
        {
          Debug.LogError(string.Format("Failed to set Symbol Mask on reel index {0} for visible index {1}", reelIndex, rowIndex));
          break;
        }
        if (mask[reelIndex][rowIndex])
        {
          SimpleSymbol symbolAtIndex = Reels[reelIndex].GetSymbolAtIndex(rowIndex);
          if (callback != null && (UnityEngine.Object) symbolAtIndex != (UnityEngine.Object) null)
            callback(symbolAtIndex);
        }
      }
    }
  }

  /// <summary>
  /// Passed to the stop operations; on the first stop with respins left it forces autospin, hides
  /// the basic feature UI and opens the counter dialog.
  /// </summary>
  protected virtual void OnReelsStopped()
  {
    if (IsRespinMachine() && RespinsRemaining() > 0 && !IsShowingRespinCounter)
    {
      Root.EnableForceAutospin();
      HideBasicFeatureUI();
      OpenRespinsDialog(RespinsRemaining());
    }
    if (OnSpinStoppedReceiver == null)
      return;
    OnSpinStoppedReceiver(LastSpinResult.Spin);
  }

  /// <summary>
  /// Every jackpot step shares the same drain time. Credits are shown from the balance without the
  /// non-jackpot part: 10000 credits with 5000 awarded and a 4000 jackpot gives 9000. The tier is
  /// reset last.
  /// </summary>
  private void BuildJackpotWinQueue(WinningProgressiveJackpot jackpotWin)
  {
    OperationQueue.Push(new ShowProgressiveJackpotWinDialogOperation(this));
    OperationQueue.Push(new DrainJackpotOperation(this, ProgressiveJackpotMachineGUI.JACKPOT_DRAIN_TIME));
    OperationQueue.Append(new ShowWinsOperation(this, ProgressiveJackpotMachineGUI.JACKPOT_DRAIN_TIME, jackpotWin.Payout.Amount, false, true));
    OperationQueue.Append(new ShowCreditsOperation(this, ProgressiveJackpotMachineGUI.JACKPOT_DRAIN_TIME, UserManager.Instance.User.Credits - (LastSpinResult.Spin.GetCreditsAwarded() - jackpotWin.Payout.Amount)));
    OperationQueue.Append(new ShowProgressiveJackpotWinOperation(this, jackpotWin.JackPotTier, ProgressiveJackpotMachineGUI.JACKPOT_DRAIN_TIME));
    OperationQueue.Push(new CompleteCreditsOperation(this));
    OperationQueue.Push(new CompleteWinsOperation(this));
    OperationQueue.Push(new ResetProgressiveJackpotOperation(this, jackpotWin.JackPotTier));
  }

  /// <summary>
  /// Needs the config, the spin's multi-scatter result and a scene-wide feature view; if any is
  /// missing it only logs a warning.
  /// </summary>
  private void BuildMultiScatterJackpotWinQueue(FeatureActionResult spin)
  {
    MultiScatterJackpotConfig multiScatterJackpotConfig = (MultiScatterJackpotConfig) Machine.Config.GetMultiScatterJackpotConfigForMachine(Machine.Config.Name);
    MultiScatterJackpotResult multiscatterJackpotResult = spin.Spin.Result.MultiScatterJackpotResult;
    MultiScatterJackpotFeatureView featureView = FindObjectOfType<MultiScatterJackpotFeatureView>();
    if (multiScatterJackpotConfig != null && multiscatterJackpotResult != null && featureView != null)
    {
      OperationQueue.Push(new ShowMultiScatterJackpotWinOperation(this, featureView, multiscatterJackpotResult, multiScatterJackpotConfig));
    }
    else
    {
      Debug.LogWarning("One or more of these are null\n 1)multiScatterJackpotConfig: " + multiScatterJackpotConfig + " 2)multiScatterJackpotResult: " + multiscatterJackpotResult + " 3)multiScatterJackpotView: " + featureView);
    }
  }


  /// <summary>
  /// The award step comes before the display step; ResumeScalingProgressiveWinOperation is queued
  /// later in BuildQueue.
  /// </summary>
  private void BuildScalingProgWinQueue(Winning winning, SpinResult result)
  {
    OperationQueue.Push(new AwardScalingProgressiveWinOperation(this, winning.Payout.Amount, result));
    OperationQueue.Push(new ShowScalingProgressiveWinOperation(this));
  }

  /// <summary>
  /// Respins with the counter dialog apply only to the ReelRespin pattern with the counter enabled.
  /// </summary>
  private bool IsRespinMachine()
  {
    return Machine.Config.StickyPattern == "ReelRespin" && Machine.Config.ShowRespinCounter;
  }

  /// <summary>
  /// Returns the TurnsRemaining of the last buff in the array, or 0 with no buffs; buffs with 3 and
  /// 5 turns left give 5.
  /// </summary>
  private int RespinsRemaining()
  {
    int num = 0;
    LockedReelBuff[] lockedReels = UserManager.Instance.User.BuffManager.GetLockedReels(Machine.Config.Name, Machine.Config.MachineType);
    if (lockedReels.Length > 0)
    {
      foreach (LockedReelBuff lockedReelBuff in lockedReels)
        num = lockedReelBuff.TurnsRemaining;
    }
    return num;
  }

  private void OpenRespinsDialog(int respinsRemaining)
  {
    IsShowingRespinCounter = true;
    // The dialog is created from the "DialogPrefabs/" path and given the starting count.
    RespinCounterDialog = Root.UI.DialogManager.CreateDialog<RespinCounterDialog>("RespinCounterDialog", "DialogPrefabs/");
    RespinCounterDialog.Init(respinsRemaining);
  }

  private void UpdateRespinDialog()
  {
    if (RespinCounterDialog != null)
      RespinCounterDialog.SetCounterText(RespinsRemaining());
  }

  private void CloseRespinsDialog()
  {
    IsShowingRespinCounter = false;
    if (RespinCounterDialog == null)
      return;
    RespinCounterDialog.Close();
  }

  private void ShowBasicFeatureUI()
  {
    BasicFeatureUI basicFeatureUi = Root.UI.CurrentSlotMachineUI.BasicFeatureUI;
    if (basicFeatureUi == null)
      return;
    basicFeatureUi.gameObject.SetActive(true);
    basicFeatureUi.Reset();
  }

  private void HideBasicFeatureUI()
  {
    BasicFeatureUI basicFeatureUi = Root.UI.CurrentSlotMachineUI.BasicFeatureUI;
    if (basicFeatureUi == null)
      return;
    basicFeatureUi.gameObject.SetActive(false);
  }

  /// <summary>
  /// Coroutine used by DoSpin to bring back the basic feature UI once the respin dialog has closed.
  /// </summary>
  private IEnumerator CoShowBasicFeatureUIAfterDelay(float delaySeconds)
  {
    yield return new WaitForSeconds(delaySeconds);
    ShowBasicFeatureUI();
  }

  /// <summary>
  /// A reel count mismatch logs an error and leaves every reel uninitialized.
  /// </summary>
  protected virtual void SetupReels()
  {
    SlotConfig config = Machine.Config;
    if (config.ReelCount != Reels.Count)
    {
      Debug.LogError(string.Format("Reel Config has {0} reels defined but machine prefab has {1}", config.ReelCount, Reels.Count));
    }
    else
    {
      int visibleSymbolHeight = config.VisibleSymbolsPerReel;
      if (VisibleSymbolOverride > 0)
        visibleSymbolHeight = VisibleSymbolOverride;

      //reset the start position if the player has played this machine in this current session
      if (UserManager.Instance.MachinesPlayedThisSession.Contains(config.Name) || string.IsNullOrEmpty(config.ReelStartPositions))
      {
        for (int reelIndex = 0; reelIndex < config.ReelCount; ++reelIndex)
        {
          Reels[reelIndex].Init(config.Layout[reelIndex], visibleSymbolHeight, reelIndex, config, SymbolSortOrderOverride);
          //pick a mostly-random position to get the symbols on the reels
          Reels[reelIndex].SetPosition(UnityEngine.Random.Range(0, Reels[reelIndex].ReelSymbols.Count - 1));
        }
      }
      else
      {
        string targetPostion = string.Empty;
        //we don't have a record that the player has played this machine this session, so determine what the reel positions should be

        //get the appropriate machine reel start positions to use
        string targetExperiment = Util.GetMachineExperimentName(config.Name);
        int expBucket = UserManager.Instance.GetExperiment(targetExperiment);

        // Sets are separated by ':' and must number MachineVariants when there is more than one
        // variant; the experiment bucket picks the set, and a bucket past the end uses the first.
        // With "13,6,13:1,1,1", bucket 1 gives "1,1,1" and bucket 4 gives "13,6,13".
        string[] reelStartPositionSets = config.ReelStartPositions.Split(':');
        if (reelStartPositionSets.Length != config.MachineVariants && config.MachineVariants > 1)
        {
          throw new Exception("ReelStartPositions need more positions to match the number of ReelLayouts; they should be the same number as MachineVariants, using a colen as the deliminator.  For example, the ReelStartPositions in Machine tab of a machine config file with 3 variants can be: 13,6,13:1,1,1:2,2,2");
        }

        if (expBucket > reelStartPositionSets.Length - 1)
        {
          targetPostion = reelStartPositionSets[0];
        }
        else
        {
          targetPostion = reelStartPositionSets[expBucket];
        }

        //split the start positions

        string[] values;

        // A chosen set of one character or less falls back to splitting the whole
        // ReelStartPositions string by commas.
        if (targetPostion.Length > 1)
          values = targetPostion.Split(',');
        else
          values = config.ReelStartPositions.Split(',');

        // A count mismatch logs and returns before any reel is initialized.
        if (values.Length != config.ReelCount)
        {
          Debug.LogError(string.Format("Reel Config has {0} reels but starting symbols defines {1}. eg. {2}", config.ReelCount, values.Length, config.ReelStartPositions));
          return;
        }
        for (int reelIndex = 0; reelIndex < config.ReelCount; ++reelIndex)
        {
          SimpleReelView reel = Reels[reelIndex];
          reel.Init(config.Layout[reelIndex], visibleSymbolHeight, reelIndex, config, SymbolSortOrderOverride);
          // int.Parse throws on a non-numeric entry.
          int symbolToStopOn = int.Parse(values[reelIndex]);
          reel.SetPosition(symbolToStopOn);
        }
      }
    }
  }

  /// <summary>
  /// Creates a scaling progressive manager only when the config lists progressives and none is
  /// stored for this machine yet; an existing manager is kept as it is.
  /// </summary>
  private void SetupProgressives()
  {
    SlotConfig config = Machine.Config;
    if (config.ScalingProgressives.Count == 0)
      return;
    ScalingProgressiveManager progressiveManager = PersistedLogicManager.Instance.GetScalingProgManagerForMachine(config.Name);
    if (progressiveManager == null)
    {
      ScalingProgressiveManager scalingProgressiveManager = new ScalingProgressiveManager();
      foreach (Engine.ScalingProgressive scalingProgressive in config.ScalingProgressives)
      {
        ScalingProgressiveData progressiveData = new ScalingProgressiveData();
        progressiveData.ID = scalingProgressive.Level;
        progressiveData.IsScaling = scalingProgressive.Scalable;
        progressiveData.MinimumValue = scalingProgressive.ResetValue;
        progressiveData.MaximumValue = scalingProgressive.CapValue;
        progressiveData.MinimumTime = scalingProgressive.MinTime;
        progressiveData.MaximumTime = scalingProgressive.MaxTime;
        progressiveData.MinimumBet = scalingProgressive.MinBet;
        // One entry is added per configured level, each with the same fixed second argument.
        scalingProgressiveManager.AddProgressive(progressiveData, 1E+06f);
      }
      PersistedLogicManager.Instance.AddMachineScalingProgManager(config.Name, scalingProgressiveManager);
    }
  }

  /// <summary>
  /// Sums winnings named like the bet resource, ignoring case, so "FreeSpins" 3 and "freespins" 2
  /// give 5; a "Credits" bet resource or a missing config or result gives 0.
  /// </summary>
  private double GetRetriggerCount()
  {
    double num = 0.0;
    if (Machine.Config == null)
      return 0.0;
    if (Machine.Config.BetResource == "Credits")
      return 0.0;
    if (LastSpinResult == null)
      return 0.0;
    foreach (Resource resource in LastSpinResult.Spin.AllWinnings())
    {
      if (resource.Name.ToLower() == Machine.Config.BetResource.ToLower())
        num += resource.Count;
    }
    return num;
  }

  /// <summary>
  /// OnIdle is raised before the base handler runs.
  /// </summary>
  protected override void OnQueueEmpty()
  {
    if (OnIdle != null)
      OnIdle();
    base.OnQueueEmpty();
  }

  public void ShowHypeObjects(bool visible)
  {
    foreach (GameObject hypeObject in HypeObjects)
      hypeObject.SetActive(visible);
  }

  public virtual void OnShiftComplete(int reelIndex, int offset)
  {
  }

  /// <summary>
  /// Only line and scatter winnings contribute; a symbol on several lines is added once per line.
  /// </summary>
  public void FindWinningSymbolsWithPosition(List<Engine.Winning> winnings)
  {
    WinningSymbolsWithPosition = new List<SymbolWithPosition>();
    for (int winIndex = 0; winIndex < winnings.Count; winIndex++)
    {
      if (winnings[winIndex] is WinningLine)
      {
        var symbol = winnings[winIndex] as WinningLine;
        for (int index = 0; index < symbol.Symbols.Count; index++)
        {
          WinningSymbolsWithPosition.Add(symbol.Symbols[index]);
        }
      }
      else if (winnings[winIndex] is WinningScatter)
      {
        var symbol = winnings[winIndex] as WinningScatter;
        for (int index = 0; index < symbol.Symbols.Count; index++)
        {
          WinningSymbolsWithPosition.Add(symbol.Symbols[index]);
        }
      }
    }
  }

  /// <summary>
  /// A null view is ignored; each tween is kept in TintTweener so it can be stopped later.
  /// </summary>
  public void TintOverTime(SimpleSymbol view, Color color, float seconds)
  {
    if (view == null)
      return;
    TintTweener.Add(view.SetTintOverTime(color, seconds));
  }

  /// <summary>
  /// A visible symbol counts as winning when some winning entry has its name and the same reel
  /// index; the row is not compared, so a winning Cherry on reel 0 lights every visible Cherry on
  /// reel 0. Winners tween to full white, others to 0.3 grey, and "Blank" is never a winner.
  /// </summary>
  public void UpdateWinningHighlight()
  {
    if (Machine.Config.DisableDimming)
    {
      return;
    }
    bool winning = false;

    for (int reelIndex = 0; reelIndex < Reels.Count; reelIndex++)
    {
      Reels[reelIndex].SetSymbolImageSuffix(string.Empty);

      // With no winning symbols only the image suffixes are reset, and no tint is applied.
      if (WinningSymbolsWithPosition.Count > 0)
      {
        for (int symbolIndex = 0; symbolIndex < Machine.Config.VisibleSymbolsPerReel; symbolIndex++)
        {
          SimpleSymbol symbolView = Reels[reelIndex].GetSymbolAtIndex(symbolIndex);

          if (symbolView != null)
          {
            winning = false;
            for (int sIndex = 0; sIndex < WinningSymbolsWithPosition.Count; sIndex++)
            {
              if (WinningSymbolsWithPosition[sIndex].Symbol.Name.Equals(symbolView.SymbolName) &&
                  !symbolView.SymbolName.Equals("Blank") && WinningSymbolsWithPosition[sIndex].x == reelIndex)
              {
                winning = true;
                TintOverTime(symbolView, new Color(1.0f, 1.0f, 1.0f), TintTweenTime);
              }
            }
            if (!winning)
            {
              TintOverTime(symbolView, new Color(0.3f, 0.3f, 0.3f), TintTweenTime);
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Kills every stored tween and empties the list; does nothing before Init creates it.
  /// </summary>
  public void KillSymbolTintTweens()
  {
    if (TintTweener == null)
      return;
    int count = TintTweener.Count;
    for (int index = 0; index < count; ++index)
      TintTweener[index].Kill();
    TintTweener.Clear();
  }

  /// <summary>
  /// True when this view is registered as any of the root's secondary machines.
  /// </summary>
  public bool IsSecondaryMachine()
  {
    foreach (SimpleMachineRoot.SecondaryMachine secondaryMachine in Root.SecondaryMachines)
    {
      if (secondaryMachine.View == this)
        return true;
    }
    return false;
  }

  public virtual void UpdateFreespinCount(int count)
  {
    if (LastSpinResult != null && LastSpinResult.Spin != null)
    {
      // Spins with a merge-mega-reel mechanic leave the spin button count unchanged.
      if (LastSpinResult.Spin.Result.DisplayMechanics.FirstOrDefault(d => d is MergeMegaReelDisplayMechanic) != null)
        return;
    }
    Root.UI.CurrentSlotMachineUI.SetSpinButtonState("freespin", count.ToString());
  }

  /// <summary>
  /// Dims every symbol view on each reel, not only the visible rows, skipping "Blank" symbols;
  /// nothing happens when dimming is disabled.
  /// </summary>
  public void FadeAllSymbols()
  {
    if (Machine.Config.DisableDimming)
      return;
    for (int reelIndex = 0; reelIndex < Reels.Count; reelIndex++)
    {
      List<SimpleSymbol> symbolViews = Reels[reelIndex].GetSymbolViews();
      for (int symbolIndex = 0; symbolIndex < symbolViews.Count; symbolIndex++)
      {
        SimpleSymbol symbol = symbolViews[symbolIndex];
        if (symbol != null && !symbol.Symbol.Name.Equals("Blank"))
        {
          TintOverTime(symbol, new Color(this.FadeAmount, this.FadeAmount, this.FadeAmount), TintTweenTime);
        }
      }
    }
  }

  /// <summary>
  /// The local text mesh is always updated, but the classic bottom UI only receives non-empty text
  /// from an active, non-secondary machine.
  /// </summary>
  public void UpdatePaylineText(string text)
  {
    if ((UnityEngine.Object) PaylineText != (UnityEngine.Object) null)
      PaylineText.text = text;
    if (!(Root.UI.CurrentSlotMachineUI is ClassicMachineSpecificUI) || IsSecondaryMachine() || !gameObject.activeSelf)
      return;
    ClassicMachineSpecificUI machineSpecificUi = (ClassicMachineSpecificUI) Root.UI.CurrentSlotMachineUI;
    if ((UnityEngine.Object) machineSpecificUi.BottomUIOverride != (UnityEngine.Object) null && !string.IsNullOrEmpty(text))
      machineSpecificUi.BottomUIOverride.UpdateInfoText(text);
  }

  /// <summary>
  /// Any locked-reel buff with TurnsRemaining of zero or more counts, so a buff with 0 turns left
  /// still returns true.
  /// </summary>
  public bool LockedReelsFeature()
  {
    LockedReelsFeature feature = (LockedReelsFeature) Machine.GetFeature<LockedReelsFeature>();
    if (feature != null)
      return ((IEnumerable<LockedReelBuff>) feature.GetLockedReelBuffs(UserManager.Instance.User)).Any<LockedReelBuff>((Func<LockedReelBuff, bool>) (b => b.TurnsRemaining >= 0));
    return false;
  }

  /// <summary>
  /// Appends the counter update and starts the queue immediately.
  /// </summary>
  public virtual void UpdateFreeSpinAndBonusGUI(float delay = 0f)
  {
    OperationQueue.Append(new UpdateFreeSpinCounterOperation(this, delay));
    OperationQueue.Execute();
  }

  /// <summary>
  /// Counts a retrigger only on a secondary machine that does not bet credits, matching resource
  /// names without regard to case.
  /// </summary>
  public double GetCurrentRetriggerAmount(List<Resource> winnings)
  {
    double num = 0.0;
    if (IsSecondaryMachine() && Machine.Config != null && Machine.Config.BetResource != "Credits")
    {
      foreach (Resource winning in winnings)
      {
        if (winning.Name.ToLower() == Machine.Config.BetResource.ToLower())
          num += winning.Count;
      }
    }
    return num;
  }

  /// <summary>
  /// With no retrigger the counter is refreshed through the queue; otherwise the button shows the
  /// count before the retrigger, so 12 remaining with 5 retriggered shows 7.
  /// </summary>
  public bool IsRetriggerAfterUpdateSpinCount(List<Resource> winnings)
  {
    double retriggerAmount = GetCurrentRetriggerAmount(winnings);
    if (retriggerAmount == 0.0)
      UpdateFreeSpinAndBonusGUI(0.0f);
    else
      UpdateFreespinCount((int) (UserManager.Instance.User.GetResource(Machine.Config.BetResource).Count - retriggerAmount));
    return retriggerAmount > 0.0;
  }

  /// <summary>
  /// The spin delay defaults to 1 second, is replaced by a positive UX value, and then by the
  /// locked-reel config's SpinDelay whenever that is zero or more.
  /// </summary>
  private void DoLockedReelOperations(bool isMultilineMachine)
  {
    float seconds = 1f;
    if (UXData != null && UXData.LockedReelSpinDelayDuration > 0.0)
      seconds = UXData.LockedReelSpinDelayDuration;
    LockedReelsFeature feature = (LockedReelsFeature) Machine.GetFeature<LockedReelsFeature>();
    if (feature.LastLockedReelsConfig.SpinDelay >= 0.0)
      seconds = feature.LastLockedReelsConfig.SpinDelay;
    ShowStandardWinOperation showStandardWinOperation = new ShowStandardWinOperation(this, null, true);
    // Payout amounts are summed and scaled by the user's bet, so payouts 2 and 3 on a 100 bet give
    // 500.
    double num = LastSpinResult.Spin.Result.Winnings.Sum(win => win.Payout.Amount) * UserManager.Instance.User.BetAmount;
    if (num > 0.0 && !feature.LockedReelResult.OnSpinEnd)
    {
      OperationQueue.Push(showStandardWinOperation);
    }
    bool cycleLines = IsMultiLine();

    if (Root.IsTurboModeEnabled())
    {
      cycleLines = false;
      LineCycleSeconds = LineCycleSecondsTurbo;
    }
    OperationQueue.Append(new ShowPaylinesOperation(this, Machine.Config.Paylines, AutoCompletePaylineAnimations)
    {
      CycleLines = cycleLines,
      CycleTimeSeconds = LineCycleSeconds,
      WaitSeconds = seconds,
      Skippable = true,
      ShowPaylineAnimations = ShowPaylineAnimations
    });
    OperationQueue.Append(new WaitOperation(seconds));
    // At the end of the locked-reel run the win shown is the accumulated total plus this spin:
    // 1200 earlier plus 500 gives 1700. A big win replaces the plain tally only when big wins are
    // enabled and the amount qualifies; otherwise the plain tally is used when the big win would
    // not show.
    if (feature.LockedReelResult.OnSpinEnd)
    {
      if (num > 0.0 && feature.LastLockedReelsConfig.EndCondition != "untillose")
      {
        LockedReelsFeatureView component = this.gameObject.GetComponent<LockedReelsFeatureView>();
        if ((UnityEngine.Object) component != (UnityEngine.Object) null)
        {
          if (feature.LastLockedReelsConfig.BigWinEnabled)
          {
            ShowWinsOperation operation = new ShowWinsOperation(this, seconds, component.CurrentTotalCreditWins + num, false, false, false);
            ShowBigWinOperation showBigWinOperation = new ShowBigWinOperation(this, null, new double?(component.CurrentTotalCreditWins + num), false, this.SkippableBigWins);
            if (showBigWinOperation.ShouldShow)
              OperationQueue.Append(showBigWinOperation);
            else
              OperationQueue.Append(operation);
          }
          else
          {
            ShowBigWinOperation showBigWinOperation = new ShowBigWinOperation(this, null, new double?(component.CurrentTotalCreditWins + num), false, SkippableBigWins);
            if (!showBigWinOperation.ShouldShow || feature.LastLockedReelsConfig.EndCondition == "untillose")
              OperationQueue.Append(new ShowWinsOperation(this, seconds, component.CurrentTotalCreditWins + num, showBigWinOperation.ShouldShow, false, false));
          }
        }
      }
      if (!Root.UI.CurrentSlotMachineUI.HasSpecificWinAnimation())
      {
        OperationQueue.Append(new ShowCreditsOperation(this));
        OperationQueue.Push(new CompleteCreditsOperation(this));
      }
      else
        Root.UI.CurrentSlotMachineUI.AddWinAnimationToQueue(this, OperationQueue, 0.0f);
    }
    else
    {
      // Mid-run spins queue zero-amount win and credit displays held for the spin delay.
      OperationQueue.Append(new ShowWinsOperation(this, seconds, 0.0, false, false, false));
      OperationQueue.Append(new ShowCreditsOperation(this, seconds));
      OperationQueue.Push(new CompleteCreditsOperation(this));
      OperationQueue.Append(new CompleteWinsOperation(this));
    }
  }

  /// <summary>
  /// Uses the winning-symbol sort order, falling back to -8 when automatic paylines are off, and
  /// applies it to every renderer under the instance.
  /// </summary>
  public void PutGameObjectInSymbolSortOrder(GameObject instance)
  {
    int sortOrder = WinningSymbolSortOrderOverride;
    if (sortOrder == 0)
      sortOrder = -8;

    Renderer[] componentsInChildren = instance.GetComponentsInChildren<Renderer>();
    for (int index = 0; index < componentsInChildren.Length; ++index)
      componentsInChildren[index].sortingOrder = sortOrder;
  }

  public bool HadPaylines()
  {
    return true;
  }

  /// <summary>
  /// Subclasses override this; the base view has no anticipation time.
  /// </summary>
  public virtual float GetAnticipationTime()
  {
    return 0.0f;
  }

  /// <summary>
  /// These wrappers let code outside the class queue work on this view's queue; nothing runs until
  /// ExecuteOperationToQueue is called.
  /// </summary>
  public void PushOperationToQueue(MachineOperation op)
  {
    OperationQueue.Push(op);
  }

  public void AppendOperationToQueue(MachineOperation op)
  {
    OperationQueue.Append(op);
  }

  public void ExecuteOperationToQueue()
  {
    OperationQueue.Execute();
  }

  /// <summary>
  /// The UI is blocked while the queue says so or while old-style locked reels remain before their
  /// final spin.
  /// </summary>
  public override bool IsBlockingUIActions()
  {
    return OperationQueue.IsBlockingUIActions() || IsInOldRespin(false);
  }

  /// <summary>
  /// The index is advanced before reading and wraps at the end, so with three clips the calls
  /// return 1, 2, 0, 1 and a single clip always returns index 0.
  /// </summary>
  protected AudioClip GetReelAudioClip()
  {
    if (ReelSpinSound == null || ReelSpinSound.Length <= 0)
      return null;
    counter = counter + 1 >= ReelSpinSound.Length ? 0 : counter + 1;
    return ReelSpinSound[counter];
  }

  /// <summary>
  /// Keeps symbols with a visible index from 0 up to the height; a specificReelHeight of 0 means
  /// the reel's own visible height.
  /// </summary>
  public List<SimpleSymbol> GetStoppedSymbols(SimpleReelView reel, int specificReelHeight = 0)
  {
    List<SimpleSymbol> list = new List<SimpleSymbol>();
    foreach (SimpleSymbol symbolView in reel.GetSymbolViews())
    {
      if (symbolView.VisibleIndex >= 0)
      {
        int num = specificReelHeight;
        if (specificReelHeight == 0)
          num = reel.VisibleSymbolHeight;
        if (symbolView.VisibleIndex < num)
          list.Add(symbolView);
      }
    }
    list.OrderByDescending((Func<SimpleSymbol, int>) (symb => symb.VisibleIndex));
    return list;
  }

  public delegate void OnBuildSpinAndStopQueueCompleteBroadcast(Spin spinResult);

  public delegate void OnSpinStartBroadcast(Spin spinResult);

  public delegate void OnSpinStoppedBroadcast(Spin spinResult);
}
