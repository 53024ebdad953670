// This is a dirty hack to get from having to attach an instance of this script to all machine
// UI prefabs. Until we clean up the polymorphism, all non-default machine specific UI's
// should really be derived from this class.

using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;
using Holoville.HOTween.Plugins.Core;

// Don't store references to non-concrete derived classes.
// i.e. don't store BaseMachineSpecificUI. Store SlantMachineUI.
// i.e. don't store StandardMachineUI. Store LightningRoulette.

public abstract class BaseMachineSpecificUI : MonoBehaviour
{
    public enum SpinImageState
    {
        Default,
        AutoSpin,
        FreeSpin
    }

    public enum UpdateChallangeUISource
    {
        Default,
        Bet,
        Click
    }

    /// <summary>
    /// Scene-wide UILogic located in Init. The button subscriptions in Init and the dialog calls go
    /// through it, and UpdateChallengeUI returns early while it is still null.
    /// </summary>
    protected UILogic UI;
    [Header("BASE UI ELEMENTS")]
    public GameObject BottomUIAnchor;
    /// <summary>
    /// Component instance created by InitBottomUIOverride from BottomUIOverrideGO. While it is
    /// non-null, most win, bet, challenge and scale calls below are also forwarded to it.
    /// </summary>
    public BaseBottomUI BottomUIOverride;
    /// <summary>
    /// Prefab stored by SetBottomUIOverride. Init checks it to choose between instantiating the
    /// override bottom UI and applying machine-specific scales to the machine root.
    /// </summary>
    public GameObject BottomUIOverrideGO;
    public string BottomUIText;
    /// <summary>
    /// Passed through unchanged to BaseBottomUI.InitOverrideUI. It stays null when
    /// SetBottomUIOverride is called without a builder.
    /// </summary>
    private GenericMachineBuilder Builder;
    public tk2dUIItem DoubleOrNothingButton;
    public tk2dUIItem WatchToEarnButton;
    public tk2dTextMesh CreditDisplay;
    public tk2dTextMesh BetDisplay;
    public tk2dTextMesh WinDisplay;
    public tk2dTextMesh ResourceDisplay;
    /// <summary>
    /// Key handed to User.GetResource by UpdateResource to fill ResourceDisplay.
    /// </summary>
    public string ResourceName;
    public tk2dSprite MachineHUD;
    public tk2dUIItem AchievementButton;
    public tk2dTextMesh FireText;
    public tk2dTextMesh WaterText;
    public tk2dTextMesh LightningText;
    public GameObject AchievementUI;
    public GameObject MachineLevelUIHolder;
    public DooberEmitter MachineCreditEmitter;
    public LevelUI LevelUI;
    public LevelUI MachineLevelPlayerXPUI;
    public MachineLevelUI MachineLevelUI;
    public DooberEmitter SpinDooberEmitter;
    public DooberEmitter BetDooberEmitter;

    public tk2dTextMesh MiniJackpot;
    public tk2dTextMesh MajorJackpot;
    public tk2dTextMesh GrandJackpot;

    public GameObject ProgressiveUI;
    public GameObject GreenProgressiveToaster;
    public tk2dTextMesh GreenProgressiveToasterDescText;
    public GameObject RedProgressiveToaster;
    public tk2dTextMesh RedProgressiveToasterDescText;
    public tk2dTextMesh RedProgressiveToasterBetText;
    /// <summary>
    /// Set by InitProgressives from GameLogic.IsMachineProgressive. On its own, it gates the red
    /// and colored jackpot text in SetProgressiveUIRed and SetProgressiveUIColored.
    /// </summary>
    public bool IsProgessiveEnabled;
    /// <summary>
    /// Set only when a jackpot event modifier applies to a machine that is not itself progressive.
    /// Either flag lets ModifyProgressiveUI run, and this flag forces the progressive widgets on in
    /// ShowProgressiveUI.
    /// </summary>
    protected bool IsEventProgessiveEnabled;

    /// <summary>
    /// Colors restored by SetProgressiveUIColored after a red state. If left as Color.clear in the
    /// inspector, CheckJackpotColors fills them from the text meshes' current colors.
    /// </summary>
    public Color MiniJackpotColor;
    public Color MajorJackpotColor;
    public Color GrandJackpotColor;
    /// <summary>
    /// Bet threshold compared with the user's BetAmount. While it is zero,
    /// ModifyProgressiveUI(bool) does nothing, and UpdateProgressiveJackpotEventUI treats every bet
    /// as qualifying.
    /// </summary>
    double ProgressiveMinQualifyingBet;

    public ProgressiveJackpotMachineGUI MachineProgressiveJackpotGUI;

    public MachineMasteryUIWidget MasteryWidget;

    public tk2dSlicedSprite SpinButtonArt;
    public tk2dTextMesh FreeSpinButtonText;
    public GameObject SpinTextObject;
    public GameObject AutoSpinTextObject;
    public AudioClip SpinAudio;
    public AudioSource SpinAudioSrc;

    public tk2dUIItem SaleHUDButton;
    public tk2dTextMesh SaleHUDButtonText;

    public tk2dUIItem BetAddButton;
    public tk2dUIItem BetSubtractButton;
    public tk2dUIItem AddCreditesButton;
    public tk2dUIItem MenuButton;
    public tk2dUIItem MenuButtonSM;
    public UIBadge MenuBadge;
    public tk2dUIItem SpinButton;

    public tk2dTextMesh MessageText;

    public tk2dUIItem ChallengeUI;
    public GameObject ChallengeProgressBar;
    public tk2dTextMesh ChallengeProgressPercent;
    public tk2dTextMesh ChallengeIneligibleText;
    public tk2dSlicedSprite ChallengeProgressSprite;
    public tk2dSlicedSprite ChallengeProgressGlow;
    /// <summary>
    /// Full-size bar dimensions cached in Init. ChallengeProgress scales only the x component by
    /// the progress fraction, and it leaves the sprite untouched while x is still zero.
    /// </summary>
    protected Vector2 ChallengeProgressBarDimensions;

    /// <summary>
    /// UTC time at which the glow fade-out started. OnChallengeProgress compares it against a 2
    /// second window to decide whether a new progress event still animates.
    /// </summary>
    protected DateTime challengeProgressGlowTimer = DateTime.MinValue;

    /// <summary>
    /// Divisor for the challenge progress fraction, computed in UpdateChallengeUI before
    /// ChallengeProgress is assigned. Zero keeps the fraction at 0 instead of dividing.
    /// </summary>
    protected double ChallengeGoal;

    public AudioClip[] BetButtonSounds;
    public AudioClip[] BetButtonSoundsDown;

    public BetTooltip BetTooltipPrefab;
    /// <summary>
    /// Created in Init from BetTooltipPrefab under this object's parent, and destroyed again in
    /// OnDestroy.
    /// </summary>
    public BetTooltip BetTooltipInstance { get; private set; }

    public SlotConfig SlotConfig { get; set; }

    /// <summary>
    /// Switched in opposite directions by ShowIdleLights, so that exactly one of the two sets is
    /// lit. Both arrays must be assigned.
    /// </summary>
    public GameObject[] IdleLights;
    public GameObject[] SpinLights;

    public GameObject BottomUI;
    
    public BasicFeatureUI BasicFeatureUI { get; set; }

    public MasteryToasterUI MasteryToaster;
    /// <summary>
    /// On-screen local position captured in Init before the toaster is pushed off screen.
    /// ShowMasteryToaster tweens back to it, and HideMasteryToaster moves 100 units above it.
    /// </summary>
    private Vector3 MasteryToasterPosition;
    private Holoville.HOTween.Tweener MasteryToasterTween;

    [Header("BASIC BONUS FEATURES")]
    public GameObject BasicFeatureUILayer;

    [Header("INBOX")]
    public tk2dUIItem InboxButton;
    public UIBadge InboxBadge;

    /// <summary>
    /// Set by EnableMachineLevelUI. From then on, UpdateExp drives MachineLevelPlayerXPUI instead
    /// of LevelUI.
    /// </summary>
    protected bool ShowMachineLevelUI;

    /// <summary>
    /// The one running credit rollup. Each new rollup, spin clear or completion first completes it,
    /// so Credits jumps to that tween's target before anything else changes.
    /// </summary>
    protected Holoville.HOTween.Tweener CreditTween;
    /// <summary>
    /// Either the win-display scale pulse from UpdateWin or the delayed reset from FlashWin.
    /// Starting either one completes the previous sequence first.
    /// </summary>
    protected Holoville.HOTween.Sequence WinTween;

    private float challengeGlowAlpha = 0f;
    private double challengeProgress;
    /// <summary>
    /// State strings that SetSpinButtonState switches on. Any other string leaves every spin label
    /// hidden and the button art unchanged.
    /// </summary>
    public const string SPIN_BUTTON_STATE_DEFAULT = "default";
    public const string SPIN_BUTTON_STATE_FREESPIN = "freespin";
    public const string SPIN_BUTTON_STATE_AUTOSPIN = "autospin";

    /// <summary>
    /// Glow fade-out tween. It is set when the bar tween finishes and cleared when the fade ends,
    /// so being non-null means a fade is active or was just started.
    /// </summary>
    protected Holoville.HOTween.Tweener existingChallengeBarGrow = null;
    /// <summary>
    /// Bar fill tween started by OnChallengeProgress. KillChallengeBarTweens stops it when
    /// UpdateChallengeUI sets the progress directly.
    /// </summary>
    protected Holoville.HOTween.Tweener existingChallengeBarTween = null;

    protected BaseMachineSpecificUI() { }

    // Property is a workaround for Addresser because HOTweens couldn't find the property
    public double Credits
    {
        get
        {
            return credits;
        }

        set
        {
            // HOTween writes this property by name on every tween step, so each intermediate
            // rollup value is redrawn through UpdateCreditText.
            this.credits = value;
            UpdateCreditText(this.credits);
        }
    }
    /// <summary>
    /// Backing value for Credits. Only the Credits setter also redraws CreditDisplay.
    /// </summary>
    double credits;

    // for secondary machine storing win amount. we want it to be available in CompleteUpdateWin
    public double WinAmount { get; set; }

