/*
 * Runs the classic slot machine's on-screen controls: Init wires the buttons and sets up the VIP
 * card, machine event widgets, mastery widget, daily challenges and feature bet message, gated by
 * experiment values and by which scene objects exist. Credit and win counters change by tweening
 * the Credits and Win properties with HOTween, and a running tween is completed before a new one
 * starts. Most display setters also forward to BottomUIOverride when it is set. FixedUpdate
 * refreshes the top machine event widget every physics step. ActiveMachineEvent and the cached
 * color table are both set in SetupMachineEventUI, which Init calls.
 */
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ClassicMachineSpecificUI : BaseMachineSpecificUI
{
    /// <summary>
    /// States of SpinImageButton, by index.
    /// </summary>
    public enum SpinButtonState
    {
        /// <summary>
        /// Each value is cast to int and passed to SpinImageButton.SetState, so the order sets the
        /// indices: DEFAULT is 0, FREE is 1 and AUTOSPIN is 2.
        /// </summary>
        SPINBUTTON_DEFAULT,
        SPINBUTTON_FREE,
        SPINBUTTON_AUTOSPIN,
        INSPECIAL
    }

    /// <summary>
    /// SpinImageButton states under the names SimpleMachineView checks: both are the autospin state,
    /// in which the button stops the spinning.
    /// </summary>
    public static class EnumButtonStates
    {
        public const int Spinning = (int)SpinButtonState.SPINBUTTON_AUTOSPIN;
        public const int SpinToStop = (int)SpinButtonState.SPINBUTTON_AUTOSPIN;
    }

    [Header("CLASSIC UI ELEMENTS")]
    public MultiStateImageButton SpinImageButton;
    public tk2dUIItem BetMaxButton;
    public tk2dUIItem InfoButton;
    public tk2dUIItem LobbyButton;
    public tk2dUIItem OfferWallButton;
    public GameObject FeatureBetMessage;
    public tk2dTextMesh BetDisplayProgressive;
    public tk2dTextMesh WinDisplayProgressive;
    public GameObject NonProgressiveUI;
    public tk2dTextMesh BetLabel;
    public tk2dTextMesh BetLabelProgressive;
    public tk2dTextMesh BetDisplayGrayText;
    public tk2dTextMesh BetDisplayGrayTextProgressive;
    public GameObject ChallengeContainer;
    public GameObject DailyChallengeContainer;
    public tk2dUIItem DailyChallenge;
    public tk2dTextMesh DailyChallengeCompleted;
    public tk2dTextMesh DailyChallengeTotal;
    public tk2dTextMesh DailyChallengeMinBet;
    public GameObject SpinButtonBlocker;
    SpecialOffer  SpecialDeal;

    //VIP UI
    public tk2dUIItem VIPCardHolder;
    public tk2dUIItem VIPCardHolderMask;
    public GameObject VIPCardHolderCard;  // the VIP card with holder
    public GameObject VIPCardHolderCardPrefab;  // the VIP card with holder
    /// <summary>
    /// Set only in Init's VIP branch; it stays null otherwise, so UpdateVIPUI checks it before
    /// re-initialising the card.
    /// </summary>
    public VIPCardBorder VIPCardHolderCardInstance { get; private set; }    // instantiated VIP card with holder
    public tk2dUIItem VIPButton;
    public tk2dTextMesh VIPLevelText;
    public tk2dSlicedSprite VIPLevelBar;
    public GameObject ParticleSystemNormal;
    public GameObject ParticleSystemVIP;

    //Machine Events UI
    public tk2dUIItem MachineEventTop;
    public tk2dSprite MachineEventTopResourceImage;
    public tk2dTextMesh MachineEventTopResourceText;
    public tk2dSprite MachineEventTopIcon;
    public tk2dSprite MachineEventTopMessageImage;
    public tk2dTextMesh MachineEventTopMessageText;
    public tk2dSlicedSprite MachineEventTopFrame;
    public GameObject MachineEventBottom;
    public tk2dSprite MachineEventBottomIcon;
    public tk2dSprite MachineEventBottomDivider;
    public tk2dSprite MachineEventBottomEligible;
    public tk2dSprite MachineEventBottomIneligible;
    public tk2dSprite MachineEventResourceDoober;
    /// <summary>
    /// Assigned only in SetupMachineEventUI; while it is null, UpdateMachineEventUI returns at
    /// once.
    /// </summary>
    MachineEvent ActiveMachineEvent;
    /// <summary>
    /// Holds the running doober flight so that a new trigger can finish it, including its reset
    /// callback, before starting another.
    /// </summary>
    Tweener MachineEventResourceDooberTween = null;
    /// <summary>
    /// Non-null exactly while the top widget is pulsing; UpdateMachineEventUI and
    /// OnMachineEventTopClicked both test it to decide whether to start or stop the pulse.
    /// </summary>
    Sequence MachineEventReadyTween = null;
    /// <summary>
    /// Captured when the pulse starts, so stopping the pulse can put the widget back at its real
    /// size rather than at some point mid-pulse.
    /// </summary>
    Vector3 MachineEventTopOriginalScale;
    /// <summary>
    /// Keys are indexes into the sprite array built in UpdateMachineEventUI. Each sprite's first
    /// seen color is kept so that the gray tint can later be undone.
    /// </summary>
    Dictionary<int, Color> MachineEventTopOriginalColors;
    static readonly Color GRAY = new Color(0.5f, 0.5f, 0.5f, 1f);

    /// <summary>
    /// Starts as "None", becomes the slot config name when GameLogic has one, and is then replaced
    /// by the SimpleRoot machine name when that root exists.
    /// </summary>
    string CurrentMachine = null;

    /// <summary>
    /// Only the top widget is refreshed every physics step. The bottom widget is refreshed by
    /// UpdateMachineEventUIAll and at the end of the doober flight.
    /// </summary>
    private void FixedUpdate()
    {
        UpdateMachineEventUI(true);
        UpdateProgressiveJackpotEventUI();
    }

    public override string GetType()
    {
        return "Classic";
    }

    public override void Init()
    {
        base.Init();

        // Bet max and info buttons are wired without null checks, while the lobby and offer wall
        // buttons are optional.
        BetMaxButton.OnUp += UI.UIMaxBet;
        InfoButton.OnUp += UI.ShowHelpDialog;
        if (LobbyButton != null)
        {
            LobbyButton.OnUp += UI.GotoLobby;
        }

        if (OfferWallButton != null)
        {
            // The offer wall button is always hidden in this layout.
            OfferWallButton.gameObject.SetActive(false);
        }

        // Every Init resets the user's bet multiplier to 1.
        UserManager.Instance.User.BetMultiplier = 1;
        GameLogic logic = (GameLogic)FindObjectOfType(typeof(GameLogic));
        CurrentMachine = "None";

        if (logic != null && logic.CurrentSlotMachine != null && logic.CurrentSlotMachine.Config != null)
        {
            CurrentMachine = logic.CurrentSlotMachine.Config.Name;
        }

        // The multiplier is looked up with the config name, or "None", before the SimpleRoot name
        // can replace CurrentMachine below.
        double expMultiplier = UserManager.Instance.GetExpMultiplier(CurrentMachine);

        // The badge appears only for multipliers above 1, for example 2; a value of exactly 1
        // shows nothing. A missing prefab is skipped without error.
        if (expMultiplier > 1)
        {
            GameObject expBadgeObj = Resources.Load<GameObject>("DialogPrefabs/ExpBadge");

            if (expBadgeObj != null)
            {
                expBadgeObj = Util.InstantiateOnParent(expBadgeObj, LevelUI.transform.Find("XPAttach"));
                ExpBadge badge = expBadgeObj.GetComponent<ExpBadge>();
                badge.Init(expMultiplier);
            }
        }

        if (UI.SimpleRoot != null)
        {
            CurrentMachine = UI.SimpleRoot.MachineName;
        }

        // The VIP layout needs the experiment value to be exactly 1 and all three VIP items to
        // exist. The card prefab, its parent and both particle objects are then used without
        // checks.
        if (UserManager.Instance.GetExperiment("VIP_UIv2") == 1 && VIPCardHolder != null && VIPButton != null && VIPCardHolderMask != null)
        {
            VIPCardHolder.OnUp += UIShowVIPMemberDialogCardButton;
            VIPCardHolderMask.OnUp += UIShowVIPMemberDialogCardButton;
            VIPButton.OnUp += UIShowVIPMemberDialogButton;
            // The VIP layout takes the place of the add-credits and bet max buttons.
            AddCreditesButton.gameObject.SetActive(false);
            BetMaxButton.gameObject.SetActive(false);

            GameObject go1 = Util.InstantiateOnParent(VIPCardHolderCardPrefab, VIPCardHolderCard.transform);
            VIPCardHolderCardInstance = go1.GetComponent<VIPCardBorder>();

            go1.transform.localPosition = new Vector3(56.2f, -50.7f, -1);
            go1.transform.localRotation = Quaternion.Euler(0, 0, 270);
            go1.transform.localScale = new Vector3(5f, 5f, 1);

            // Runs after the card instance is assigned, so levelChanged=true also initialises the
            // new card with the current user.
            UpdateVIPUI(true);

            // The card is moved 68.7 units above its rest spot (y 18 against -50.7). It then
            // slides down over 0.5 s after a 0.4 s delay, and the separate sequence plays the card
            // sound 0.5 s in, partway through the slide.
            go1.transform.localPosition = new Vector3(56.2f, 18, -1);
            HOTween.To(go1.transform, 0.5f, new TweenParms().Prop("localPosition", new Vector3(56.2f, -50.7f, -1)).Delay(0.4f).Ease(EaseType.EaseInSine));

            Sequence sequence = new Sequence();
            sequence.AppendInterval(0.5f);
            sequence.AppendCallback(() =>
                {
                    SlotsAudioManager.Instance.Play(Resources.Load("Audio/VIP_Card") as AudioClip);
                });
            sequence.Play();

            ParticleSystemNormal.SetActive(false);
            ParticleSystemVIP.SetActive(true);
        }
        else
        {
            // Without the VIP layout, each VIP item is hidden if present, and the normal particles
            // are used instead of the VIP ones.
            if (VIPCardHolder != null)
            {
                VIPCardHolder.gameObject.SetActive(false);
            }

            if (VIPButton != null)
            {
                VIPButton.gameObject.SetActive(false);
            }

            if (VIPCardHolderMask != null)
            {
                VIPCardHolderMask.gameObject.SetActive(false);
            }

            if (ParticleSystemNormal != null)
            {
                ParticleSystemNormal.SetActive(true);
            }

            if (ParticleSystemVIP != null)
            {
                ParticleSystemVIP.SetActive(false);
            }
        }

        // MACHINE EVENT
        SetupMachineEventUI();

        // MASTERY
        if (MasteryWidget != null)
        {
            // The widget is initialised with the machine name whatever the experiment says; the
            // experiment only controls whether it is visible.
            MasteryWidget.Init(CurrentMachine);

            if (UserManager.Instance.GetExperiment("MachineMastery") > 0)
            {
                MasteryWidget.gameObject.SetActive(true);
            }
            else
            {
                MasteryWidget.gameObject.SetActive(false);
            }
        }

        // DAILY CHALLENGES
        if (UserManager.Instance.GetExperiment("DailyChallenges") == 1)
        {
            // Challenges are refreshed only when the experiment value is exactly 1; otherwise the
            // containers keep whatever state they had.
            UpdateDailyChallenges();
        }

        // Only a MatchX bonus modifier shows the feature bet message; any other modifier, or none,
        // hides it.
        BaseBonusFeatureModifier bonusEvent = GameEventManager.Instance.GetActiveBonusMachineEvent(CurrentMachine, true);

        if ((bonusEvent != null) && (bonusEvent is MatchXBonusFeatureModifier))
        {
            if (FeatureBetMessage != null)
            {
                FeatureBetMessage.SetActive(true);
            }
        }
        else if (FeatureBetMessage != null)
        {
            FeatureBetMessage.SetActive(false);
        }
    }

    /// <summary>
    /// Swaps the achievement display and the level display. Unity's bool test on AchievementUI
    /// means nothing changes when it is missing or destroyed.
    /// </summary>
    public override void SetHighRollerUIState(bool enabled)
    {
        if(AchievementUI)
        {
            if(enabled)
            {
                AchievementUI.gameObject.SetActive(true);
                LevelUI.gameObject.SetActive(false);
            }
            else
            {
                AchievementUI.gameObject.SetActive(false);
                LevelUI.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Without a holder the call does nothing; otherwise the machine level display takes the place
    /// of the normal level display.
    /// </summary>
    public override void EnableMachineLevelUI(int rarity)
    {
        if (MachineLevelUIHolder == null)
        {
            return;
        }

        MachineLevelUI.Rarity = rarity;
        ShowMachineLevelUI = true;
        MachineLevelUIHolder.SetActive(true);
        LevelUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Completing the old tween first puts Credits at its last target, so creditDelta is measured
    /// from there. rollupSpeed is credits per second for a speed-based tween and starts at one bet
    /// per second. If the gain is over 10 bets, the speed is raised to a tenth of the gain, which
    /// caps the time at 10 s. With a bet of 100, a gain of 5000 (50 bets) runs at 500 per second
    /// for 10 s, and a gain of 300 runs at 100 per second for 3 s.
    /// </summary>
    public override void UpdateCredits(double value, bool instant = false, bool UseBetAmount = false)
    {
        if (CreditTween != null)
        {
            CreditTween.Complete();
            CreditTween = null;
        }

        double rollupSpeed = UserManager.Instance.User.BetAmount;
        double creditDelta = value - Credits;
        double increaseMultiplier = creditDelta / rollupSpeed;

        if(increaseMultiplier > 10)
        {
            rollupSpeed = creditDelta / 10;    // cap speed to 10 seconds
        }

        // Bet-based timing is used only when asked for or when instant. Drops, and instant
        // updates, are applied at once without a tween.
        if (UseBetAmount || instant)
        {
            if (value < Credits || instant)
            {
                Credits = value;
            }
            else
            {
                // A positive value from GetRollupSecondsForMultiplier gives a fixed-length linear
                // tween; otherwise the speed-based rate worked out above is used.
                float rollupTime = GetRollupSecondsForMultiplier((creditDelta/UserManager.Instance.User.BetAmount), SlotConfig, true);

                if(rollupTime > 0)
                {
                    CreditTween = HOTween.To(this, rollupTime, new TweenParms().Prop("Credits", new PlugDouble(value)).Ease(EaseType.Linear));
                }
                else
                {
                    CreditTween = HOTween.To(this, (float)rollupSpeed, new TweenParms().Prop("Credits", new PlugDouble(value)).SpeedBased());
                }
            }
        }
        else
        {
            // Duration grows by one second per 60000 credits on top of 5 s and is capped at 10 s.
            // A gain of 120000 takes 7 s, while 600000 works out to 15 s and is capped at 10 s. A
            // decrease gives a negative delta and so a shorter time.
            increaseMultiplier = 5 + creditDelta / (1 * 1000 * 60);

            if ( increaseMultiplier > 10)
            {
                increaseMultiplier = 10;
            }

            CreditTween = HOTween.To(this, (float)increaseMultiplier, new TweenParms().Prop("Credits", new PlugDouble(value)).Ease(EaseType.Linear));
        }
    }

    /// <summary>
    /// Jumps the credit tween to its end value. The field itself is cleared on the next
    /// UpdateCredits.
    /// </summary>
    public override void CompleteUpdateCredits()
    {
        if (CreditTween != null)
        {
            CreditTween.Complete();
        }

        StopUpdateCreditsAnimations();
    }

    /// <summary>
    /// These two methods only pass the call on to BottomUIOverride when one is set.
    /// </summary>
    public override void StartUpdateCreditsAnimations(double amount, bool isSecondaryMachine)
    {
        if (BottomUIOverride != null)
        {
            BottomUIOverride.StartUpdateCreditsAnimations(amount, isSecondaryMachine);
        }
    }

    public override void StopUpdateCreditsAnimations()
    {
        if (BottomUIOverride != null)
        {
            BottomUIOverride.StopUpdateCreditsAnimations();
        }
    }

    /// <summary>
    /// The previous tween is completed first, so Win holds its final value before a delta is added;
    /// with Win 200, a delta of 50 gives 250. WinAmount gets the target at once, while Win animates
    /// towards it.
    /// </summary>
    public override void UpdateWin(double value, bool delta = false, bool instant = false, float manualTime = 0f)
    {
        if (WinTween != null)
        {
            WinTween.Complete();
        }

        double newVal = 0;

        if (!delta)
        {
            newVal = value;
        }
        else
        {
            newVal = Win + value;
        }

        WinAmount = newVal;

        if (instant)
        {
            Win = newVal;
        }
        else if (manualTime > 0)
        {
            WinTween = new Sequence();
            WinTween.Append(HOTween.To(this, manualTime, new TweenParms().Prop("Win", new PlugDouble(newVal)).Ease(EaseType.Linear)));
            WinTween.Play();
        }
        else
        {
            // With a bet of 100 and a win of 1000, the multiplier is 10. A positive time from the
            // config then drives a fixed-length linear tween.
            double multiplier = newVal / UserManager.Instance.User.BetAmount;
            float timeInSeconds = GetRollupSecondsForMultiplier(multiplier, SlotConfig, true);

            if (timeInSeconds > 0)
            {
                manualTime = timeInSeconds;
                WinTween = new Sequence();
                WinTween.Append(HOTween.To(this, manualTime, new TweenParms().Prop("Win", new PlugDouble(newVal)).Ease(EaseType.Linear)));
                WinTween.Play();
            }
            else
            {
                double rollupSpeed = UserManager.Instance.User.BetAmount;	// rollup speed expressed in amount of time per iteration (ex: N credits/second)
                double rollupMulti = newVal / rollupSpeed;					// the amount of time it would take to rollup at rollup increment speed

                if (rollupMulti > 1.5)  // 1.5 bet speed is standard, some wins get sped up
                {
                    // NOTE: the math here: RollupSpeed*RollupMulitplier = N.  N/Speed = Time

                    rollupSpeed = (newVal / 1.5f);
                }

                // Without the override below, a 10× win runs at 1000/1.5 ≈ 667 credits per second
                // and takes 1.5 s. With VariableWinSpeed on, the speed goes back to one bet per
                // second, so the same win takes 10 s.
                UXConfig ux = PlatformConstants.GetConfig<UXConfig>();

                if (ux != null)
                {
                    if(ux.VariableWinSpeed)
                    {
                        rollupSpeed = UserManager.Instance.User.BetAmount;   // use the default rollup time
                    }
                }

                WinTween = new Sequence();
                WinTween.Append(HOTween.To(this, (float)rollupSpeed, new TweenParms().Prop("Win", new PlugDouble(newVal)).SpeedBased()));
                WinTween.Play();
            }
        }
    }

    public override void CompleteUpdateWin()
    {
        if (WinTween != null)
        {
            WinTween.Complete();
        }
    }

    public override void UpdateBetButton(bool canIncrease, bool canDecrease)
    {
    }

    /// <summary>
    /// Text changes are applied with Commit on each tk2d text mesh.
    /// </summary>
    public override void UpdateCreditText(double credits)
    {
        CreditDisplay.text = Util.CreditFormat(credits, false, false, Util.DecimalFormat.NoDecimals);
        CreditDisplay.Commit();
    }

    /// <summary>
    /// The same formatted text goes to the normal display, the progressive display and, if present,
    /// the override.
    /// </summary>
    public override void UpdateWinText(double win)
    {
        string str = Util.CreditFormat(win, false, false, Util.DecimalFormat.NoDecimals);

        WinDisplay.text = str;
        WinDisplay.Commit();

        WinDisplayProgressive.text = Util.CreditFormat(win, false, false, Util.DecimalFormat.NoDecimals);
        WinDisplayProgressive.Commit();

        if (BottomUIOverride != null)
        {
            BottomUIOverride.UpdateWinDisplay(str);
        }
    }

    public override void UpdateBetText(double bet)
    {
        string str = Util.CreditFormat(bet, false, false, Util.DecimalFormat.NoDecimals);
        UpdateBetString(str);
    }

    /// <summary>
    /// Shared by UpdateBetText and SetSpinButtonState, so every bet string reaches both displays
    /// and the override.
    /// </summary>
    public override void UpdateBetString(string text)
    {
        BetDisplay.text = text;
        BetDisplay.Commit();

        BetDisplayProgressive.text = text;
        BetDisplayProgressive.Commit();

        if (BottomUIOverride != null)
        {
            BottomUIOverride.UpdateBetDisplay(text);
        }
    }

    /// <summary>
    /// All three button texts are hidden first, and each case shows only what it needs. An unknown
    /// state string leaves them hidden, changes no bet display and still reaches the override call
    /// at the end.
    /// </summary>
    public override void SetSpinButtonState(string state, string freeSpinText = "")
    {
        AutoSpinTextObject.SetActive(false);

        if(FreeSpinButtonText != null)
        {
            FreeSpinButtonText.gameObject.SetActive(false);
        }

        SpinTextObject.SetActive(false);

        switch (state)
        {
            case SPIN_BUTTON_STATE_DEFAULT:

                // StartReenableSleep here and CancelReenableSleep in the other cases are paired
                // with NeverSleep, so the screen is kept awake only while free spins or autospin
                // run.
                StartReenableSleep();

                SpinImageButton.SetState((int)SpinButtonState.SPINBUTTON_DEFAULT);

                BetLabel.text = "BET";
                BetLabelProgressive.text = "BET";

				string default_bet = Util.CreditFormat(Bet, false, false, Util.DecimalFormat.NoDecimals);

				UpdateBetString(default_bet);

				if (BetDisplayGrayText != null)
                {
                    // The gray texts show placeholder digits behind the real bet: seven for a bet
                    // and four for a free spin count.
                    BetDisplayGrayText.text = "0,000,000";
                }

                if (BetDisplayGrayTextProgressive != null)
                {
                    BetDisplayGrayTextProgressive.text = "0,000,000";
                }

                break;

            case SPIN_BUTTON_STATE_FREESPIN:

                if(FreeSpinButtonText != null)
                {
                    FreeSpinButtonText.gameObject.SetActive(true);
                    FreeSpinButtonText.text = freeSpinText;
                    FreeSpinButtonText.Commit();
                }

                CancelReenableSleep();
                Screen.sleepTimeout = SleepTimeout.NeverSleep;

                SpinImageButton.SetState((int)SpinButtonState.SPINBUTTON_FREE);

                BetLabel.text = "FREE SPIN(S)";
                BetLabelProgressive.text = "FREE SPIN(S)";

                // In free spins, the bet field shows the given free spin text in place of the bet
                // amount.
                BetDisplay.text = freeSpinText;
                BetDisplayProgressive.text = freeSpinText;

                if (BetDisplayGrayText != null)
                {
                    BetDisplayGrayText.text = "0,000";
                }

                if (BetDisplayGrayTextProgressive != null)
                {
                    BetDisplayGrayTextProgressive.text = "0,000";
                }

                break;

            case SPIN_BUTTON_STATE_AUTOSPIN:

                CancelReenableSleep();
                Screen.sleepTimeout = SleepTimeout.NeverSleep;

                SpinImageButton.SetState((int)SpinButtonState.SPINBUTTON_AUTOSPIN);

                BetLabel.text = "BET";
                BetLabelProgressive.text = "BET";

				string bet = Util.CreditFormat(Bet, false, false, Util.DecimalFormat.NoDecimals);

				// Unlike the default case, this writes the displays directly, so the override gets
				// the bet only through the final SetSpinButtonState call.
				BetDisplay.text = bet;
                BetDisplayProgressive.text = bet;

                if (BetDisplayGrayText != null)
                {
                    BetDisplayGrayText.text = "0,000,000";
                }

                if (BetDisplayGrayTextProgressive != null)
                {
                    BetDisplayGrayTextProgressive.text = "0,000,000";
                }

                double freeSpinCount = UserManager.Instance.User.GetResource("mailFreespins").Count;

                // Any positive count of "mailFreespins" shows FREE in place of the
                // numeric bet.
                if (freeSpinCount > 0)
                {
                    UpdateBetString("FREE");
                }

                break;
        }

        if (BottomUIOverride != null)
        {
            // The override always gets the raw state, the text and the current Bet, whichever case
            // ran.
            BottomUIOverride.SetSpinButtonState(state, freeSpinText, Bet);
        }
    }

    public override void ShowProgressiveUI()
    {
        base.ShowProgressiveUI();

        // With progressives on, the non-progressive meter stays visible only when the
        // DeluxeProgressives flag is set, and it is hidden if there is no UXConfig. Otherwise it
        // is shown unless an event progressive is running.
        if (IsProgessiveEnabled == true)
        {
            UXConfig ux = PlatformConstants.GetConfig<UXConfig>();
            bool showNoneProgressiveMeter = ux != null ? ux.DeluxeProgressives : false;
            NonProgressiveUI.SetActive(showNoneProgressiveMeter);
        }
        else
        {
            NonProgressiveUI.SetActive(!IsEventProgessiveEnabled);
        }
    }

    public override void HideProgressiveUI()
    {
        base.HideProgressiveUI();
        // Hiding progressives always brings back the non-progressive meter.
        NonProgressiveUI.SetActive(true);
    }

    /// <summary>
    /// Both containers must exist or nothing happens. The click handler is removed before it is
    /// added, so repeated calls leave a single subscription. Reaching the required count hides the
    /// panel; for example, 3 completed out of 3 required hides it.
    /// </summary>
    public void UpdateDailyChallenges()
    {
        if (ChallengeContainer != null && DailyChallengeContainer != null)
        {
            UpdateDailyMinBetText(UserManager.Instance.User.BetAmount);

            if (ChallengeManager.Instance.VisibleChallenges.Count > 0)
            {
                int curCompleted = ChallengeManager.Instance.GetCompletedRepeatableChallenges(UserManager.Instance.User);
                int totalChallenges = GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum;

                ChallengeContainer.SetActive(false);
                DailyChallengeContainer.SetActive(true);
                DailyChallenge.OnClick -= DailyChallengeOnClick;
                DailyChallenge.OnClick += DailyChallengeOnClick;
                DailyChallengeCompleted.text = curCompleted.ToString();
                DailyChallengeTotal.text = "/" + totalChallenges;

                if(BottomUIOverride != null)
                {
                    BottomUIOverride.UpdateDailyChallenges(curCompleted, totalChallenges);
                }

                if (curCompleted >= totalChallenges)
                {
                    HideDailyChallenges();
                }
            }
            else
            {
                HideDailyChallenges();
            }
        }
    }

    public void HideDailyChallenges()
    {
        if (DailyChallengeContainer != null)
        {
            DailyChallengeContainer.SetActive(false);
        }

        if(BottomUIOverride != null)
        {
            BottomUIOverride.HideDailyChallenges();
        }
    }

    /// <summary>
    /// Uses the first in-progress challenge and its first minimum bet. A bet of 50 against a
    /// minimum of 100 shows "Min Bet: 100", and a bet of 100 clears the text. Without a challenge
    /// or label, the text and override are left as they were.
    /// </summary>
    public void UpdateDailyMinBetText(double newBet)
    {
        Challenge challenge = ChallengeManager.Instance.GetFirstInProgressChallenge(UserManager.Instance.User);

        if (challenge != null && DailyChallengeMinBet != null)
        {
            double minBet = challenge.MinBets[0];

            if (newBet < minBet)
            {
                DailyChallengeMinBet.text = "Min Bet: " + challenge.MinBets[0];
            }
            else
            {
                DailyChallengeMinBet.text = string.Empty;
            }

            if (BottomUIOverride != null)
            {
                BottomUIOverride.UpdateDailyMinBetText(DailyChallengeMinBet.text);
            }
        }
    }

    public void DailyChallengeOnClick()
    {
        // The class name is passed as the source string for the challenge dialog.
        ChallengeManager.Instance.InitChallengeDialog(UI, null, "ClassicMachineSpecificUI", null);
    }

    /// <summary>
    /// The two wrappers differ only in the source tag they report, which tells the card apart from
    /// the button.
    /// </summary>
    void UIShowVIPMemberDialogCardButton()
    {
        UIShowVIPMemberDialog("MachineCardButton");
    }

    void UIShowVIPMemberDialogButton()
    {
        UIShowVIPMemberDialog("MachineButton");
    }

    /// <summary>
    /// The card slot is hidden while the dialog is open and shown again when it closes. Each new
    /// dialog gets its own close subscription.
    /// </summary>
    public override VIPMemberDialog UIShowVIPMemberDialog(string source, bool showIntro = false)
    {
        VIPMemberDialog dialog = UI.ShowVIPMemberDialog(showIntro, Vector3.zero, source, VIPMemberDialog.AnimationType.CardSlot, VIPMemberDialogOnOpen, false);
        dialog.OnDialogClosed += VIPMemberDialogOnClose;
        return dialog;
    }

    public void VIPMemberDialogOnOpen()
    {
        VIPCardHolderCard.SetActive(false);
    }

    public void VIPMemberDialogOnClose()
    {
        VIPCardHolderCard.SetActive(true);
    }

    public override void UpdateVIPUI(bool levelChanged = false)
    {
        int curTierIndex = UserManager.Instance.User.GetVIPTierIndex();
        User user = UserManager.Instance.User;
		VIPConfig vipConf = PlatformConstants.GetConfig<VIPConfig>();

		// A missing VIPConfig throws, and that includes the call made from Init in the VIP layout.
		if (vipConf == null)
        {
			throw new InvalidOperationException("VIPConfig not defined to show VIPMemberDialog");
		}

        // handle level bar
        double numPoints = user.GetVIPPoints();
		int idx = user.GetVIPTierIndex(vipConf.Tiers);
		VIPTier[] tiers = vipConf.Tiers;
		// At the top tier the next index is clamped to the current one, so ptsDelta is 0 and the
		// bar stays full.
		int idxNext = idx + 1;
		if (idxNext >= tiers.Length)
			idxNext = tiers.Length - 1;

		VIPTier tier = tiers[idx];
		VIPTier tierNext = tiers[idxNext];

		int ptsDelta = tierNext.PointRequirement - tier.PointRequirement;
		float percent = 1.0f;
		// With the tier at 1000, the next tier at 5000 and 3000 points, the bar is
		// (3000-1000)/4000 = 0.5. Points are truncated to int before the subtraction.
		if (ptsDelta != 0)
			percent = (float)((int)numPoints - tier.PointRequirement) / (float)ptsDelta;

        // The format adds thousands separators, so the example reads "3,000 / 5,000".
        VIPLevelText.text = string.Format("{0:#,###0}", numPoints) + " / " + string.Format("{0:#,###0}", tierNext.PointRequirement);
        VIPLevelBar.transform.localScale = new Vector3(percent, 1, 1);

        if (levelChanged && VIPCardHolderCardInstance != null)
        {
            VIPCardHolderCardInstance.Init(user);
        }
    }

    /// <summary>
    /// Completing an earlier flight first runs its reset callback, so the saved rotation and
    /// position below are the resting ones.
    /// </summary>
    public void TriggerMachineEventResourceDoober()
    {
        if (MachineEventResourceDooberTween != null)
        {
            MachineEventResourceDooberTween.Complete();
            MachineEventResourceDooberTween = null;
        }

        MachineEventResourceDoober.gameObject.SetActive(true);

        Quaternion originalRotation = MachineEventResourceDoober.transform.localRotation;
        Vector3 originalPosition = MachineEventResourceDoober.transform.localPosition;

        // The target x and y are the resource text's position plus 25 each, and the doober's own z
        // is kept.
        Vector3 transformedPosition = new Vector3(
            MachineEventTopResourceText.transform.position.x + 25,
            MachineEventTopResourceText.transform.position.y + 25,
            originalPosition.z
        );

        // The relative rotation of 540 degrees gives one and a half turns during the 1 s flight.
        // On completion the doober is hidden, put back where it started, and the bottom widget is
        // refreshed.
        MachineEventResourceDooberTween = HOTween.To
        (
            MachineEventResourceDoober.transform,
            1f,
            new TweenParms()
                .Prop("localRotation", Quaternion.Euler(0f, 0f, 540f), true)
                .Prop("localPosition", transformedPosition)
                .Ease(EaseType.EaseInOutSine)
                .OnComplete(() =>
                {
                    MachineEventResourceDoober.gameObject.SetActive(false);
                    MachineEventResourceDoober.transform.localRotation = originalRotation;
                    MachineEventResourceDoober.transform.localPosition = originalPosition;
                    UpdateMachineEventUI(false);
                })
                .Ease(EaseType.EaseInSine)
        );

        ActiveMachineEvent.PlaySound(MachineEventSound.RESOURCE_DROP);
    }

    public void UpdateMachineEventUIAll()
    {
        UpdateMachineEventUI(true);
        UpdateMachineEventUI(false);
    }

    /// <summary>
    /// Refreshes the top widget (tokens held against the raffle's count, grayed while the bet is
    /// under the event's minimum, pulsing while a round can open) or the bottom one (eligible or
    /// not at this bet).
    /// </summary>
    private void UpdateMachineEventUI(bool top)
    {
        if (ActiveMachineEvent == null || MachineEventTop == null || MachineEventBottom == null)
        {
            return;
        }

        // Eligibility is a bet at or above the event's minimum; for example, a bet of 100 with a
        // minimum of 100 counts as eligible.
        double tokens = UserManager.Instance.User.GetResource(ActiveMachineEvent.Resource).Count;
        bool eligible = Bet >= ActiveMachineEvent.MinBet;
        if (!top)
        {
            MachineEventBottomEligible.gameObject.SetActive(eligible);
            MachineEventBottomIneligible.gameObject.SetActive(!eligible);
            return;
        }

        // Shows tokens held against the raffle's count, for example "3/5".
        MachineEventTopResourceText.text = tokens + "/" + ActiveMachineEvent.Raffle.TriggerCount;
        tk2dBaseSprite[] sprites = { MachineEventTopResourceImage, MachineEventTopIcon, MachineEventTopMessageImage, MachineEventTopFrame };
        for (int i = 0; i < sprites.Length; i++)
        {
            if (sprites[i] != null)
            {
                // A color is cached only the first time its index is seen, so turning gray later
                // never overwrites the stored color.
                if (!MachineEventTopOriginalColors.ContainsKey(i))
                {
                    MachineEventTopOriginalColors[i] = sprites[i].color;
                }
                sprites[i].color = eligible ? MachineEventTopOriginalColors[i] : GRAY;
            }
        }

        bool ready = ActiveMachineEvent.Raffle.IsTriggered(tokens);
        // The pulse loops forever: 0.5 s growing to 110% and 0.5 s shrinking back. It starts only
        // once, while MachineEventReadyTween is null.
        if (ready && MachineEventReadyTween == null)
        {
            MachineEventTopOriginalScale = MachineEventTop.transform.localScale;
            MachineEventReadyTween = new Sequence(new SequenceParms().Loops(-1));
            MachineEventReadyTween.Append(HOTween.To(MachineEventTop.transform, 0.5f, new TweenParms().Prop("localScale", MachineEventTopOriginalScale * 1.1f)));
            MachineEventReadyTween.Append(HOTween.To(MachineEventTop.transform, 0.5f, new TweenParms().Prop("localScale", MachineEventTopOriginalScale)));
            MachineEventReadyTween.Play();
        }
        else if (!ready && MachineEventReadyTween != null)
        {
            // When the raffle is no longer ready, the saved scale is restored before the pulse is
            // killed.
            MachineEventTop.transform.localScale = MachineEventTopOriginalScale;
            MachineEventReadyTween.Kill();
            MachineEventReadyTween = null;
        }
    }

    private void SetupMachineEventUI()
    {
        // The color cache is made new on every setup, before any event is chosen.
        MachineEventTopOriginalColors = new Dictionary<int, Color>();

        if (MachineEventTop != null && MachineEventBottom != null)
        {
            if (MachineEventManager.Instance.IsFeatureEnabled())
            {
                ActiveMachineEvent = MachineEventManager.Instance.GetActiveEventForMachine(CurrentMachine);

                if (ActiveMachineEvent != null)
                {
                    // The click handler is attached only when this machine has an active event,
                    // and it is removed when there is none.
                    MachineEventTop.OnClick += OnMachineEventTopClicked;
                    MachineEventTop.gameObject.SetActive(true);
                    MachineEventBottom.SetActive(true);
                }
                else
                {
                    MachineEventTop.OnClick -= OnMachineEventTopClicked;
                    MachineEventTop.gameObject.SetActive(false);
                    MachineEventBottom.SetActive(false);
                }

                // Both widgets are refreshed at once, without waiting for FixedUpdate.
                UpdateMachineEventUIAll();
            }
            else
            {
                MachineEventTop.gameObject.SetActive(false);
                MachineEventBottom.SetActive(false);
            }
        }
    }

    private void OnMachineEventTopClicked()
    {
        // A running pulse means the raffle was ready at the last refresh, so a click stops the
        // pulse and tries the bonus. If still ready, the next FixedUpdate starts the pulse again;
        // without a pulse, the click opens the event's info dialog.
        if (MachineEventReadyTween != null)
        {
            MachineEventTop.transform.localScale = MachineEventTopOriginalScale;
            MachineEventReadyTween.Kill();
            MachineEventReadyTween = null;

            MachineEventManager.Instance.TriggerBonusAttempt(CurrentMachine);
        }
        else
        {
            MachineEventManager.Instance.ShowInfoDialogForMachine(CurrentMachine);
        }
    }
}
