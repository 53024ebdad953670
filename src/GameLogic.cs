/*
 * Runs one slot machine scene. Start sets references, shows only the main slot, sets the starting
 * bet, configures the high-roller, progressive, tournament and cross-promo UI, and subscribes to
 * UI events through TieIntoUI. OnDestroy removes those subscriptions, saves the user and releases
 * references. The Bet property keeps the stored bet, the Exp symbol value and the bet display in
 * step. Help and achievement views hide the current screen and deactivate the UI, and their close
 * handlers restore both. Update fills the credit, win, bet and experience displays once and then
 * keeps the tournament and cross-promo windows shown when allowed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween.Core;
using Holoville.HOTween;
using System;
using Engine;
using System.Runtime.CompilerServices;
using UnityEngine.Audio;

public partial class GameLogic : MonoBehaviour {
    #region Unity inspector properties
    /// <summary>
    /// Container for all audio clips associated with the game
    /// </summary>
    public AudioClipReferences AudioReferences;
    public GameObject InfoAndPaylinesPrefab;
    /// <summary>
    /// Every screen in the scene. Transitions hide all of these before showing a target, and
    /// CurrentSlotMachine reads the first SlotMachineView found here.
    /// </summary>
    public ScreenBehavior[] Screens;
    /// <summary>
    /// MainSlot, FreeSpinSlot, Bonus and Progressive are the targets Transition switches between.
    /// ToggleVisibility ignores a null screen, and ShiftSlotMachine skips a null MainSlot or
    /// FreeSpinSlot.
    /// </summary>
    public ScreenBehavior MainSlot;
    public ScreenBehavior FreeSpinSlot;
    public ScreenBehavior Bonus;
    public ScreenBehavior Progressive;
    public GameObject ReelPrefab;
    public InMachineProgressMeter ProgressMeter;
    public AudioClip EnterAudio;
    public BGManager Background;
    public tk2dSpriteCollectionData ArtSet;
    public UILogic UI;
    public float LargeNotifPosition;

    public AchievementDialog AchievementDialog { get; set; }
    public bool InMachineProgressionEnabled { get; set; }
    #endregion

    /// <summary>
    /// Whether or not to reset state on achievement dialog close/help 
    /// </summary>
    private bool helpReturnsToGame = true;
    /// <summary>
    /// Stays true until Update first runs with the UI and slot UI present. At that point the
    /// credit, win, bet and experience displays are filled once.
    /// </summary>
    private bool initRequired = true;

    #region Private members
    /// <summary>
    /// ShowHelpDialog reads this to choose between the custom info dialog and the standard help
    /// dialog, and to build either one.
    /// </summary>
    public Engine.SlotConfig CurrentPrimarySlotConfig;
    public bool SameScreenBonusRound;
    /// <summary>
    /// True while the in-game UI is active. Update and the tournament-settings handler only show
    /// windows while it is set.
    /// </summary>
    private bool UIActive = false;
    /// <summary>
    /// The bonus game created by TransitionMachineEvent. It is hidden at the midway point of the
    /// return fade and destroyed when that fade completes.
    /// </summary>
    private MainMachineEventBonusMachine MachineEventBonus;
    /// <summary>
    /// Snapshot objects for the flip transition. StartFlipTransition sets them, and the
    /// EndFlipTransition sequence destroys them.
    /// </summary>
    private GameObject flipOrig, flipNext;
    /// <summary>
    /// The completion of a pending dialog transition. UITransitionConfirm runs it.
    /// </summary>
    private Action TransitionApproveAction;
    /// <summary>
    /// One-pixel overlay texture for SolidColorTransition. It is null whenever no fade is showing.
    /// </summary>
    private Texture2D Fade;
    private float FadeAlpha = 1.0f;
    /// <summary>
    /// UISpin ignores spins until Time.time passes this value. LockSpinButton moves it forward.
    /// </summary>
    private float ValidSpinTime = 0;
    /// <summary>
    /// lastSpinClick and spinDown let HoldSpin detect a spin press held for about a second, which
    /// turns autospin on.
    /// </summary>
    private float lastSpinClick = 0;
    private bool spinDown = false;
    private double bet = 0.0;
    #endregion

    #region Public properties
    /// <summary>
    /// The current slots screen being shown.
    /// </summary>
    public ScreenBehavior CurrentScreen { get; set; }
    /// <summary>
    /// The state machine behind the current slots screen.
    /// </summary>
    public ScreenStateMachine CurrentScreenStateMachine {
        // Requires CurrentScreen to be set.
        get {
            return CurrentScreen.GetStateMachine();
        }
    }

    /// <summary>
    /// Returns the current slot machine. NOTE: This could be null!
    /// </summary>
    public Engine.ISlotMachine CurrentSlotMachine {
        // Returns the machine of the first SlotMachineView in Screens, which need not be the
        // current screen. Returns null when no screen is a SlotMachineView.
        get {
            foreach (ScreenBehavior sb in Screens) {
                if (sb is SlotMachineView) {
                    return ((SlotMachineView)sb).Machine;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// While this is false, the bet buttons and the menu do nothing beyond clearing animations and
    /// stopping autospin. Start sets it true.
    /// </summary>
    public bool SecondaryUIEnabled { get; set; }
    #endregion

    #region HighRollers
    public static bool IsMachineProgressive(string machineName)
    {
        // As a side effect, a machine that has a progressive config is also tagged as a
        // progressive feature for stats.
        if(GameConfig.Instance.HasProgressiveConfigForMachine(machineName)){
            PivStatManager.Instance.SetFeatureName("progressive", machineName);
        }
        return GameConfig.Instance.HasProgressiveConfigForMachine(machineName);
    }

    public static bool IsHighRoller(string machineName)
    {
        // True only when the last bundle's high-roller list has an entry whose Id equals
        // machineName. A missing list counts as false.
        List<HighRollerConfig> configs = UserManager.Instance.User.LastBundleConfig.HighRollerConfigs;
        if (configs == null) {
            return false;
        }
        HighRollerConfig highRoller = configs.FirstOrDefault(c => c.Id == machineName);
        return !(highRoller == null);
    }

    /// <summary>
    /// MinQualifyingBet is set only for progressive machines in Start. Otherwise it stays at its
    /// default of 0, so any non-negative bet qualifies.
    /// </summary>
    public bool IsQualifyingBet { get { return Bet >= MinQualifyingBet; } }
    public double MinQualifyingBet;
    /// <summary>
    /// Set by EnableForceAutospin. While it is set, the next spin-button press keeps autospin on
    /// instead of turning it off, and that press then clears the flag.
    /// </summary>
    private bool ForceAutoSpinning { get; set; }
    #endregion


    /// <summary>
    /// When the game logic arises, set the slots to the first one.
    /// </summary>
    void Start() {
        StatsManager.Instance.QuickEvent("Machine_Started");
        AppboyManager.Instance.LogCustomEvent("Machine_Started");

        // Get references
        UI = GameObject.FindObjectOfType<UILogic>();
        // Points the UI manager at this scene's UI camera and turns that camera on before any UI
        // work below.
        tk2dUIManager.Instance.UICamera = UI.Camera;
        UI.Camera.gameObject.SetActive(true);

        // Set the screen
        CurrentScreen = MainSlot;

        // Only the main slot starts visible. Hiding the other screens through ToggleVisibility
        // also resets any bonus views among them.
        ToggleVisibility(MainSlot, true);
        ToggleVisibility(Bonus, false);
        ToggleVisibility(Progressive, false);
        ToggleVisibility(FreeSpinSlot, false);

        // The load target chosen before this scene loaded supplies the machine name, the
        // high-roller flag and the rarity used below.
        LoadTarget lt = Util.LevelLoadTarget;
        PersistedLogicManager.Instance.SetMachineFilter(lt.MachineName);
        // High-roller machines get an achievement dialog wired to lobby, rules, play and info
        // actions. The rules action sets helpReturnsToGame to false, so closing help reopens this
        // dialog rather than the game.
        if (lt.IsHighRoller && UI.AchievementsDialog != null) {
            AchievementDialog = GameObject.Instantiate(UI.AchievementsDialog);
            AchievementDialog.Build(UserManager.Instance.User, GameConfig.Instance);
            AchievementDialog.LobbyButton.OnClick += () => {
                if (OnGotoLobby != null) {
                    UI.ActivateUI();
                    OnGotoLobby(this, EventArgs.Empty);
                }
            };
            AchievementDialog.RulesButton.OnClick += () => {
                helpReturnsToGame = false;
                ShowHelpDialog(IndividualMachineInfoDialog.ACHIEVEMENT_BUTTON);
                AchievementDialog.gameObject.SetActive(false);
            };
            AchievementDialog.PlayButton.OnClick += PlayButton_OnClick;
            AchievementDialog.OnInfoClick += new Action<Engine.Config.Achievement>(AchievementInfo_OnClick);
            AchievementDialog.OnLockedClick += new Action(AchievementInfo_OnLockedClick);
        }

        var isProgressive = IsMachineProgressive(lt.MachineName);
        // AdjustBet with direction 0 snaps the machine's default bet down to the highest allowed
        // bet not above it, and refreshes the bet buttons. The result is stored as the user's bet.
        // A default below every allowed bet falls back according to AdjustBet's negative-index
        // rules.
        UserManager.Instance.SetBet(AdjustBet(0, UserManager.Instance.GetDefaultBet(CurrentSlotMachine.Config)));

        if (isProgressive) {
            MinQualifyingBet = GameConfig.Instance.GetProgressiveConfigForMachine(lt.MachineName).MinBet;
        }

        // High-roller takes precedence over progressive. Only plain machines in a full-lobby
        // bundle get the machine level UI.
        if (lt.IsHighRoller) {
            UI.CurrentSlotMachineUI.SetHighRollerUIState(true);
        }
        else if (isProgressive) {
            UI.CurrentSlotMachineUI.SetHighRollerUIState(false);
        }
        else {
            UI.CurrentSlotMachineUI.SetHighRollerUIState(false);
            if (UserManager.Instance.User.LastBundleConfig.IsFullLobby()) {
                UI.CurrentSlotMachineUI.EnableMachineLevelUI(lt.Rarity);
            }
        }


        // Registers this logic with the global state machine. If the current state is a GameState,
        // its pending transition is completed.
        GameStateMachine.Instance.Game = this;
        GameState gameStartState = GameStateMachine.Instance.CurrentState as GameState;
        if (gameStartState != null) {
            gameStartState.TransitionComplete();
        }
        UI.UIAdjustmentsAllowed = true;
        SecondaryUIEnabled = true;
        UI.Modal = ModalMode.Blocked;
        TieIntoUI();
        UI.SetLargeNotifLocation(LargeNotifPosition);

        // The bet buttons are disabled when exactly one bet is offered. The lookup uses the
        // player's level plus 10, not the current level.
        List<Bet> betsForMachine = ConfigManager.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum + 10, CurrentSlotMachine.Config.Name);
        UI.CurrentSlotMachineUI.SetBetButtonStates(!(betsForMachine.Count == 1));

        // The enter audio plays on about half of all loads, and only when a clip is assigned.
        if (UnityEngine.Random.Range(0f, 1f) < 0.5f && EnterAudio != null) {
            SlotsAudioManager.Instance.Play(EnterAudio, 1f, 0f, -1f, null);
        }

        // In-machine progression is on only when the meter exists and some payout's reward type
        // contains BonusFragment. The meter's visibility follows that flag.
        if (ProgressMeter != null && ProgressMeter.gameObject != null) {
            InMachineProgressionEnabled = this.CurrentSlotMachine.Config.Payouts.Exists(
                p => p.RewardType.Contains("BonusFragment"));
            ProgressMeter.gameObject.SetActive(InMachineProgressionEnabled);
        }
        else {
            InMachineProgressionEnabled = false;
        }

        if (InMachineProgressionEnabled && ProgressMeter != null) {
            ProgressMeter.Initialize(lt.MachineName);
        }

        // The tournament window is activated before StartTournament runs, then hidden again if the
        // machine cannot show it. When it is shown, the slot moves to its tournament position
        // without animating.
        if (UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null) {
            UI.TournamentWindow.gameObject.SetActive(true);
            UI.TournamentWindow.StartTournament(lt.MachineName);
            var show = UILogic.CanShowTournamentUI(lt.MachineName);
            UI.TournamentWindow.gameObject.SetActive(show);
            if (show)
            {
                ShiftSlotMachine("tournament", false);
            }
            // On devices with a phone notch, the window is moved 15 units to the right.
            if (PlatformConstants.hasPhoneNotch) {
                UI.TournamentWindow.gameObject.transform.Translate(15, 0, 0);
            }
        }

        if (UI.CrossPromoWindow != null && UI.CrossPromoWindow.gameObject != null)
        {
            UI.CrossPromoWindow.gameObject.SetActive(UILogic.CanShowCrossPromoUI(lt.MachineName));
        }


        this.UIActive = true;
        StatsManager.Instance.QuickEvent("Machine_StartComplete");

        // Reset bonuses in case player exited previous round early.
        UserManager.Instance.ResetBonuses(CurrentSlotMachine.Config, null);
        // The save runs right after the bonus reset, so the cleared bonuses are persisted before
        // play begins.
        UserManager.Instance.Save(true);
        MainSlot.ChangeSnapshot();
    }

    private void AchievementInfo_OnClick(Engine.Config.Achievement achievement)
    {
        this.ShowAchievementInfoDialog(achievement);
    }

    private void AchievementInfo_OnLockedClick() {
        AchievementDialog.ShowLockedDialog("Complete the current open trials to unlock more and gain rewards!");
    }

    /// <summary>
    /// Returns from the achievement dialog to the game. It shows the current screen, reactivates
    /// the UI and clears the modal mode.
    /// </summary>
    private void PlayButton_OnClick() {
        AchievementDialog.gameObject.SetActive(false);
        CurrentScreen.gameObject.SetActive(true);
        ActivateUI();
        UI.Modal = ModalMode.Off;
    }

    public void ShowAchievementInfoDialog(Engine.Config.Achievement achievement, System.Action callback = null)
    {
        // Queues an info dialog for the achievement. A null callback adds nothing to OnClose.
        AchievementInfoDialog achievementDialog = UI.DialogManager.CreateDialog<AchievementInfoDialog>("AchievementInfo", "DialogPrefabs/");
        achievementDialog.Build(achievement, UserManager.Instance.User);
        achievementDialog.OnClose += callback;
        UI.DialogManager.Queue(achievementDialog);
    }

    /// <summary>
    /// Tie the logic into all the actions in the UI.
    /// </summary>
    private void TieIntoUI() {
        // Each subscription here has a matching removal in UntieFromUI. A new subscription needs
        // its removal added there too, or the handler stays attached to the UI after this object
        // is gone.
        UI.OnUIMenuClicked += this.UI_UIMenuClicked;
        UI.OnLevelUpDialogClosed += new Action(this.UI_OnLevelUpDialogClosed);
		UI.OnUISpin += this.UISpin;
		UI.OnUISpin_Down += this.UISpin_Down;
		UI.OnUISpin_Up += this.UISpin_Up;
		UI.OnSetAutoSpin += this.EnableForceAutospin;
		UI.OnUnsetAutoSpin += this.DisableForceAutospin;
    
        UI.OnStopAutoSpin += this.StopAutospin;
        UI.OnUIAddBet += this.UIAddBet;
		UI.OnUISubBet += this.UISubBet;
		UI.OnUIMaxBet += this.UIMaxBet;
		UI.OnUITransitionConfirm += this.UITransitionConfirm;
		UI.OnGotoLobby += new EventHandler(UI_OnGotoLobby);
        UI.OnJumpToMachine += new Action<string, string, bool>(UI_OnJumpToMachine);
        UI.OnShakeScreen += new Action(UI_OnShakeScreen);
        UI.OnDisplayingHelp += new Action(UI_OnDisplayingHelp);
        UI.OnMusicPlayed += new Action<float>(UI_OnMusicPlayed);
        UI.OnSoundSettingsChanged += new Action(UI_OnSoundSettingsChanged);
        UI.OnTournamentSettingsChanged += new Action(UI_OnTournamentSettingsChanged);

        if(UI.CurrentSlotMachineUI.AchievementButton != null){
            UI.CurrentSlotMachineUI.AchievementButton.OnClick += new Action(this.OnShowAchievements);
        }

        this.EnableHelpTrigger(true);

        // Each SlotMachineView in Screens gets the diamond counter as its DooberTarget before its
        // effects are built.
        foreach (ScreenBehavior sb in Screens) {
            if (sb is SlotMachineView) {
                ((SlotMachineView)sb).DooberTarget = UI.CurrentSlotMachineUI.LevelUI.Diamonds;

                //Creating pool after exit popup created
                ((SlotMachineView)sb).BuildEffects();
            }
        }

        UI.RateAppFlow.ShouldFireOnLobbyLoad = true;
    }

    /// <summary>
    /// Finds tk2dUIItem on UI help trigger, which is positioned right above the ? icon.
    /// After finding tk2dUIItem attaches or removes function that triggers when item clicked.
    /// </summary>
    /// <param name="enabled">If equal to true attaches the function to tk2dUIItem.
    /// If equal to false removes it from tk2dUIItem</param>
    private void EnableHelpTrigger(bool enabled)
    {
        // Returns quietly when the achievement UI, its HelpTrigger child, or that child's UI item
        // is missing.
        if (UI.CurrentSlotMachineUI.AchievementUI == null)
            return;

        Transform helpTriggerTransform = UI.CurrentSlotMachineUI.AchievementUI.transform.Find("HelpTrigger");
        if (helpTriggerTransform == null)
            return;

        tk2dUIItem helpTriggerUIItem = helpTriggerTransform.gameObject.GetComponent<tk2dUIItem>();
        if (helpTriggerUIItem == null)
            return;

        // Removing a handler that was never added has no effect, so UntieFromUI can call this
        // without checking.
        if (enabled)
            helpTriggerUIItem.OnClick += UI_OnHelpTrigger;
        else
            helpTriggerUIItem.OnClick -= UI_OnHelpTrigger;
    }

    /// <summary>
    /// Function performed when UI Help Trigger is clicked.
    /// </summary>
    private void UI_OnHelpTrigger()
    {
        // Queues the info dialog, then hides the screen and UI the same way UI_OnDisplayingHelp
        // does.
        ShowHelpDialog(IndividualMachineInfoDialog.INFO_BUTTON);
        UI_OnDisplayingHelp();
    }

    /// <summary>
    /// Untie the logic opposite to TieIntoUI.
    /// </summary>
    private void UntieFromUI() {
        // Delegates created with new over the same method and target compare equal, so these
        // removals detach the handlers that TieIntoUI added.
        UI.OnUIMenuClicked -= this.UI_UIMenuClicked;
        UI.OnLevelUpDialogClosed -= new Action(this.UI_OnLevelUpDialogClosed);
		UI.OnUISpin -= this.UISpin;
		UI.OnUISpin_Down -= this.UISpin_Down;
		UI.OnUISpin_Up -= this.UISpin_Up;
		UI.OnSetAutoSpin -= this.EnableForceAutospin;
		UI.OnUnsetAutoSpin -= this.DisableForceAutospin;
        UI.OnStopAutoSpin -= this.StopAutospin;
        UI.OnUIAddBet -= this.UIAddBet;
		UI.OnUISubBet -= this.UISubBet;
		UI.OnUIMaxBet -= this.UIMaxBet;
		UI.OnUITransitionConfirm -= this.UITransitionConfirm;
		UI.OnGotoLobby -= new EventHandler(UI_OnGotoLobby);
        UI.OnJumpToMachine -= new Action<string, string, bool>(UI_OnJumpToMachine);
        UI.OnShakeScreen -= new Action(UI_OnShakeScreen);
        UI.OnDisplayingHelp -= new Action(UI_OnDisplayingHelp);
        UI.OnMusicPlayed -= new Action<float>(UI_OnMusicPlayed);
        UI.OnSoundSettingsChanged -= new Action(UI_OnSoundSettingsChanged);
        UI.OnTournamentSettingsChanged -= new Action(UI_OnTournamentSettingsChanged);

        if (UI.CurrentSlotMachineUI.AchievementButton != null) {
            UI.CurrentSlotMachineUI.AchievementButton.OnClick -= new Action(this.OnShowAchievements);
        }

        EnableHelpTrigger(false);
    }

    /// <summary>
    /// Handles user toggling music or sound effect settings
    /// </summary>
    private void UI_OnSoundSettingsChanged() {
        Background.SendMessage("UpdateSounds", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Handles user toggling tournament setting
    /// </summary>
    private void UI_OnTournamentSettingsChanged() {
        // Acts only while UIActive is set. The window opens or closes to match the user's setting
        // only when the machine has a tournament config, the TournamentsV2 experiment is 1, and
        // its bundle does not disable tournaments. A machine with no matching bundle counts as not
        // disabled.
        if (this.UIActive && UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null) {
            UI.TournamentWindow.gameObject.SetActive(UILogic.CanShowTournamentUI(this.CurrentSlotMachine.Config.Name));
            var bundle = ConfigManager.Instance.Bundles.Find(b => b.Name == this.CurrentSlotMachine.Config.Name);
            bool disableTourneys = false;
            if (bundle != null) {
                disableTourneys = bundle.DisableTournaments;
            }
            if (GameConfig.Instance.HasTournamentConfigForMachine(this.CurrentSlotMachine.Config.Name) && UserManager.Instance.GetExperiment("TournamentsV2") == 1 && !disableTourneys) {
                if (UserManager.Instance.User.TournamentsDisabled) {
                    UI.TournamentWindow.CloseWindow(true);
                } else {
                    UI.TournamentWindow.OpenWindow(true);
                }
            }
        }
        if (this.UIActive && UI.CrossPromoWindow != null && UI.CrossPromoWindow.gameObject != null)
        {
            UI.CrossPromoWindow.gameObject.SetActive(UILogic.CanShowCrossPromoUI(this.CurrentSlotMachine.Config.Name));
        }
    }

    /// <summary>
    /// Used to perform the necessary cleanup when jumping from one machine directly to another.
    /// </summary>
    public void UI_OnJumpToMachine(string machineName, string loadType, bool isHighRoller = false)
    {
        // Logs the jump, notifies OnDirectSlotJump listeners and turns off the UI camera, then
        // asks the loader for the new machine.
        StatsManager.Instance.LogEvent("Machine_DirectJump", new Dictionary<string, object>() { {"MachineName", machineName} });

        if(OnDirectSlotJump != null) {
            this.OnDirectSlotJump(this, EventArgs.Empty);
        }

        this.UI.Camera.gameObject.SetActive(false);

        GameLogic.JumpToMachine(machineName, loadType, isHighRoller);
    }

    /// <summary>
    /// Centralize the machine jump request so that we can modify this centralized function
    /// rather than every caller.
    /// </summary>
    public static void JumpToMachine(string machineName, string loadType, bool isHighRoller)
    {
        Debug.Log("JumpToMachine " + machineName + " LoadTarget LoadType: " + loadType);


        // Every machine jump goes through this static method, so load behaviour changes in one
        // place.
        Util.LoadSlotLevel(machineName, loadType, isHighRoller);
    }

    private void UI_OnGotoLobby(object sender, EventArgs e) {
        StatsManager.Instance.GameLocation = "lobby";
        PivStatManager.Instance.SetGameLocation("lobby");
        if (OnGotoLobby != null) {
            OnGotoLobby(sender, e);
        }
    }

    /// <summary>
    /// Menu clicks always clear animations and stop autospin, but they open the menu only when
    /// secondary UI is enabled.
    /// </summary>
    private void UI_UIMenuClicked() {
        CurrentScreen.GetComponent<SlotMachineView>().RaiseClearAnimations();
        Autospinning = false;

        if (SecondaryUIEnabled) {
            UI.OpenMenu("slotmachine");
        }
    }

    private void UI_OnUIQuestsClicked() {
        CurrentScreen.GetComponent<SlotMachineView>().RaiseClearAnimations();
        Autospinning = false;
    }

    private void UI_OnLevelUpDialogClosed() {

        // Skipped while mail free spins are pending. Either way the view receives its
        // animation-complete signal.
        if (!(UserManager.Instance.User.GetResource("mailFreespins").Count > 0)) {
            Bet = Bet; //updates slotmachine ui after leveling up
            AdjustBet(0, Bet); // restores bet buttons state (enabled/disabled) after leveling up
        }
        CurrentScreen.GetComponent<SlotMachineView>().RaiseAnimationComplete();
    }

    /// <summary>
    /// Trigger the animations complete state once we know any dialogs are closed.
    /// </summary>
    public void WaitForBlockingDialog() {
        // With no blocking dialog, the view is released at once. Otherwise autospin stops, and the
        // release waits for UI_OnDialogBlockComplete.
        if (!UI.HasDialogBlock()) {
            CurrentScreen.GetComponent<SlotMachineView>().RaiseAnimationComplete();
        }
        else {
            Autospinning = false;
            // Subscribed when a dialog blocks; any earlier subscription is removed first so the
            // handler is held only once, and OnDestroy removes it.
            UI.OnDialogBlockComplete -= new Action(UI_OnDialogBlockComplete);
            UI.OnDialogBlockComplete += new Action(UI_OnDialogBlockComplete);
        }
    }

    private void UI_OnDialogBlockComplete() {
        if (CurrentScreen != null && CurrentScreen.GetComponent<SlotMachineView>() != null) {
            CurrentScreen.GetComponent<SlotMachineView>().RaiseAnimationComplete();
        }
    }

    /// <summary>
    /// Handle help being closed.
    /// 
    /// Note: The help freezes the screen state with WaitForReturn, so once it closes the user will start
    /// at the same point they left the game.
    /// </summary>
    public void UIHelpClosed() {
        // Records help as viewed for the machine. It then returns to the game or, when help was
        // opened from the achievement dialog's rules button, reopens that dialog and resets
        // helpReturnsToGame to true.
        StatsManager.Instance.QuickEvent("Machine_HelpClosed");
		if(CurrentSlotMachine != null && CurrentSlotMachine.Config != null && CurrentSlotMachine.Config.Name != null){
			UserManager.Instance.User.SetViewedHelpForMachine( CurrentSlotMachine.Config.Name );
		}
        if (helpReturnsToGame) {
            if (CurrentScreen != null && CurrentScreen.gameObject != null) {
                this.CurrentScreen.gameObject.SetActive(true);
            }
            ActivateUI();
            UI.Modal = ModalMode.Off;
        }
        else {
            if (AchievementDialog != null && AchievementDialog.gameObject != null) {
                AchievementDialog.gameObject.SetActive(true);
            }

            helpReturnsToGame = true;
        }
    }

    void UI_OnDisplayingHelp()
    {
        // Hides the slot screen but forces the background on while help is open.
        this.CurrentScreen.gameObject.SetActive(false);
        this.Background.gameObject.SetActive(true);
        DeactivateUI();
    }

    private void OnShowAchievements() {
        // Expects AchievementDialog, which Start creates only for high-roller machines. The dialog
        // is rebuilt from the current user data on every open.
        CurrentScreen.GetComponent<SlotMachineView>().StopAnimations();
        CurrentScreen.gameObject.SetActive(false);
        this.Background.gameObject.SetActive(true);
        DeactivateUI();
        AchievementDialog.Build(UserManager.Instance.User, GameConfig.Instance);
        AchievementDialog.gameObject.SetActive(true);
    }

    /// <summary>
    /// Simple code that deactivates the UI.  Note that this doesn't hide the menu 
    /// button in the low region.
    /// </summary>
    public void DeactivateUI() {
        UI.DeactivateUI();
        // With UIActive false, Update no longer shows the tournament and cross-promo windows.
        UIActive = false;
        if (InMachineProgressionEnabled) {
            ProgressMeter.gameObject.SetActive(false);
        }
        if (UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null) {
            UI.TournamentWindow.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Simple code that activates the UI and sets the state to on.  If the above is
    /// true, that might suggest spins are allowed at this point.
    /// </summary>
    public void ActivateUI() {
        // The windows are shown again only when their CanShow checks pass for the current machine.
        UI.ActivateUI();
        if (InMachineProgressionEnabled) {
            ProgressMeter.gameObject.SetActive(true);
        }
        UIActive = true;

        if(UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null) {
            if (UILogic.CanShowTournamentUI(CurrentSlotMachine.Config.Name))
            {
                UI.TournamentWindow.gameObject.SetActive(true);
            }
        }
        if(UI.CrossPromoWindow != null && UI.CrossPromoWindow.gameObject != null) {
            if (UILogic.CanShowCrossPromoUI(CurrentSlotMachine.Config.Name))
            {
                UI.CrossPromoWindow.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Start hiding all the game's logic and UI and loading in the lobby.
    /// </summary>
    void OnDestroy() {
        // Return back if there's no UI to destroy
        if (UI == null) {
            // Without a UI there are no subscriptions or UI state to undo.
            return;
		}

        // Disable block
        UI.OnDialogBlockComplete -= new Action(UI_OnDialogBlockComplete);

        // Cancel this guy
        UI.CancelBigWin();
        UI.ClearLevelAnimation();

        // This is last because if we don't hit it we just lose data.
        UserManager.Instance.Save(true);
        this.UntieFromUI();
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        SymbolViewPool.Instance.FlushAvailable();
        // Kills all tweens, including any flip or camera tween still running, and destroys every
        // HOTweenComponent in the scene.
        HOTween.Kill();
        HOTweenComponent[] hwcs = FindObjectsOfType<HOTweenComponent>();
        for (int i = 0; i < hwcs.Length; i++) {
            Destroy(hwcs[i]);
        }
        // Cleans up the latest slot loader and clears its static loader and machine references.
        if (SlotLoader.LatestLoader != null) {
            SlotLoader.LatestLoader.Cleanup();
            SlotLoader.LatestLoader = null;
            SlotLoader.LatestMachine = null;
        }
        // Releases the scene references held by this component once teardown is done.
        Screens = null;
        MainSlot = null;
        FreeSpinSlot = null;
        Bonus = null;
        Progressive = null;
        ReelPrefab = null;
        ProgressMeter = null;
        EnterAudio = null;
        Background = null;
        ArtSet = null;
        UI = null;
        AchievementDialog = null;
        CurrentScreen = null;
    }

    /// <summary>
    /// Updates the user coins when the credit ticker needs adjustment
    /// </summary>
    void Update() {
        // Skips frames until the UI and its slot UI exist.
        if (UI == null || UI.CurrentSlotMachineUI == null) {
            return;
        }

        if (initRequired) {
            UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, true, false);
            UI.CurrentSlotMachineUI.UpdateWin(0, false, true);
            Bet = UserManager.Instance.User.BetAmount;
            UI.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, true, 1.0f);
            initRequired = false;
        }

        // These checks only show windows and never hide them. Hiding is done by DeactivateUI and
        // the settings handler.
        if (UI.TournamentWindow!= null && UI.TournamentWindow.gameObject != null && CurrentSlotMachine != null && CurrentSlotMachine.Config != null && this.UIActive ) {
            if (!UI.TournamentWindow.gameObject.activeSelf && UILogic.CanShowTournamentUI(this.CurrentSlotMachine.Config.Name))
            {
                UI.TournamentWindow.gameObject.SetActive(true);
            }
        }
        if (UI.CrossPromoWindow != null && UI.CrossPromoWindow.gameObject != null && CurrentSlotMachine != null && CurrentSlotMachine.Config != null && this.UIActive) {
            if (!UI.CrossPromoWindow.gameObject.activeSelf && UILogic.CanShowCrossPromoUI(this.CurrentSlotMachine.Config.Name))
            {
                UI.CrossPromoWindow.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Show the bet reminder when the bet is below max and small compared to the user's credits.
    /// </summary>
    public void LoadingBetReminder() {
        List<Bet> bets = ConfigManager.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum, CurrentSlotMachine.Config.Name);
        // For example, with 10,000 credits the reminder appears only for bets under 500 that are
        // not the level's top bet. The bet list must not be empty.
        if (Bet != bets[bets.Count - 1].BetAmount && Bet < UserManager.Instance.User.Credits * 0.05) {
            UI.CurrentSlotMachineUI.ShowBetReminder(false, Bet);
        }
    }

    #region Execute Actions from Logic UI events
    public event EventHandler<SlotSelectEventArgs> OnSlotSelected;
    public event EventHandler OnGotoLobby;
    public event EventHandler OnDirectSlotJump;

    /// <summary>
    /// Actual loading of the Lobby since we want to destruct old data.
    /// </summary>
    public void LoadLobby() {
        UI.Modal = ModalMode.Off;
        // Switches to the lobby loader scene by name.
        Application.LoadLevel("LobbyLoader");
    }
    #endregion

    #region Screen transitions and GUI modifications
    /// <summary>
    /// Toggling a screen's game object's visibility to ON or OFF.
    /// </summary>
    public void ToggleVisibility(ScreenBehavior sb, bool value) {
        // A PickRandomBonusView is reset when hidden. Otherwise any IBonusView is reset on every
        // toggle, shown or hidden. Showing a screen calls a method named after its ScreenType on
        // the background, if one exists.
        if (sb == null) {
            return;
        }
        if (!value && sb is PickRandomBonusView) {
            (sb as PickRandomBonusView).Reset();

        } else if (sb is IBonusView) {
            ((IBonusView)sb).Reset();

        }

        sb.gameObject.SetActive(value);
        if (value) {
            Background.SendMessage(sb.ScreenType, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void ShowAllPaylines() {
        if (CurrentScreen is SlotMachineView) {
           (CurrentScreen as SlotMachineView).ShowAllPaylines();
        }
    }
    #endregion

    #region Getters and Setters
    /// <summary>
    /// The current bet for the game
    /// </summary>
    public double Bet {
        get {
            return bet;
        }
        set {
            // Setting the bet also rescales the Exp symbol's value. The new value is the scaled
            // Exp payout count for the new bet times the machine's exp multiplier, so a count of 2
            // with a multiplier of 1.5 gives 3. This happens only when the current screen is a
            // slot view with an Exp payout, but the slot UI's Bet is updated in every case.
            bet = value;

            if (CurrentScreen is SlotMachineView) {
                Engine.Payout p = (CurrentScreen as SlotMachineView).Config.Payouts.Find(s => s.Symbol.Name == "Exp");
                if (p != null) {
                    SymbolViewPool.Instance.ChangeExpValue(p.GetScaledPayout(value, UserManager.Instance.User).Count
                                                            *UserManager.Instance.GetExpMultiplier(this.CurrentSlotMachine.Config.Name));
                }
            }

            UI.CurrentSlotMachineUI.Bet = bet;
        }
    }

    /// <summary>
    /// A float modifier for the speed of the game.  Returns 1 normally, or 0.3
    /// while quick autospinning.
    /// </summary>
    public float SpinSpeedModifier {
        get {
            // All three conditions are required for 0.3. Any other combination yields 1.
            if (UserManager.Instance.GetExperiment("QuickAutospin") == 1) {
                if (Autospinning && UserManager.Instance.User.QuickAutoSpin) {
                    return 0.3f;
                }
            }
            return 1f;
        }
    }
    #endregion

    #region Miscellaneous actions
    public void DisplayFreeSpinDialog(double amount) {
        UI.DisplayFreeSpinDialog(amount);
        // Background audio is ducked for 5 seconds plus the value returned by playing the reward
        // summary sound. For example, a return of 2 gives 7 seconds.
        float totalTime = 5f;
        float audioTime = SlotsAudioManager.Instance.Play(AudioReferences.Get("RewardSummaryDialog"), 1f);
        totalTime += audioTime;
        DuckBGAudio(totalTime);
    }

    public void DuckBGAudio(float time) {
        // These audio helpers forward to the background by message name. Nothing happens when no
        // receiver exists.
        Background.SendMessage("DuckBGAudio", time, SendMessageOptions.DontRequireReceiver);
    }

    public void FadeBGAudioToZero(float time) {
        Background.SendMessage("FadeBGAudioToZero", time, SendMessageOptions.DontRequireReceiver);
    }

    public void FadeBGAudioToOne(float time) {
        Background.SendMessage("FadeBGAudioToOne", time, SendMessageOptions.DontRequireReceiver);
    }

    private void UI_OnShakeScreen() {
        CurrentScreen.Shake();
    }

    private void UI_OnMusicPlayed(float obj) {
        DuckBGAudio(obj);
    }

    public bool TryRateAppFlow(double winMultiplier) {
        return this.UI.TryRateAppFlow(winMultiplier);
    }

    public void ShowHelpDialog(string source) {
        // UILogic is found again before building either dialog. Machines with a custom info dialog
        // and a prefab get the info-and-paylines dialog, and all others get the standard help
        // dialog. Both call UIHelpClosed when play is clicked.
        if (this.CurrentPrimarySlotConfig.HasCustomInfoDialog && this.InfoAndPaylinesPrefab != null) {
            UI = (UILogic)FindObjectOfType(typeof(UILogic));

            var dialog = this.CreateMachineInfoDialog();
            dialog.Init(CurrentPrimarySlotConfig, source, InfoAndPaylinesPrefab);

            dialog.OnPlayClicked += this.UIHelpClosed;
            UI.DialogManager.Queue(dialog);
        }
        else {
            UI = (UILogic)FindObjectOfType(typeof(UILogic));
            var dialog = UI.DialogManager.CreateDialog<HelpDialog>("LoadingPanel", "DialogPrefabs/");
            dialog.BuildDialog(CurrentPrimarySlotConfig, ArtSet);
            dialog.OnPlayClicked += this.UIHelpClosed;
            UI.DialogManager.Queue(dialog);
        }
    }

    public void ShiftSlotMachine(string position, bool animate = true) {
        // Applies the same position to both slot views, skipping either one that is null.
        if (MainSlot != null) {
            MainSlot.GetComponent<SlotMachineView>().SetPosition(position, animate);
        }
        if (FreeSpinSlot != null) {
            FreeSpinSlot.GetComponent<SlotMachineView>().SetPosition(position, animate);
        }
    }

    public void TriggerEffect(TriggerPoint trigger){
        // Effects are chosen by the background from the trigger point passed with the message.
        Background.SendMessage("TriggerEffects", trigger, SendMessageOptions.DontRequireReceiver);
    }

    IndividualMachineInfoDialog CreateMachineInfoDialog() {
        // Builds the info dialog on a new GameObject parented by the dialog manager. The caller
        // initialises and queues it.
        GameObject goDialog = new GameObject();
        IndividualMachineInfoDialog dialog = goDialog.AddComponent<IndividualMachineInfoDialog>();

        UI.DialogManager.SetParentFor(goDialog);

        return dialog;
    }
    #endregion
}