    // Property is a workaround for Addresser because HOTweens couldn't find the property
    public double Win
    {
        get
        {
            return win;
        }

        set
        {
            // Assigning Win, including the zero set by FlashWin's delayed callback, redraws
            // WinDisplay and the override's win box.
            this.win = value;
            UpdateWinText(this.win);
        }
    }
    double win;

    /// <summary>
    /// Redraws the win text from the stored value without changing it or touching WinAmount.
    /// </summary>
    public void FinalizeWin()
    {
        UpdateWinText(win);
    }

    // Property is a workaround for Addresser because HOTweens couldn't find the property
    public double Bet
    {
        get
        {
            return bet;
        }

        set
        {
            // Besides redrawing the bet text, the setter passes the bet to ChallengeManager. It
            // then refreshes the challenge UI with source Bet, which keeps the first-time
            // challenge dialog from opening just because the bet changed.
            this.bet = value;
            UpdateBetText(value);

            ChallengeManager.Instance.SetBet(bet);
            UpdateChallengeUI(UpdateChallangeUISource.Bet);
        }
    }
    double bet;

    /// <summary>
    /// Unity calls Start once before the first Update. Init is virtual, so a subclass override
    /// replaces all of the wiring in Init unless it calls the base version.
    /// </summary>
    void Start()
    {
        Init();
    }

    /// <summary>
    /// Shows the jackpot event amount unless jackpot updates are paused by a win display. The
    /// amount is the ProgressiveJackpotEventAmount resource times GetJackpotEventScale, so a
    /// resource of 1,000 at scale 3 shows 3,000. The text turns red while the current bet is below
    /// ProgressiveMinQualifyingBet.
    /// </summary>
    protected void UpdateProgressiveJackpotEventUI()
    {
        if (!m_progressiveJackpotsPaused && PersistedLogicManager.Instance != null && PersistedLogicManager.Instance.JackpotEventEnabled)
        {
            double eventJackpot = UserManager.Instance.User.GetResource("ProgressiveJackpotEventAmount").Count * GetJackpotEventScale();
            if (UserManager.Instance.User.BetAmount >= ProgressiveMinQualifyingBet)
            {
                GrandJackpot.color = GrandJackpotColor;
            }
            else
            {
                GrandJackpot.color = Color.red;
            }
            GrandJackpot.text = string.Format("{0:n0}", eventJackpot);
            // Assigning through the property rewrites GrandJackpot.text with the same value and
            // also pushes the amount to MachineProgressiveJackpotGUI.
            JackpotTweenValue = eventJackpot;
        }
    }

    public UILogic GetUILogic()
    {
        return UI;
    }

    /// <summary>
    /// Chooses between two jackpot paths for the machine: a machine-level progressive with a
    /// configured minimum bet, or a jackpot event modifier with per-machine minimum bets.
    /// SlotConfig should be assigned before this call, because MachineProgressiveJackpotGUI.Init
    /// receives it on both paths.
    /// </summary>
    public void InitProgressives(string machineName)
    {
        IsProgessiveEnabled = GameLogic.IsMachineProgressive(machineName);
        if (IsProgessiveEnabled)
        {
            ProgressiveMinQualifyingBet = GameConfig.Instance.GetProgressiveConfigForMachine(machineName).MinBet;
            UpdateProgressiveUI(machineName);
            if (MachineProgressiveJackpotGUI != null)
            {
                MachineProgressiveJackpotGUI.Init(SlotConfig);
            }
            ShowProgressiveUI();
            // Returning here keeps an event modifier from also being applied to a machine that is
            // already progressive.
            return;
        }

        // Hidden first. The event path below shows the widgets again when a qualifying modifier
        // exists.
        HideProgressiveUI();
        JackpotMachine modifier = GameEventManager.Instance.GetFirstJackpotFeatureModifierByMachine(machineName);
        // The event path needs a modifier with positive minimum and maximum jackpot amounts, and
        // the persisted jackpot event switch must be on.
        if (modifier != null && modifier.MinJackpotAmount > 0 && modifier.MaxJackpotAmount > 0 && PersistedLogicManager.Instance.JackpotEventEnabled)
        {
            // MinBets is indexed in parallel with Machines. With Machines ["A", "B"] and MinBets
            // [100, 500], machine "B" gets a threshold of 500. If the machine is not listed, the
            // threshold keeps its previous value.
            int machineIndex = modifier.Machines.IndexOf(machineName);
            if (machineIndex != -1)
            {
                ProgressiveMinQualifyingBet = modifier.MinBets[machineIndex];
            }
            if (MachineProgressiveJackpotGUI != null)
            {
                MachineProgressiveJackpotGUI.Init(SlotConfig);
            }
            IsEventProgessiveEnabled = true;
            ShowProgressiveUI();
            // On this path IsProgessiveEnabled is false, so SetProgressiveUIRed returns at once
            // and the visible change is the red minimum-bet toaster.
            if (UserManager.Instance.User.BetAmount < ProgressiveMinQualifyingBet)
            {
                ModifyProgressiveUI(true);
            }
        }
        else
        {
            HideProgressiveUI();
        }
    }

    /// <summary>
    /// The new modifier hides Object.GetType. Calls through a reference typed as this class, or a
    /// subclass, reach this virtual and get an empty string here. Calls through an object reference
    /// still reach System.Object.GetType.
    /// </summary>
    public new virtual string GetType()
    {
        return string.Empty;
    }

    public float ChallengeGlowAlpha
    {
        get
        {
            return challengeGlowAlpha;
        }
        // HOTween tweens this by name. The value becomes the alpha of a white tint on the glow
        // sprite, and it is forwarded to the override only when that glow sprite exists.
        set
        {
            challengeGlowAlpha = value;
            if (ChallengeProgressGlow != null)
            {
                ChallengeProgressGlow.color = new Color(1f, 1f, 1f, value);

                if (BottomUIOverride != null)
                {
                    // sync progress the same as the progress bar doesn steps
                    BottomUIOverride.SetChallengeGlowAlpha((float)this.challengeGlowAlpha);
                }
            }
        }
    }

    public double ChallengeProgress
    {
        get
        {
            return this.challengeProgress;
        }
        set
        {
            // The fraction is progress divided by goal, without clamping. For example, 250 of
            // 1,000 gives 0.25, a bar a quarter of the cached width, and "25%". A progress of
            // 1,200 would give 1.2 and "120%".
            this.challengeProgress = value;

            float progress = 0;
            if (this.ChallengeGoal != 0)
            {
                progress = (float)(this.challengeProgress / this.ChallengeGoal);
            }
            if (ChallengeProgressBarDimensions.x > 0)
            {
                ChallengeProgressSprite.dimensions = new Vector2(ChallengeProgressBarDimensions.x * progress, ChallengeProgressBarDimensions.y);
                if (ChallengeProgressGlow != null)
                    ChallengeProgressGlow.dimensions = new Vector2(ChallengeProgressBarDimensions.x * progress, ChallengeProgressBarDimensions.y);
            }
            if (ChallengeProgressPercent != null)
            {
                ChallengeProgressPercent.text = String.Format("{0:N0}%", Math.Floor(progress * 100));
                ChallengeProgressPercent.Commit();
            }

            if (BottomUIOverride != null)
            {
                BottomUIOverride.SetChallengeProgress(progress);
            }
        }

    }

    /// <summary>
    /// Handles ChallengeManager progress events. A fade started 2 or more seconds ago blocks the
    /// new animation entirely, while a more recent fade is killed and restarted. The glow rises to
    /// full over 0.2 s, and the bar tweens to newProgress over 1 s, both after a 1 s delay. When
    /// the bar finishes, the glow fades out over 0.5 s and the fade start time is recorded.
    /// </summary>
    private void OnChallengeProgress(Challenge ch, double prevProgress, double newProgress)
    {
        if (this.existingChallengeBarGrow != null)
        {
            TimeSpan ts = DateTime.UtcNow - this.challengeProgressGlowTimer; 
            if (ts.TotalSeconds >= 2)
            {
                return;
            }
            Holoville.HOTween.HOTween.Kill(this.existingChallengeBarGrow);
            this.existingChallengeBarGrow = null;
        }

        // grow the glow right away in a tween and the progress bar as well with a delay
        Holoville.HOTween.HOTween.To(this, .2f, new Holoville.HOTween.TweenParms().Delay(1f).Prop("ChallengeGlowAlpha", 1f)); // flash the glow
        this.existingChallengeBarTween = Holoville.HOTween.HOTween.To(this, 1f, new Holoville.HOTween.TweenParms().Delay(1f).Prop("ChallengeProgress", new PlugDouble(newProgress))
            .OnComplete(() => // shrink glow when progress bar complete
            {
                this.existingChallengeBarGrow = null;
                this.challengeProgressGlowTimer = System.DateTime.UtcNow;
                this.existingChallengeBarGrow = Holoville.HOTween.HOTween.To(this, .5f,
                    new Holoville.HOTween.TweenParms().Prop("ChallengeGlowAlpha", 0f) // fade to nothing
                        .OnComplete(() => 
                        {
                            this.existingChallengeBarGrow = null;
                        } )
                    ); 
             }
            )
        );
    }

    /// <summary>
    /// On completion, the bar is animated to the full goal, which shows 100% through the same glow
    /// sequence as ordinary progress.
    /// </summary>
    private void OnChallengeCompleted(Challenge ch)
    {
        OnChallengeProgress(ch, 0, ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User,  ch));
    }

    /// <summary>
    /// Called after UpdateChallengeUI sets the progress directly, so a delayed bar tween still
    /// pending cannot later overwrite that value.
    /// </summary>
    private void KillChallengeBarTweens()
    {
        if (this.existingChallengeBarGrow != null)
        {
            this.existingChallengeBarGrow.Kill();
            this.existingChallengeBarGrow = null;
        }
        if (this.existingChallengeBarTween != null)
        {
            this.existingChallengeBarTween.Kill();
        }
    }

    /// <summary>
    /// A redeemed challenge may no longer be active, so the whole challenge UI is recomputed.
    /// </summary>
    private void OnChallengeRedeemed(Challenge ch)
    {
        UpdateChallengeUI(UpdateChallangeUISource.Default);
    }

    /// <summary>
    /// Removes the three handlers that Init subscribed. Without this, ChallengeManager would keep
    /// calling into a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        if (BetTooltipInstance != null)
        {
            Destroy(BetTooltipInstance.gameObject);
            BetTooltipInstance = null;
        }

        ChallengeManager.Instance.OnChallengeProgress -= OnChallengeProgress;
        ChallengeManager.Instance.OnChallengeCompleted -= OnChallengeCompleted;
        ChallengeManager.Instance.OnChallengeRedeemed -= OnChallengeRedeemed;
    }

    /// <summary>
    /// Wires the machine UI in a fixed order. UILogic is found first because every button
    /// subscription uses it. Then come the bottom UI, the buttons and experiments, the tooltip and
    /// jackpot colors, the challenge events and cached bar size, the mastery toaster, and finally a
    /// delayed challenge refresh.
    /// </summary>
    public virtual void Init()
    {
        this.UI = FindObjectOfType<UILogic>();

        if (BottomUIOverrideGO != null)
        {
            InitBottomUIOverride();
        }
        else
        {
            // Scale the machine object depending on id
            SimpleMachineRoot machineRoot = FindObjectOfType<SimpleMachineRoot>();
            // Scales are applied only when a machine root exists and MachineTransformManager has
            // an entry for that machine name.
            if (machineRoot != null && this.UI.CurrentSlotMachineUI != null && MachineTransformManager.Instance.GetMachineTransform(machineRoot.MachineName) != null)
            {
                machineRoot.ApplyUISpecificScales(null);
            }
        }

        // The bet buttons react on press (OnDown), while the menu and purchase buttons react on
        // release (OnUp).
        BetAddButton.OnDown += UI.UIAddBet;
        BetSubtractButton.OnDown += UI.UISubBet;

        if (AddCreditesButton != null)
        {
            AddCreditesButton.OnUp += UI.UIShowPurchaseDialog;
        }

        MenuButton.OnUp += UI.UIMenu;

        if (MenuButtonSM != null)
        {
            MenuButtonSM.OnUp += UI.UIMenu;
            // An experiment value of 1 swaps in the small menu button. Any other value shows the
            // standard one. Without MenuButtonSM, both stay as the prefab has them.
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

        if (MenuBadge != null)
        {
            // The badge shows a count of 1 only when the email experiment is 1 and no email is
            // registered yet.
            if (UserManager.Instance.GetExperiment("NewEmailFLow") != 1 ||
                EmailRequestManager.Instance.HasAlreadyRegisteredEmail())
            {
                // If they are in control OR have already entered their email, then hide badge
                MenuBadge.gameObject.SetActive(false);
            }
            else
            {
                MenuBadge.gameObject.SetActive(true);
                MenuBadge.Show(1);
            }
        }

        if (SpinButton != null)
        {
            // Both UILogic handlers and this class's virtual hooks are subscribed. The events
            // invoke them in subscription order, so UILogic sees each press first.
            SpinButton.OnDown += UI.UISpin_Down;
            SpinButton.OnDown += OnSpinDown;
            SpinButton.OnUp += UI.UISpin_Up;
            SpinButton.OnUp += OnSpinUp;
        }

        if (DoubleOrNothingButton != null)
        {
            //Temporarily Disable DoN from spin button
            DoubleOrNothingButton.gameObject.SetActive(false);
        }

        if (SaleHUDButton != null)
        {
            SaleHUDButton.OnClick += UI.UIShowPurchaseDialog;
        }
        
        if (ChallengeUI != null)
        {
            ChallengeUI.OnClick += ChallengeUI_OnClick;
            // Kept hidden until UpdateChallengeUI decides whether an active challenge applies to
            // this machine.
            ChallengeUI.gameObject.SetActive(false);
        }

        if (BetTooltipPrefab != null)
        {
            BetTooltipInstance = Instantiate(BetTooltipPrefab);
            BetTooltipInstance.gameObject.SetActive(false);

            // We want this field to be set only *after* the instance has been initialized,
            // so that the script can move it appropriately.
            BetTooltipInstance.transform.parent = this.transform.parent;
        }

        // Captures the jackpot colors before anything can tint them red, so that
        // SetProgressiveUIColored has real colors to restore.
        CheckJackpotColors();

        InitSaleButton();

        // These subscriptions are paired with the removals in OnDestroy.
        ChallengeManager.Instance.OnChallengeProgress += OnChallengeProgress;
        ChallengeManager.Instance.OnChallengeCompleted += OnChallengeCompleted;
        ChallengeManager.Instance.OnChallengeRedeemed += OnChallengeRedeemed;

        if (ChallengeProgressSprite != null)
        {
            // Cache the initial dimensions of the sprite. We'll use this to calculate how
            // the dimensions scale.
            ChallengeProgressBarDimensions = ChallengeProgressSprite.dimensions;
        }

        if (MasteryToaster != null)
        {
            // The position is stored first because HideMasteryToaster(true) immediately moves the
            // toaster 100 units up from it.
            MasteryToasterPosition = MasteryToaster.gameObject.transform.localPosition;
            HideMasteryToaster(true);
        }

        UpdateResource();

        if (InboxButton != null)
        {
            if (UserManager.Instance.GetExperiment("Mailbox") == 1)
            {
                InboxButton.gameObject.SetActive(true);
                InboxButton.OnClick += InboxButton_OnClick;

                if (InboxBadge != null)
                {
                    // MailboxManager receives the badge, which is hidden until the 30-second poll
                    // finds mail.
                    MailboxManager.Instance.InboxBadge = InboxBadge;
                    InboxBadge.Hide();
                    StartCoroutine(CheckUpdateInboxBadge());
                }
            }
            else
            {
                InboxButton.gameObject.SetActive(false);
            }
        }

        // The first challenge refresh runs one second after Init rather than immediately.
        StartCoroutine(DelayedChallengeUIUpdate());
    }

    private IEnumerator DelayedChallengeUIUpdate()
    {
        // WaitForSeconds uses scaled time, so a zero Time.timeScale postpones the refresh.
        yield return new WaitForSeconds(1f);
        UpdateChallengeUI();    
    }
    
    public void SetBottomUIOverride(BaseBottomUI bottomUIOverride, string bottomUIText, GenericMachineBuilder builder = null)
    {
        // Only stores the settings. Init acts on them only if they are set before it runs. After
        // that, InitBottomUIOverride has to be called directly.
        BottomUIOverrideGO = bottomUIOverride.gameObject;
        BottomUIText = bottomUIText;
        Builder = builder;
    }

    public void InitBottomUIOverride()
    {
        // Instantiated under BottomUIAnchor. The prefab must carry a BaseBottomUI component, which
        // then receives this UI, the stored text and the builder.
        GameObject GO = Util.InstantiateOnParent(BottomUIOverrideGO, BottomUIAnchor.gameObject.transform);
        BottomUIOverride = GO.GetComponent<BaseBottomUI>();
        BottomUIOverride.InitOverrideUI(this, BottomUIText, Builder);

        // Turn OFF general bottom UI if specific UI is being set
        ShowBottomUI(false);
    }

    public virtual void OnSpinDown()
    {
    }

    /// <summary>
    /// Stops and releases the previous spin sound before playing a new one, so this UI keeps at
    /// most one spin sound alive at a time.
    /// </summary>
    public virtual void OnSpinUp()
    {
        if (SpinAudioSrc != null)
        {
            SpinAudioSrc.Stop();
            SlotsAudioManager.Instance.KillAudioSource(SpinAudioSrc);
        }

        if (SpinAudio != null)
        {
            SpinAudioSrc = SlotsAudioManager.Instance.PlayUnique(SpinAudio);
        }
    }

    private void ShowChallengeUI(bool showUI)
    {
        // Toggles both the local challenge widget and its counterpart in the override bottom UI.
        ChallengeUI.gameObject.SetActive(showUI);

        if (BottomUIOverride != null)
        {
            BottomUIOverride.ShowChallengeUI(showUI);
        }
    }
    
    /// <summary>
    /// Shows the challenge widget only for an active, uncompleted challenge that targets this
    /// machine: an empty target list, an "All" entry, or this machine's name. While shown, the
    /// method either fills the progress bar or, when the bet is too low, shows the minimum-bet
    /// message. It may also open the first-time challenge dialog.
    /// </summary>
    public void UpdateChallengeUI(UpdateChallangeUISource localSource = UpdateChallangeUISource.Default)
    {
        if (UI == null || ChallengeUI == null)
        {
            return;
        }

        GameLogic game = (GameLogic)FindObjectOfType(typeof(GameLogic));

        // Fallback name used when no slot machine is loaded. It still takes part in the
        // target-machine test below.
        string currentMachineName = "SentinelPlaceholder";
        if (game != null && game.CurrentSlotMachine != null && game.CurrentSlotMachine.Config != null)
        {
            currentMachineName = game.CurrentSlotMachine.Config.Name;
        }
        
        User user = UserManager.Instance.User;
        ChallengeManager challengeManager = ChallengeManager.Instance;
        Challenge currentChallenge = challengeManager.ActiveChallenge;
        bool currentMachineAndChallengeRelated = currentChallenge != null &&
            (currentChallenge.TargetMachines.Length == 0 ||
            Array.IndexOf(currentChallenge.TargetMachines, "All") != -1 ||
            Array.IndexOf(currentChallenge.TargetMachines, currentMachineName) != -1);
        bool showChallengeUI = (currentChallenge != null && !challengeManager.IsCompleted(currentChallenge) && currentMachineAndChallengeRelated);

        // The "ChallengeBundles" challenge key always hides this widget, whatever the active
        // challenge.
        if (ChallengeManager.Instance.CurrentChallengeKey == "ChallengeBundles")
        {
            showChallengeUI = false;
        }

        // The widget is toggled only when its visibility actually changes.
        if (ChallengeUI.gameObject.activeSelf != showChallengeUI)
        {
            ShowChallengeUI(showChallengeUI);
            if (BottomUIOverride != null)
            {
                BottomUIOverride.ShowChallengeUI(showChallengeUI);
            }
        }

        if (showChallengeUI)
        {
            // The goal must be set before ChallengeProgress is assigned, because the setter
            // divides by it.
            ChallengeGoal = challengeManager.CalculateGoal(user, currentChallenge);
            if (challengeManager.IsProgressEligible(user, currentChallenge))
            {
                if (ChallengeProgressGlow != null)
                {
                    // The glow is reset to invisible, so the bar is shown without a leftover
                    // flash.
                    ChallengeGlowAlpha = 0f;
                    ChallengeProgressGlow.gameObject.SetActive(true);
                }
                ChallengeProgressBar.SetActive(true);
                ChallengeProgressPercent.gameObject.SetActive(true);
                ChallengeProgress = challengeManager.GetProgress(user, currentChallenge);
                KillChallengeBarTweens();
                ChallengeIneligibleText.gameObject.SetActive(false);

                if (BottomUIOverride != null)
                {
                    BottomUIOverride.ShowChallengeProgress(true, 0);
                }
            }
            else
            {
                ChallengeProgressBar.SetActive(false);
                ChallengeProgressPercent.gameObject.SetActive(false);
                ChallengeIneligibleText.gameObject.SetActive(true);
                // When progress is not eligible, the bar and percentage are replaced by text
                // stating the minimum bet.
                ChallengeIneligibleText.text = string.Format("A MINIMUM BET OF {0:N0} IS REQUIRED FOR THE TIMED CHALLENGE", challengeManager.CalculateMinBet(user, currentChallenge));

                if (BottomUIOverride != null)
                {
                    BottomUIOverride.ShowChallengeProgress(false, challengeManager.CalculateMinBet(user, currentChallenge));
                }
            }

            // The dialog opens only when the user lacks the "ChallengeDialogSeen_" flag for this
            // challenge key, the refresh did not come from a bet change, and the DailyChallenges
            // experiment is not 1.
            if (!user.HasFlag("ChallengeDialogSeen_" + currentChallenge.Key) && localSource != UpdateChallangeUISource.Bet && UserManager.Instance.GetExperiment("DailyChallenges") != 1)
            {
                Debug.Log("calling from UpdateChallengeUI to show dialog. active challenge: " + currentChallenge);
                ChallengeManager.Instance.InitChallengeDialog(UI, currentChallenge, currentMachineName, null, false, false);
            }
        }
    }
    
    public void ShowTournamentUI()
    {
        if (UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null)
        {
            UI.TournamentWindow.gameObject.SetActive(true);
        }
        // On devices with a notch, the tournament window is shifted 15 units along x every time it
        // is shown.
        if (PlatformConstants.hasPhoneNotch)
        {
            UI.TournamentWindow.gameObject.transform.Translate(15f, 0f, 0f);
        }
    }
    
    public void HideTournamentUI()
    {
        if (UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null)
        {
            UI.TournamentWindow.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A missing BottomUI reference is reported only when hiding is requested. A request to show it
    /// returns silently.
    /// </summary>
    public void ShowBottomUI(bool show)
    {
        if (BottomUI == null)
        {
            if (!show)
            {
                Debug.LogError("BaseMachineSpecificUI.BottomUI is not wired up in the UI Prefab. Unable to hide.");
            }
            return;
        }

        BottomUI.SetActive(show);
    }

    /// <summary>
    /// Opens one of three challenge dialogs for the active challenge. The "IndividualChallenges"
    /// key uses ChallengeManager's dialog. Otherwise the ChallengesV2UI experiment chooses between
    /// the V2 and the original timed dialog.
    /// </summary>
    public void ChallengeUI_OnClick()
    {
        if (ChallengeManager.Instance.ActiveChallenge != null)
        {
            GameLogic game = (GameLogic)FindObjectOfType(typeof(GameLogic));

            string currentMachineName = "SentinelPlaceholder";
            if (game != null && game.CurrentSlotMachine != null && game.CurrentSlotMachine.Config != null)
            {
                currentMachineName = game.CurrentSlotMachine.Config.Name;
            }

            if (ChallengeManager.Instance.CurrentChallengeKey == "IndividualChallenges")
            {
                ChallengeManager.Instance.InitChallengeDialog(UI, ChallengeManager.Instance.ActiveChallenge, currentMachineName, null, false, true);
            }
            else if (UserManager.Instance.GetExperiment("ChallengesV2UI") == 1)
            {
                TimedChallengeDialogV2 timedChallengeDialog = UI.DialogManager.CreateAndQueueDialog<TimedChallengeDialogV2>("TimedChallengeDialogV2", false, "DialogPrefabs/");
                timedChallengeDialog.Init(ChallengeManager.Instance.ActiveChallenge, currentMachineName);
            }
            else
            {
                TimedChallengeDialog timedChallengeDialog = UI.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog", false, "DialogPrefabs/");
                timedChallengeDialog.Init(ChallengeManager.Instance.ActiveChallenge, currentMachineName, true);
            }
        }
    }
    
    /// <summary>
    /// All three spin labels are hidden first, then the requested state shows its own label and
    /// button art. The default state lets the screen sleep again after 60 seconds. Free spins and
    /// auto spin keep the screen awake indefinitely.
    /// </summary>
    public virtual void SetSpinButtonState(string state, string freeSpinText = "")
    {
        if (AutoSpinTextObject != null)
        {
            AutoSpinTextObject.SetActive(false);
        }
        if (FreeSpinButtonText != null && FreeSpinButtonText.gameObject != null)
        {
            FreeSpinButtonText.gameObject.SetActive(false);
        }
        if (SpinTextObject != null)
        {
            SpinTextObject.SetActive(false);
        }
        
        switch (state)
        {
            case SPIN_BUTTON_STATE_DEFAULT:
                if (SpinButtonArt != null)
                {
                    SpinButtonArt.SetSprite("ui_button_no_chrome_green");
                }
                if (SpinTextObject != null)
                {
                    SpinTextObject.SetActive(true);
                }
                StartReenableSleep();
                break;
            case SPIN_BUTTON_STATE_FREESPIN:
                if (SpinButtonArt != null)
                {
                    SpinButtonArt.SetSprite("ui_button_no_chrome_blue");
                }
                if (FreeSpinButtonText != null && FreeSpinButtonText.gameObject != null)
                {
                    FreeSpinButtonText.gameObject.SetActive(true);
                    FreeSpinButtonText.text = freeSpinText;
                    FreeSpinButtonText.Commit();
                }
                CancelReenableSleep();
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                break;
            case SPIN_BUTTON_STATE_AUTOSPIN:
                if (SpinButtonArt != null)
                {
                    SpinButtonArt.SetSprite("ui_button_no_chrome_yellow");
                }
                if (AutoSpinTextObject != null)
                {
                    AutoSpinTextObject.SetActive(true);
                }
                CancelReenableSleep();
                Screen.sleepTimeout = SleepTimeout.NeverSleep;

                break;
        }
    }

    public virtual void SetHighRollerUIState(bool enabled)
    {
        // Nothing changes unless AchievementUI is assigned. High-roller mode swaps the achievement
        // panel for the level bar and changes the HUD sprite.
        if(AchievementUI)
        {
            if (enabled)
            {
                AchievementUI.gameObject.SetActive(true);
                this.LevelUI.gameObject.SetActive(false);
                MachineHUD.SetSprite("ui_highroller_reel_bg");
            }
            else
            {
                AchievementUI.gameObject.SetActive(false);
                this.LevelUI.gameObject.SetActive(true);
                MachineHUD.SetSprite("ui_reel_bg");
            }
        }
    }

    /// <summary>
    /// The button is hidden first, then shown only when a sale is active and the main purchase page
    /// contains a package with the Sale modifier. The p0 format shows the discount fraction as a
    /// whole percent, so 0.25 reads as 25 percent.
    /// </summary>
    public void InitSaleButton()
    {
        if (SaleHUDButton == null || SaleHUDButton.gameObject == null)
        {
            return;
        }

        SaleHUDButton.gameObject.SetActive(false);

        Sale sale = SaleManager.Instance.ActiveSale;
        if (sale != null && SaleHUDButtonText != null)
        {
            SaleHUDButtonText.text = string.Format("{0:p0}", sale.PercentageDiscount);
        }

        List<PurchasePackage> packages = PlatformConstants.PurchaseManager.GetPackagesForPage("MainPage", 6);
        bool isSaleButtonReady = (SaleManager.Instance.ActiveSale != null && packages.Exists(package => package.Modifier == PurchasePackage.PackageModifier.Sale));

        SaleHUDButton.gameObject.SetActive(isSaleButtonReady);
        
        // Unity cannot start a coroutine on an inactive object, so the expiry watch starts only
        // while this object is active in the hierarchy.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(SaleHUDButtonCheckCoroutine());
        }
    }

    /// <summary>
    /// Checks once a second. It only ever hides the button when the sale ends and never shows it
    /// again. It stops once the button is destroyed.
    /// </summary>
    private IEnumerator SaleHUDButtonCheckCoroutine()
    {
        while (true)
        {
            // Button can get blown up
            if (SaleHUDButton == null || SaleHUDButton.gameObject == null)
            {
                yield break;
            }

            // Sale can expire while player is in game
            if (SaleManager.Instance.ActiveSale == null)
            {
                SaleHUDButton.gameObject.SetActive(false);
            }

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Both bet buttons need an ImageButton component, whose ButtonObject is toggled. When
    /// disabled, a button with a tk2dSprite child is greyed to half brightness, and one without
    /// such a child is hidden instead.
    /// </summary>
    public virtual void SetBetButtonStates(bool enabled)
    {
        tk2dSprite addSprite = BetAddButton.GetComponentInChildren<tk2dSprite>();
        tk2dSprite subSprite = BetSubtractButton.GetComponentInChildren<tk2dSprite>();
        ImageButton addButton = BetAddButton.GetComponent<ImageButton>();
        ImageButton subButton = BetSubtractButton.GetComponent<ImageButton>();

        addButton.ButtonObject.enabled = enabled;
        subButton.ButtonObject.enabled = enabled;

        if (enabled)
        {
            if (addSprite != null)
            {
                addSprite.color = Color.white;
            }
            if (subSprite != null)
            {
                subSprite.color = Color.white;
            }

            BetAddButton.gameObject.SetActive(true);
            BetSubtractButton.gameObject.SetActive(true);
        }
        else
        {
            if (addSprite != null)
            {
                addSprite.color = new Color(.5f, .5f, .5f, 1);
            }
            else
            {
                BetAddButton.gameObject.SetActive(false);
            }
            if (subSprite != null)
            {
                subSprite.color = new Color(.5f, .5f, .5f, 1);
            }
            else
            {
                BetSubtractButton.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// A tk2dSlicedSprite child switches between blue and gray art. A button without one is simply
    /// shown or hidden.
    /// </summary>
    public virtual void UpdateBetButton(bool canIncrease = true, bool canDecrease = true)
    {
        tk2dSlicedSprite addSprite = BetAddButton.GetComponentInChildren<tk2dSlicedSprite>();
        tk2dSlicedSprite subSprite = BetSubtractButton.GetComponentInChildren<tk2dSlicedSprite>();

        // Add
        if (addSprite != null)
        {
            addSprite.SetSprite(canIncrease ? "ui_button_no_chrome_blue" : "ui_button_no_chrome_gray");
        }
        else
        {
            BetAddButton.gameObject.SetActive(canIncrease);
        }

        // Sub
        if (subSprite != null)
        {
            subSprite.SetSprite(canDecrease ? "ui_button_no_chrome_blue" : "ui_button_no_chrome_gray");
        }
        else
        {
            BetSubtractButton.gameObject.SetActive(canDecrease);
        }

    }

    public void UpdateAchievementResources(User User)
    {
        FireText.text = User.GetResource("Fire").Count.ToString();
        WaterText.text = User.GetResource("Water").Count.ToString();
        LightningText.text = User.GetResource("Lightning").Count.ToString();
    }

    public void UpdateResource()
    {
        if (ResourceDisplay != null)
        {
            ResourceDisplay.text = UserManager.Instance.User.GetResource(ResourceName).Count.ToString();
        }
    }

    /// <summary>
    /// XP goes to the machine-level XP bar once EnableMachineLevelUI has run, and to LevelUI
    /// otherwise. instant sets the value directly. Otherwise the bar animates after the given
    /// delay.
    /// </summary>
    public void UpdateExp(double value, bool instant = false, float delay = 1.0f)
    {
        LevelUI tempUI = this.LevelUI;
        if (ShowMachineLevelUI)
            tempUI = MachineLevelPlayerXPUI;

        if (instant == true)
        {
            tempUI.Exp = value;
        }

        else
        {
            tempUI.StartAnimation(value, delay);
        }
    }

    public void UpdateMachineExp(double value, bool instant = false)
    {
        // Skipped when the machine level bar is absent or inactive in the hierarchy.
        if (MachineLevelUI == null || !MachineLevelUI.gameObject.activeInHierarchy)
            return;

        if (instant == true)
        {
            MachineLevelUI.Exp = value;
        }

        else
        {
            MachineLevelUI.StartAnimation(value, 1.0f);
        }
    }

    /// <summary>
    /// Any running rollup is completed first, so Credits starts from that rollup's target. A
    /// positive manualTime is the duration of a linear tween. With isSpeedBased, HOTween reads it
    /// as units per second instead, so a 500-credit rise at 100 takes about 5 seconds.
    /// </summary>
    public virtual void UpdateCreditsManual(double value, double manualTime = 0, bool isSpeedBased = false)
    {
        // Kill existing tweens
        if (CreditTween != null)
        {
            CreditTween.Complete();
            CreditTween = null;
        }

        double diff = value - Credits;

        // When manualTime is zero or less, no tween is created and Credits is set at once.
        if (manualTime > 0)
        {
            CreditTween = Holoville.HOTween.HOTween.To(this, (float)manualTime,
                isSpeedBased ?
                new Holoville.HOTween.TweenParms().Prop("Credits", new PlugDouble(value)).SpeedBased() :
                new Holoville.HOTween.TweenParms().Prop("Credits", new PlugDouble(value)).Ease(Holoville.HOTween.EaseType.Linear)
                );
        }
        else
        {
            Credits = value;
        }


}

    /// <summary>
    /// Bet-based or instant updates snap any decrease immediately. Increases roll up at a speed of
    /// one bet per second, capped at ten seconds. For example, a bet of 100 and a gain of 2,000
    /// would take 20 s, so the speed becomes 200. Other updates take 5 s plus 1 s per 60,000
    /// credits, up to 10 s. A gain of 120,000 takes 7 s.
    /// </summary>
    public virtual void UpdateCredits(double value, bool instant = false, bool UseBetAmount = false)
    {
        double diff = value - Credits;

        if (UseBetAmount || instant)
        {
            double betAmount = UserManager.Instance.User.BetAmount;
            double multiplierCalculatedFromBet = diff / betAmount;
            // With a bet of 0 and a positive gain, the ratio is infinite, so the speed still
            // becomes a tenth of the gain. With no change at all, the ratio is NaN and the zero
            // speed makes UpdateCreditsManual set Credits directly.
            if (multiplierCalculatedFromBet > 10)
            {
                betAmount = diff / 10;
            }
            if ((value < Credits) || instant)
            {
                // A rollup still running (the bet's) would go on to write its own target over it.
                if (CreditTween != null)
                {
                    CreditTween.Kill();
                }
                Credits = value;
            }
            else
            {
                UpdateCreditsManual(value, betAmount, true);
            }
        }
        else
        {
            // A large enough fall gives a time of zero or less, so UpdateCreditsManual sets the
            // value without a tween. A fall of 600,000 gives -5.
            double manualTime = 5 + diff / (60 * 1000);
            if (manualTime > 10)
            {
                manualTime = 10;
            }
            UpdateCreditsManual(value, manualTime);
        }
    }

    public virtual void CompleteUpdateCredits()
    {
        if (CreditTween != null)
        {
            // Completing jumps Credits to the rollup's target before the subclass hook stops its
            // animations.
            CreditTween.Complete();
        }

        StopUpdateCreditsAnimations();
    }

    /// <summary>
    /// Empty hook for subclasses that animate credit gains.
    /// </summary>
    public virtual void StartUpdateCreditsAnimations(double amount, bool isSecondaryMachine)
    {

    }

    public virtual void StopUpdateCreditsAnimations()
    {
    }

    /// <summary>
    /// The previous pulse is completed before Win is replaced, or increased when delta is set.
    /// WinAmount mirrors the result. Any non-zero win then pulses the display to 1.2 scale and back
    /// over 0.3 s.
    /// </summary>
    public virtual void UpdateWin(double value, bool delta = false, bool instant = false, float manualTime = 0)
    {
        if (WinTween != null)
        {
            WinTween.Complete();
        }
        
        if (!delta)
        {
            Win = value;
        }
        else
        {
            Win = Win + value;
        }

        WinAmount = Win;
        if (Win != 0)
        {
            WinTween = new Holoville.HOTween.Sequence();
            WinTween.Append(Holoville.HOTween.HOTween.To(WinDisplay.transform, .15f, new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f)).Ease(Holoville.HOTween.EaseType.Linear)));
            WinTween.Append(Holoville.HOTween.HOTween.To(WinDisplay.transform, .15f, new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(Holoville.HOTween.EaseType.Linear)));
            WinTween.Play();
        }
    }

    /// <summary>
    /// Setting Win already redraws the text. The override's last-win box is reset as well.
    /// </summary>
    public virtual void ResetWinAmount()
    {
        Win = 0;
        UpdateWinText(Win);

        if (BottomUIOverride != null)
        {
            BottomUIOverride.ResetLastWinBox();
        }
    }

    /// <summary>
    /// Only the override bottom UI reacts. It clears its last-win box and switches to its
    /// secondary-machine win label.
    /// </summary>
    public virtual void ResetMinimalWinAmount()
    {
        if (BottomUIOverride != null)
        {
            BottomUIOverride.ResetLastWinBox();
            BottomUIOverride.EnterSecondaryMachineUpdateWinBoxLabel();
        }
    }

    public virtual void ExitFreeSpinWinLabel()
    {
        if (BottomUIOverride != null)
        {
            BottomUIOverride.ExitSecondaryMachineUpdateWinBoxLabel();
        }
    }
    
    public virtual void LastWinBoxLastPaid()
    {
        if (BottomUIOverride != null)
        {
            BottomUIOverride.LastWinBoxLastPaid();
        }
    }

    public virtual void EnterFreeSpinWinLavel()
    {
        if (BottomUIOverride != null)
        {
            BottomUIOverride.ResetLastWinBox();
        }
    }

    /// <summary>
    /// Completes and disposes of the current win sequence, so any pending FlashWin reset runs
    /// immediately.
    /// </summary>
    public virtual void CompleteUpdateWin()
    {
        if (WinTween != null)
        {
            WinTween.Complete();
            WinTween.Kill();
        }
    }

    /// <summary>
    /// After a 1 s pause, a non-zero win is cleared to 0 through the Win setter, which redraws both
    /// displays.
    /// </summary>
    public virtual void FlashWin()
    {
        if (WinTween != null)
        {
            WinTween.Complete();
            WinTween.Kill();
        }

        if (Win != 0)
        {
            WinTween = new Holoville.HOTween.Sequence();
            WinTween.AppendInterval(1f);
            WinTween.AppendCallback(() => { Win = 0; });
            WinTween.Play();
        }
    }

    /// <summary>
    /// Large values shrink the text. At 10,000,000 or more, a scale above 5 is capped to 5. Below
    /// that, a scale under 6 is raised to 6. For example, 12,500,000 credits at scale 6 drops to 5.
    /// </summary>
    public virtual void UpdateCreditText(double credits)
    {
        CreditDisplay.text = Util.CreditFormat(credits, false, false, Util.DecimalFormat.NoDecimals);

        if (credits >= 10000000)
        {
            if (CreditDisplay.scale.x > 5.0f)
            {
                CreditDisplay.scale = new Vector3(5.0f, 5.0f, 5.0f);
            }
        }
        else if (credits < 10000000)
        {
            if (CreditDisplay.scale.x < 6.0f)
            {
                CreditDisplay.scale = new Vector3(6.0f, 6.0f, 6.0f);
            }
        }

        CreditDisplay.Commit();
    }

    public virtual void UpdateWinText(double win)
    {
        // Formatted without the NoDecimals option used for credits. The same string goes to
        // WinDisplay and to the override.
        string updateText = Util.CreditFormat(win, false, false);
        
        if (win >= 10000000)
        {
            if (WinDisplay.scale.x > 5.0f)
            {
                WinDisplay.scale = new Vector3(5.0f, 5.0f, 5.0f);
            }
        }
        else if (win < 10000000)
        {
            if (WinDisplay.scale.x < 6.0f)
            {
                WinDisplay.scale = new Vector3(6.0f, 6.0f, 6.0f);
            }
        }

        WinDisplay.text = updateText;
        WinDisplay.Commit();

        if (BottomUIOverride != null)
        {
            BottomUIOverride.UpdateWinDisplay(updateText);
        }
    }

    public virtual void UpdateBetString(string text)
    {
        BetDisplay.text = text;
        BetDisplay.Commit();

        if (BottomUIOverride != null)
        {
            BottomUIOverride.UpdateBetDisplay(text);
        }
    }

    /// <summary>
    /// The scale depends on the formatted length. More than five characters caps the scale at 5,
    /// and five or fewer raises it to at least 6.
    /// </summary>
    public virtual void UpdateBetText(double bet)
    {
        string updateText = Util.CreditFormat(bet, true, true);

        if (updateText.Length > 5)
        {
            if (BetDisplay.scale.x > 5.0f)
            {
                BetDisplay.scale = new Vector3(5.0f, 5.0f, 5.0f);
            }
        }
        else if (updateText.Length <= 5)
        {
            if (BetDisplay.scale.x < 6.0f)
            {
                BetDisplay.scale = new Vector3(6.0f, 6.0f, 6.0f);
            }
        }

        UpdateBetString(updateText);
    }

    /// <summary>
    /// Finishes any running credit or win tween, so the values shown are final before a spin
    /// starts, and hides the bet tooltip.
    /// </summary>
    public virtual void ClearForSpin()
    {
        if ((CreditTween != null) && !CreditTween.isComplete)
        {
            CreditTween.Complete();
        }

        if ((WinTween != null) && !WinTween.isComplete)
        {
            WinTween.Complete();
        }

        HideBetReminder();
    }

    public virtual void EnableMachineLevelUI(int rarity)
    {
        // Does nothing when no machine-level holder is assigned. ShowMachineLevelUI stays false in
        // that case, so XP keeps going to LevelUI.
        if (MachineLevelUIHolder == null)
        {
            return;
        }

        this.MachineLevelUI.Rarity = rarity;

        ShowMachineLevelUI = true;
        MachineLevelUIHolder.SetActive(true);
        this.LevelUI.gameObject.SetActive(false);

        MachineHUD.SetSprite("ui_highroller_reel_bg");
    }

    public void HideBetReminder()
    {
        if (BetTooltipInstance != null)
        {
            BetTooltipInstance.Hide();
        }
    }

    /// <summary>
    /// Requires the ShowDiamondTooltip config flag and a tooltip instance. When the level
    /// requirement is requested and a later level raises the bet, that level is shown. Otherwise
    /// the tooltip shows the XP a spin of the given bet would earn on this machine.
    /// </summary>
    public void ShowBetReminder(bool showLevelRequirement = false, double bet = 0)
    {
        if (!GameConfig.Instance.ManagedGameConfig.ShowDiamondTooltip)
        {
            return;
        }

        if (BetTooltipInstance != null)
        {
            GameLogic game = (GameLogic)FindObjectOfType(typeof(GameLogic));

            string currentMachineName = "None";
            if (game != null && game.CurrentSlotMachine != null && game.CurrentSlotMachine.Config != null)
            {
                currentMachineName = game.CurrentSlotMachine.Config.Name;
            }

            if (showLevelRequirement)
            {
                int nextLevel = ConfigManager.Instance.GetLevelForNextBetIncrease(UserManager.Instance.User.Level.LevelNum);

                if (nextLevel > 0)
                {
                    BetTooltipInstance.ShowLevel(nextLevel, SymbolViewPool.Instance.ExpValue);
                }
                else
                {
                    double diamonds = UserManager.Instance.User.GetExpRewardForSpin(bet, UserManager.Instance.GetExpMultiplier(currentMachineName));
                    BetTooltipInstance.ShowDiamonds(diamonds);
                }
            }
            // Diamonds towards next level
            else
            {
                double diamonds = UserManager.Instance.User.GetExpRewardForSpin(bet, UserManager.Instance.GetExpMultiplier(currentMachineName));
                BetTooltipInstance.ShowDiamonds(diamonds);
            }
        }
    }

    public void SetSpinButtonArt(string name)
    {
        SpinButtonArt.SetSprite(name);
    }

    /// <summary>
    /// Resets the button to the auto spin or default state and hides the free spin count text
    /// explicitly as well.
    /// </summary>
    public void HideFreeSpinCount(bool autospinning = false)
    {
        if (autospinning)
        {
            SetSpinButtonState(SPIN_BUTTON_STATE_AUTOSPIN, string.Empty);
        }
        else
        {
            SetSpinButtonState(SPIN_BUTTON_STATE_DEFAULT, string.Empty);
        }
        
        if (FreeSpinButtonText != null)
        {
            FreeSpinButtonText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The sleep coroutine is started by name so that this string-based StopCoroutine can stop it.
    /// The activeSelf check avoids calling coroutine methods while the object is disabled.
    /// </summary>
    public void CancelReenableSleep()
    {
        if (gameObject.activeSelf)
        {
            StopCoroutine("ReenableSleep");
        }
    }

    public void StartReenableSleep()
    {
        if (gameObject.activeSelf)
        {
            StopCoroutine("ReenableSleep");
            // Stopping first restarts the 60 s countdown instead of running two countdowns side by
            // side.
            StartCoroutine("ReenableSleep");
        }
    }
    
    /// <summary>
    /// After 60 s, the screen returns to the system's own sleep timeout.
    /// </summary>
    IEnumerator ReenableSleep()
    {
        yield return new WaitForSeconds(60);
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        yield return null;
    }

    public void SpinExp(int count)
    {
        StartCoroutine(DelayedDooberSpray(count));
    }

    IEnumerator DelayedDooberSpray(int count)
    {
        // Two end-of-frame waits delay the emission by about two frames before doobers are
        // sprayed.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
            
        SpinDooberEmitter.Emit(count, 0.2f, Rect.MinMaxRect(-50, 100, 50, 40));
        yield return null;
    }

    /// <summary>
    /// Active only in the PiggyBank experiment and with a PiggyBankLobbyLogic on this same object.
    /// A bank that is not full gets a doober spray. A full bank only refreshes its coin stack and
    /// image.
    /// </summary>
    public void SpinBetDoober(int count = 5)
    {
        if (UserManager.Instance.GetExperiment("PiggyBank") == 1)
        {
            PiggyBankLobbyLogic logic = gameObject.GetComponent<PiggyBankLobbyLogic>();
            if (logic != null && this.enabled)
            {
                if (!(logic.IsPiggyBankFull()))
                {
                    if (gameObject.activeSelf)
                    {
                        StartCoroutine(DelayedSpinBetDooberSpray(count));
                    }
                }
                else
                {
                    logic.UpdateCoinStack();
                    logic.UpdateCurrentPiggyBankImage();
                }
            }
        }
    }

    IEnumerator DelayedSpinBetDooberSpray(int count)
    {
        yield return new WaitForEndOfFrame();
        // The object may have been disabled during the frame wait, so emission is abandoned in
        // that case.
        if (gameObject == null || !gameObject.activeSelf)
        {
            yield break;
        }

        BetDooberEmitter.Emit(count, 0.2f, new Rect(0, 0, 0, 0));

        PiggyBankLobbyLogic bankLogic = gameObject.GetComponent<PiggyBankLobbyLogic>();
        if (bankLogic != null)
        {
            bankLogic.UpdateCoinStack();

            // A still-running pulse is completed before the icon is reset to unit scale. After a 1
            // s delay, the icon then grows to 1.1 over 0.5 s and shrinks back over another 0.5 s.
            if (BankPulseTween != null)
            {
                BankPulseTween.Complete();
            }
            Vector3 unitVector = new Vector3(1, 1, 1);
            Vector3 scale = unitVector * 1.1f;
            bankLogic.PiggyIcon.transform.localScale = unitVector;
            BankPulseTween = Holoville.HOTween.HOTween.To(bankLogic.PiggyIcon.transform, (float)(0.5), new Holoville.HOTween.TweenParms()
                .Prop("localScale", scale)
                .OnComplete(() =>
                {
                    Holoville.HOTween.HOTween.To(bankLogic.PiggyIcon.transform, (float)(0.5), new Holoville.HOTween.TweenParms()
                        .Prop("localScale", unitVector));
                })
                .Delay(1.0f));
            
        }
        yield return null;
    }

    public virtual void ShowMessage(String text)
    {
        if (MessageText == null)
        {
            return;
        }

        MessageText.text = text;
    }

    /// <summary>
    /// An active jackpot event forces both progressive widgets on. Otherwise they follow
    /// IsProgessiveEnabled.
    /// </summary>
    public virtual void ShowProgressiveUI()
    {
        if (ProgressiveUI != null)
        {
            if (IsEventProgessiveEnabled)
            {
                ProgressiveUI.SetActive(true);
            }
            else
            {
                ProgressiveUI.SetActive(IsProgessiveEnabled);
            }
        }
        if (MachineProgressiveJackpotGUI != null)
        {
            if (IsEventProgessiveEnabled)
            {
                MachineProgressiveJackpotGUI.SetActive(true);
            }
            else
            {
                MachineProgressiveJackpotGUI.SetActive(IsProgessiveEnabled);
            }
        }
    }

    public virtual void HideProgressiveUI()
    {
        if (ProgressiveUI != null)
        {
            ProgressiveUI.SetActive(false);
        }
        if (MachineProgressiveJackpotGUI != null)
        {
            MachineProgressiveJackpotGUI.SetActive(false);
        }
    }

    /// <summary>
    /// The toaster is shown only when the bet crosses the threshold in either direction. The colors
    /// are refreshed regardless. With a minimum of 1,000, going from 500 to 1,500 shows the green
    /// toaster, while going from 1,500 to 2,000 only recolors.
    /// </summary>
    public void ModifyProgressiveUI(double prevBet, double currBet)
    {
        if (!IsProgessiveEnabled && !IsEventProgessiveEnabled)
        {
            return;
        }
        // Did we cross the threshold?
        bool prevTicketQualified = prevBet >= ProgressiveMinQualifyingBet;
        bool currTicketQualified = currBet >= ProgressiveMinQualifyingBet;

        ModifyProgressiveUI(prevTicketQualified != currTicketQualified);
    }

    public void ModifyProgressiveUI(bool showToaster)
    {
        if (!IsProgessiveEnabled && !IsEventProgessiveEnabled)
        {
            return;
        }
        if (ProgressiveMinQualifyingBet == 0)
        {
            return;
        }
        User user = UserManager.Instance.User;

        // The user's current BetAmount decides the state, not the bets passed to the other
        // overload.
        bool ticketQualified = user.BetAmount >= ProgressiveMinQualifyingBet;
        if (ticketQualified)
        {
            SetProgressiveUIColored();
            if (!showToaster)
            {
                return;
            }
            ShowGreenProgressiveToaster();
            HideRedProgressiveToaster();
        }
        else
        {
            SetProgressiveUIRed();
            if (!showToaster)
            {
                return;
            }
            HideGreenProgressiveToaster();
            ShowRedProgressiveToaster(ProgressiveMinQualifyingBet);
        }
    }

    public void ShowProgressiveJackpotWin(Action onComplete, double amount = 0)
    {
        // Jackpot updates stay paused until ResetProgressiveJackpotWin runs. If neither a GUI nor
        // a callback exists, nothing else happens here.
        PauseJackpotUpdates();
        if (MachineProgressiveJackpotGUI != null)
        {
            MachineProgressiveJackpotGUI.ShowProgressiveJackpotWin(onComplete, amount);
        }
        else if (onComplete != null)
        {
            onComplete.Invoke();
        }
    }

    private int GetJackpotEventScale()
    {
        int jackpotScale = 1;
        // SlotConfig must be assigned, because its name selects the event modifier. The result is
        // 1 whenever no scaled modifier applies.
        JackpotMachine modifier = GameEventManager.Instance.GetFirstJackpotFeatureModifierByMachine(SlotConfig.Name);
        if (modifier != null && modifier.MinJackpotAmount > 0 &&
            modifier.MaxJackpotAmount > 0 && GrandJackpot != null && modifier.MinBets != null)
        {
            // The smallest entry is read without reordering the modifier's shared list, which keeps
            // the machine order that InitProgressives indexes.
            int minBet = modifier.MinBets.Min();
            if (UserManager.Instance.User.BetAmount >= minBet && modifier.IsScaled)
            {
                // The scale is the integer number of minimum bets covered. Example: minBet =
                // 500 and a bet of 1,750 gives a scale of 3.
                int scale = (int)(UserManager.Instance.User.BetAmount / minBet);
                jackpotScale *= scale;
            }
        }
        return jackpotScale;
    }

    /// <summary>
    /// Any previous drain is killed first. The drain starts from the scaled event amount when it is
    /// positive, and otherwise from the last grand jackpot shown. It then counts down linearly to 0
    /// over the given time before the callback runs. The backing field is set directly, so the text
    /// updates from the first tween step onward.
    /// </summary>
    public void DrainJackpot(float time, Action onComplete)
    {
        if (JackpotTween != null)
        {
            JackpotTween.Kill();
            JackpotTween = null;
        }
        double gje_jackpot = UserManager.Instance.User.GetResource("ProgressiveJackpotEventAmount").Count * GetJackpotEventScale();
        if (gje_jackpot > 0)
        {
            jackpotTweenValue = gje_jackpot;
        }
        else
        {
            jackpotTweenValue = m_lastJackpot;
        }
        JackpotTween = Holoville.HOTween.HOTween.To(this, time, new Holoville.HOTween.TweenParms().Prop("JackpotTweenValue", new PlugDouble(0.0)).Ease(Holoville.HOTween.EaseType.Linear).OnComplete(() =>
        {
            if (onComplete != null)
            {
                onComplete.Invoke();
            }
        }));
    }
    
    /// <summary>
    /// Written by HOTween by name. Each value updates the grand jackpot text and the machine
    /// jackpot GUI.
    /// </summary>
    public double JackpotTweenValue
    {
        get
        {
            return this.jackpotTweenValue;
        }
        set
        {
            this.jackpotTweenValue = value;
            if (GrandJackpot != null)
            {
                GrandJackpot.text = string.Format("{0:n0}", jackpotTweenValue);
            }
            if (MachineProgressiveJackpotGUI != null)
            {
                MachineProgressiveJackpotGUI.UpdateJackpot(jackpotTweenValue);
            }
        }

    }
    private Holoville.HOTween.Tweener BankPulseTween;
    private Holoville.HOTween.Tweener JackpotTween;
    private double jackpotTweenValue;
    /// <summary>
    /// True between ShowProgressiveJackpotWin and ResetProgressiveJackpotWin. While set,
    /// UpdateProgressiveUI and UpdateProgressiveJackpotEventUI leave the displayed amounts alone.
    /// </summary>
    private bool m_progressiveJackpotsPaused = false;

    /// <summary>
    /// Unpauses jackpot updates only after the GUI has finished hiding its win display, or at once
    /// without a GUI. The modal background is hidden immediately in both cases.
    /// </summary>
    public void ResetProgressiveJackpotWin(Action onComplete)
    {
        if (MachineProgressiveJackpotGUI != null)
        {
            MachineProgressiveJackpotGUI.HideProgressiveJackpotWin(() =>
            {
                UnPauseJackpotUpdates();

                onComplete?.Invoke();
            });
        }
        else
        {
            UnPauseJackpotUpdates();

            onComplete?.Invoke();
        }

        if (UI != null)
        {
            UI.HideModalBG();
        }
    }
    /// <summary>
    /// Last grand jackpot shown by UpdateProgressiveUI. It is replaced by the event amount when
    /// that is positive, and it is used as the drain start when no event amount exists.
    /// </summary>
    private double m_lastJackpot = 0;
    public void PauseJackpotUpdates()
    {
        m_progressiveJackpotsPaused = true;
    }
    public void UnPauseJackpotUpdates()
    {
        m_progressiveJackpotsPaused = false;
    }

    /// <summary>
    /// Returns without changes while paused. The three text meshes show this machine's stored Mini,
    /// Major and Grand values. The jackpot GUI shows the event amount instead when it is positive,
    /// and that amount also becomes the recorded last jackpot.
    /// </summary>
    public void UpdateProgressiveUI(string machineName)
    {
        double jackpot_challenge = UserManager.Instance.User.GetResource("ProgressiveJackpotEventAmount").Count;
        if (m_progressiveJackpotsPaused)
        {
            return;
        }
        m_lastJackpot = UserManager.Instance.User.GetJackpot(machineName, "GrandJackpot");
        User user = UserManager.Instance.User;
        if (MiniJackpot != null)
        {
            MiniJackpot.text = string.Format("{0:n0}", user.GetJackpot(machineName, "MiniJackpot"));
        }
        if (MajorJackpot != null)
        {
            MajorJackpot.text = string.Format("{0:n0}", user.GetJackpot(machineName, "MajorJackpot"));
        }
        if (GrandJackpot != null)
        {
            GrandJackpot.text = string.Format("{0:n0}", m_lastJackpot);
        }
        if (MachineProgressiveJackpotGUI != null)
        {
            if (jackpot_challenge > 0)
            {
                m_lastJackpot = jackpot_challenge;
            }
            MachineProgressiveJackpotGUI.UpdateJackpot(m_lastJackpot);
        }
    }



    /// <summary>
    /// Applies only to machine-level progressives. Colors are captured first so the later colored
    /// state can restore them.
    /// </summary>
    public void SetProgressiveUIRed()
    {
        if (!IsProgessiveEnabled)
        {
            return;
        }
        CheckJackpotColors();
        if (MiniJackpot != null)
        {
            MiniJackpot.color = Color.red;
        }
        if (MajorJackpot != null)
        {
            MajorJackpot.color = Color.red;
        }
        if (GrandJackpot != null)
        {
            GrandJackpot.color = Color.red;
        }
        if (MachineProgressiveJackpotGUI != null)
        {
            MachineProgressiveJackpotGUI.JackpotAmount.color = Color.red;
        }
    }

    public void SetProgressiveUIColored()
    {
        if (!IsProgessiveEnabled)
        {
            return;
        }
        CheckJackpotColors();
        if (MiniJackpot != null)
        {
            MiniJackpot.color = MiniJackpotColor;
        }
        if (MajorJackpot != null)
        {
            MajorJackpot.color = MajorJackpotColor;
        }
        if (GrandJackpot != null)
        {
            GrandJackpot.color = GrandJackpotColor;
        }
        if (MachineProgressiveJackpotGUI != null)
        {
            // The jackpot GUI's amount turns green here rather than using a stored color.
            MachineProgressiveJackpotGUI.JackpotAmount.color = Color.green;
        }
    }

    /// <summary>
    /// Color.clear serves as the "not captured yet" marker. Each color is copied once from its text
    /// mesh, and later calls keep the first copy.
    /// </summary>
    public void CheckJackpotColors()
    {
        if (MiniJackpot != null && MiniJackpotColor == Color.clear)
        {
            MiniJackpotColor = MiniJackpot.color;
        }
        if (MajorJackpot != null && MajorJackpotColor == Color.clear)
        {
            MajorJackpotColor = MajorJackpot.color;
        }
        if (GrandJackpot != null && GrandJackpotColor == Color.clear)
        {
            GrandJackpotColor = GrandJackpot.color;
        }
    }

    /// <summary>
    /// The toaster pops from 0.1 to full scale over 0.25 s with the minimum bet formatted with
    /// digit grouping.
    /// </summary>
    public void ShowRedProgressiveToaster(double minBet)
    {
        if (RedProgressiveToaster == null)
        {
            return;
        }
        RedProgressiveToaster.SetActive(true);
        RedProgressiveToasterBetText.text = "Min Bet: " + String.Format("{0:n0}", minBet);
        RedProgressiveToaster.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        Holoville.HOTween.HOTween.To(RedProgressiveToaster.transform, 0.25f, new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(Holoville.HOTween.EaseType.EaseOutQuad));
    }

    public void HideProgressiveToasters(bool animate = true)
    {
        HideGreenProgressiveToaster(animate);
        HideRedProgressiveToaster(animate);
    }

    public void HideRedProgressiveToaster(bool animate = true)
    {
        if (RedProgressiveToaster != null)
        {
            if (animate)
            {
                // Shrinks back to 0.1 scale over 0.25 s and deactivates only when the tween
                // completes.
                Holoville.HOTween.HOTween.To(RedProgressiveToaster.transform, 0.25f, new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(0.1f, 0.1f, 0.1f)).Ease(Holoville.HOTween.EaseType.EaseInQuad).OnComplete(HideRedProgressiveToasterComplete));
            }
            else
            {
                RedProgressiveToaster.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                RedProgressiveToaster.SetActive(false);
            }
        }
    }

    private void HideRedProgressiveToasterComplete()
    {
        if (RedProgressiveToaster != null)
        {
            RedProgressiveToaster.SetActive(false);
        }
    }



    public void ShowGreenProgressiveToaster()
    {
        if (GreenProgressiveToaster == null)
        {
            return;
        }
        GreenProgressiveToaster.SetActive(true);
        GreenProgressiveToaster.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        Holoville.HOTween.HOTween.To(GreenProgressiveToaster.transform, 0.25f, new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(Holoville.HOTween.EaseType.EaseOutQuad));
    }

    public void HideGreenProgressiveToaster(bool animate = true)
    {
        if (GreenProgressiveToaster != null)
        {
            if (animate)
            {
                Holoville.HOTween.HOTween.To(GreenProgressiveToaster.transform, 0.25f, new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(0.1f, 0.1f, 0.1f)).Ease(Holoville.HOTween.EaseType.EaseInQuad).OnComplete(HideGreenProgressiveToasterComplete));
            }
            else
            {
                GreenProgressiveToaster.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                GreenProgressiveToaster.SetActive(false);
            }
        }
    }

    private void HideGreenProgressiveToasterComplete()
    {
        if (GreenProgressiveToaster != null)
        {
            GreenProgressiveToaster.SetActive(false);
        }
    }

    /// <summary>
    /// True lights the idle set and darkens the spin set, and false does the reverse.
    /// </summary>
    public void ShowIdleLights(bool value)
    {
        foreach (GameObject light in IdleLights)
        {
            light.SetActive(value);
        }
        foreach (GameObject light in SpinLights)
        {
            light.SetActive(!value);
        }
    }

    /// <summary>
    /// The rollup exponent comes from the slot config, then from the global config. The result is
    /// multiplier raised to that exponent, so a multiplier of 4 with exponent 0.5 gives 2 s. With
    /// no exponent, the fallback is the multiplier capped at 1.5, or the raw multiplier under
    /// VariableWinSpeed. Without fallback logic, the result is 0.
    /// </summary>
    public static float GetRollupSecondsForMultiplier(double multiplier, SlotConfig config, bool IncludeFallbackLogic = true)
    {
        double rollupExpo = 0;

        if (config != null && config.CreditRollupExponent > 0)
        {
            rollupExpo = config.CreditRollupExponent;
        }
        if (Mathf.Approximately((float)rollupExpo, 0) && GameConfig.Instance.ManagedGameConfig.CreditRollupExponent > 0)
        {
            rollupExpo = GameConfig.Instance.ManagedGameConfig.CreditRollupExponent;
        }
        if (Mathf.Approximately((float)rollupExpo, 0))
        {
            if (IncludeFallbackLogic)
            {
                float wait = (float)Math.Min(multiplier, 1.5);

                UXConfig uxConfig = PlatformConstants.GetConfig<UXConfig>();
                if (uxConfig != null && uxConfig.VariableWinSpeed)
                {
                    wait = (float)multiplier;
                }

                return wait;
            }
            return 0;
        }
        return Mathf.Pow((float)multiplier, (float)rollupExpo);
    }

    public virtual VIPMemberDialog UIShowVIPMemberDialog(string source, bool showIntro = false)
    {
        // Opens the VIP dialog at a fixed screen offset with default animation.
        return UI.ShowVIPMemberDialog(showIntro, new Vector3(-340, 220, 0), source, VIPMemberDialog.AnimationType.Default);
    }

    public virtual void UpdateVIPUI(bool levelChanged = false)
    {

    }

    public virtual void UpdateMastery(MachineMasteryLevel masteryLevel)
    {
        if (MasteryWidget != null)
        {
            MasteryWidget.UpdateState();
        }
    }

    /// <summary>
    /// The previous toaster tween is completed first. The toaster then shows the new level and
    /// slides back to its stored on-screen position over 1 s, and the mastery widget is refreshed.
    /// </summary>
    public virtual void ShowMasteryToaster(MachineMasteryLevel masteryLevel)
    {
        if (MasteryToasterTween != null)
        {
            MasteryToasterTween.Complete();
        }

        if (MasteryToaster != null)
        {
            MasteryToaster.UpdateUI(masteryLevel);

            MasteryToasterTween = Holoville.HOTween.HOTween.To(MasteryToaster.gameObject.transform, 1f, new Holoville.HOTween.TweenParms().
                Prop(
                "localPosition", MasteryToasterPosition
            ).Ease(Holoville.HOTween.EaseType.EaseOutCubic));
        }

        UpdateMastery(masteryLevel);
    }

    public virtual void HideMasteryToaster(bool immediate = false)
    {
        if (MasteryToasterTween != null)
        {
            MasteryToasterTween.Complete();
        }

        if (MasteryToaster != null)
        {
            // The off-screen spot is 100 units above the stored position. Immediate mode jumps
            // there, while the normal mode eases there over 1 s.
            Vector3 OffScreenPosition = new Vector3(MasteryToasterPosition.x, MasteryToasterPosition.y + 100, MasteryToasterPosition.z);

            if (immediate)
            {
                MasteryToaster.gameObject.transform.localPosition = OffScreenPosition;
            }
            else
            {
                MasteryToasterTween = Holoville.HOTween.HOTween.To(MasteryToaster.gameObject.transform, 1f, new Holoville.HOTween.TweenParms().
                    Prop(
                    "localPosition", OffScreenPosition
                ).Ease(Holoville.HOTween.EaseType.EaseOutCubic));
            }

            
        }
    }

    public bool HasSpecificMachineScale()
    {
        if (BottomUIOverride != null)
        {
            return BottomUIOverride.HasSpecificMachineScale();
        }
        return false;
    }
    /// <summary>
    /// A machine transform entry takes precedence over the override bottom UI. Without either, the
    /// position is the origin, and the matching scale method returns unit scale.
    /// </summary>
    public Vector3 GetSpecificMachinePosition(SimpleMachineRoot.ScaleOptions scales)
    {
        SimpleMachineRoot machineRoot = FindObjectOfType<SimpleMachineRoot>();
        if (machineRoot != null && this.UI.CurrentSlotMachineUI != null && MachineTransformManager.Instance.GetMachineTransform(machineRoot.MachineName) != null)
        {
            return MachineTransformManager.Instance.GetMachineTransformPosition(machineRoot.MachineName, scales);
        }

        if (BottomUIOverride != null)
        {
            return BottomUIOverride.GetSpecificMachinePosition(scales);
        }
        return new Vector3(0f, 0f, 0f);
    }
    public Vector3 GetSpecificMachineScale(SimpleMachineRoot.ScaleOptions scales)
    {
        SimpleMachineRoot machineRoot = FindObjectOfType<SimpleMachineRoot>();
        if (machineRoot != null && this.UI.CurrentSlotMachineUI != null && MachineTransformManager.Instance.GetMachineTransform(machineRoot.MachineName) != null)
        {
            return MachineTransformManager.Instance.GetMachineTransformScale(machineRoot.MachineName, scales);
        }

        if (BottomUIOverride != null)
        {
            return BottomUIOverride.GetSpecificMachineScale(scales);
        }
        return new Vector3(1f, 1f, 1f);
    }

    public bool HasSpecificWinAnimation()
    {
        if (BottomUIOverride != null)
        {
            return BottomUIOverride.HasSpecificWinAnimation();
        }
        return false;
    }
    public void AddWinAnimationToQueue(SimpleMachineView view, MachineOperationQueue queue, float pauseTime)
    {
        if (BottomUIOverride != null)
        {
            BottomUIOverride.AddWinAnimationToQueue(view, queue, pauseTime);
        }
    }

    //INBOX
    public void InboxButton_OnClick()
    {
        // The dialog is created for this machine's SlotConfig name and queued on the dialog
        // manager.
        MailboxDialog mailboxDialog = UI.DialogManager.CreateDialog<MailboxDialog>("MailboxDialog", "DialogPrefabs/");
        mailboxDialog.Init(SlotConfig.Name);
        UI.DialogManager.Queue(mailboxDialog, false);
    }

    /// <summary>
    /// Polls every 30 seconds and skips the request while a MailboxDialog is open. It ends once the
    /// badge is destroyed.
    /// </summary>
    protected IEnumerator CheckUpdateInboxBadge()
    {
        while (true)
        {
            if (InboxBadge == null || InboxBadge.gameObject == null)
            {
                yield break;
            }

            if (FindObjectOfType<MailboxDialog>() == null)
            {
                RequestInboxBadgeUpdate();
            }

            yield return new WaitForSeconds(30);
        }
    }

    public void RequestInboxBadgeUpdate()
    {
        if (InboxBadge != null && InboxBadge.gameObject != null)
        {
            // The callback checks the badge again because it runs later and the badge may be gone
            // by then. With mail present, the badge shows the count. Under the LocalMailBox
            // experiment, the last LocalMail in the list may open a limited-time offer dialog.
            MailboxManager.Instance.RequestMail(
                () =>
                {
                    List<Mail> mail = MailboxManager.Instance.GetMail();

                    if (mail != null && mail.Count > 0 && InboxBadge != null && InboxBadge.gameObject != null)
                    {
                        InboxBadge.Show(mail.Count);
                        if(UserManager.Instance.GetExperiment("LocalMailBox") > 0)
                        {
                            Mail latestMail = mail.FindLast(s => s is LocalMail);
                            if (latestMail != null && UI != null)
                            {
                                MailboxManager.Instance.TryShowLimitedTimeOfferDialog(UI, latestMail as LocalMail) ;
                            }
                        }
                    }
                },
                null
                );
        }
    }
}
