/*
 * Runs a purchase bonus wheel. Init parses weighted slices from a data dictionary, builds the
 * wheel, loads the saved token and earnings counts and brings the view in. Each spin click picks a
 * slice by weight, starts the wheel toward that slice and spends a token. FixedUpdate waits for
 * the wheel to stop, then adds the slice multiplier times the last currency purchase to the
 * earnings, flashes the slice and saves both counts. While tokens remain, the button is rearmed.
 * At zero, GameOver moves the earnings into the user's credits and shows the win dialog, and its
 * OK button calls the completion callback.
 */
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WheelPurchaseSweetener : PurchaseSweetener
{
    /// <summary>
    /// A slice with a selection weight and a payout multiplier.
    /// </summary>
    public class PurchaseSweetenerWheelSliceData : SpinningWheelSlice
    {
        public float Weight { get; set; }
        public float Multiplier { get; set; }

        public PurchaseSweetenerWheelSliceData()
        {
            TextColor = "0:0:0:255";
        }

        public override string GetText()
        {
            // The label rounds to a whole percent: 1.5 shows "150%" and 0.75 shows "75%".
            return Mathf.RoundToInt(Multiplier * 100) + "%";
        }
    }

    public class PurchaseSweetenerWheelResult : PurchaseSweetenerReward
    {
        public Resource Resource { get; set; }
        public double Amount { get; set; }
        public int AmountIndex { get; set; }
    }

    public GameObject View;
    public GameObject SpinVFX;
    public GameObject StartSpinVFX;
    public List<SpinningWheel> Wheels;
    public tk2dSprite WheelTicker;
    public tk2dSprite Dimmer;
    public tk2dUIItem SpinButton;
    public tk2dTextMesh ButtonText;
    public tk2dSprite ButtonColor;
    public AudioClip BackgroundSoundClip;
    private AudioSource BackgroundSound;
    public AudioSource SpinSound;
    public AudioSource WinSound;
    public GameObject WinAnimation;
    public AudioSource DialogSound;
    public tk2dTextMesh PurchaseAmount;
    public tk2dTextMesh CreditsEarned;

    // win flashes
    public tk2dSprite WinFlashWheelInner;
    public tk2dSprite WinFlashWheelOuter;
    public tk2dSprite JackpotWinFlashWheelInner;
    public tk2dSprite JackpotWinFlashWheelOuter;
    public tk2dFont WheelTextFont;

    // counters
    private double credits;
    /// <summary>
    /// Setting CreditValue also rewrites the earned-credits label, which lets HOTween animate the
    /// counter by tweening this property by name.
    /// </summary>
    public double CreditValue
    {
        get { return credits; }
        set
        {
            credits = value;
            CreditsEarned.text = Util.CreditFormat(value);
        }
    }

    public event System.Action OnComplete;

    // win
    public GameObject WinDialog;
    public GameObject RegularWinLayer;
    public tk2dTextMesh WinText;
    public tk2dUIItem CloseButton;

    // wheel data
    private List<MegaWheelPayout> SlicePayoutsData;
    private float WheelSliceRads;
    private bool IsSpinning;
    private float ElapsedTime;
    private int StopIndexPayout;
    private Resource Reward;
    private Vector3 WheelLocation;
    private bool HasFinished;
    /// <summary>
    /// In-memory token and earnings counts, written back to the user resources only after each spin
    /// settles.
    /// </summary>
    private double PurchaseSweetenerTokens = 0.0;
    private double CreditsEarnedValue = 0.0;
    /// <summary>
    /// True when Init's last argument is true, which skips the slide-in and fade tweens.
    /// </summary>
    private bool Instant = false;
    private List<PurchaseSweetenerWheelSliceData> SliceData = new List<PurchaseSweetenerWheelSliceData>();

    // stats
    private string StatsName = "WheelPurchaseSweetener";

    void Start()
    {

    }

    public override void Init(Dictionary<string, object> data, System.Action onCompleteAction, bool showStartupAnimation = false)
    {
        ParseData(data);
        OnComplete = onCompleteAction;
        Instant = showStartupAnimation;

        // event handling
        if (SpinButton != null)
        {
            // The handler is added here and removed on click, so each click gives one spin until
            // the result is processed.
            SpinButton.OnClick += SpinButton_OnClick;
        }

        Setup();
        AnimatedIn();
        StatsManager.Instance.QuickEvent(StatsName + "LoadComplete");
    }

    private void ParseData(Dictionary<string, object> data)
    {
        // WheelSlices must be a list of dictionaries, each holding Multiplier, Weight and
        // SliceSize. Slices keep list order, which is also the index order used for stopping and
        // payout.
        foreach (Dictionary<string, object> sd in data["WheelSlices"] as List<object>)
        {
            PurchaseSweetenerWheelSliceData psd = new PurchaseSweetenerWheelSliceData();
            psd.Multiplier = Convert.ToSingle(sd["Multiplier"]);
            psd.Weight = Convert.ToSingle(sd["Weight"]);
            psd.SliceSize = Convert.ToInt32(sd["SliceSize"]);

            SliceData.Add(psd);
        }
    }

    private void Setup()
    {
        // ResetWheel resets every wheel in the list, but only the first wheel is populated and
        // spun afterwards.
        ResetWheel();

        // Setup the wheels
        Wheels[0].PopulateWheel(SliceData.Select(x => x as SpinningWheelSlice).ToList());

        View.SetActive(false);

        PurchaseSweetenerTokens = UserManager.Instance.User.GetResource("PurchaseSweetenerToken").Count;
        CreditsEarnedValue = UserManager.Instance.User.GetResource("PurchaseSweetenerCreditsEarned").Count;

        double lastPurchaseAmount = UserManager.Instance.User.GetResource("PurchaseSweetenerLastCurrencyPurchase").Count;
        PurchaseAmount.text = Util.CreditFormat(lastPurchaseAmount);
        CreditsEarned.text = Util.CreditFormat(CreditsEarnedValue);
        // The field is assigned directly because the label was just written; the counter tween
        // later starts from this value.
        credits = CreditsEarnedValue;

        // The background loop is kept so GameOver can stop it.
        BackgroundSound = SlotsAudioManager.Instance.Loop(BackgroundSoundClip);
        SlotsAudioManager.Instance.Play(BackgroundSound);
    }

    private void AnimatedIn()
    {
        // animate things in
        Vector3 startLoc = this.gameObject.transform.localPosition;
        // Without Instant, the view starts 500 units lower and tweens up over one second, and the
        // button fades in after a one-second delay.
        if (Instant)
        {
            WheelLocation = new Vector3(startLoc.x, startLoc.y, startLoc.z);
        }
        else
        {
            WheelLocation = new Vector3(startLoc.x, startLoc.y - 500, startLoc.z);
        }
        this.gameObject.transform.localPosition = WheelLocation;
        View.SetActive(true);

        if (!Instant)
        {
            HOTween.To(this.gameObject.transform, 1.0f, new TweenParms().Prop("localPosition", this.gameObject.transform.localPosition + new Vector3(0, 500, 0)));

            HOTween.To(Dimmer, 1.0f, new TweenParms().Prop("color", new Color(0, 0, 0, 0.8f)));
            HOTween.To(ButtonText, 1.0f, new TweenParms().Prop("color", new Color(1, 1, 1, 1.0f)).Delay(1.0f));
            HOTween.To(ButtonColor, 1.0f, new TweenParms().Prop("color", new Color(1, 1, 1, 1.0f)).Delay(1.0f));
        }
        else
        {
            Dimmer.color = new Color(0, 0, 0, 0.8f);
            ButtonText.color = new Color(1, 1, 1, 1.0f);
            ButtonColor.color = new Color(1, 1, 1, 1.0f);
        }
    }

    void OnEnable()
    {
        // Hides the view until AnimatedIn shows it, and shows the pre-spin effect.
        View.SetActive(false);
        StartSpinVFX.SetActive(true);
    }

    private void SpinButton_OnClick()
    {
        SpinButton.OnClick -= SpinButton_OnClick;

        // Start spining the wheel 
        PurchaseSweetenerWheelResult result = GetResult();

        // The slice is chosen before the wheel moves, and the wheel is told which index to stop
        // on.
        StopIndexPayout = result.AmountIndex;
        Reward = result.Resource;

        Wheels[0].SpinWheel(StopIndexPayout);

        ElapsedTime = 0.0f;
        IsSpinning = true;

        SpinVFX.SetActive(true);
        StartSpinVFX.SetActive(false);

        ButtonText.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);

        SpinSound.gameObject.SetActive(true);
        SlotsAudioManager.Instance.Play(SpinSound);

        HasFinished = false;
        PurchaseSweetenerTokens--;

        WinFlashWheelInner.gameObject.SetActive(false);
        WinFlashWheelOuter.gameObject.SetActive(false);
        JackpotWinFlashWheelInner.gameObject.SetActive(false);
        JackpotWinFlashWheelOuter.gameObject.SetActive(false);

        StatsManager.Instance.QuickEvent(StatsName + "SpinClick");
    }

    private PurchaseSweetenerWheelResult GetResult()
    {
        PurchaseSweetenerWheelResult result = null;

        // Count starts at 0 as the fallback reward when no slice is selected.
        Resource reward = new Resource()
        {
            Name = "Credits",
            Count = 0
        };

        double totalWeight = 0.0;
        foreach (PurchaseSweetenerWheelSliceData sd in SliceData)
        {
            totalWeight += sd.Weight;
        }

        System.Random rand = new System.Random();
        // This is a roulette pick over the summed weights. With weights 5, 3 and 2 the total is
        // 10. A selector of 6.4 passes slice 0 (it is not below 5, leaving 1.4) and lands on slice
        // 1, giving index 1 and that slice's multiplier.
        double selector = rand.NextDouble() * totalWeight;
        int index = 0;
        double payoutRate = 0;
        foreach (PurchaseSweetenerWheelSliceData sd in SliceData)
        {
            if (selector < sd.Weight)
            {
                reward = new Resource()
                {
                    Name = "Credits",
                    Count = sd.Multiplier
                };
                payoutRate = sd.Multiplier;
                break;
            }
            else
            {
                index++;
                selector -= sd.Weight;
            }
        }

        result = new PurchaseSweetenerWheelResult()
        {
            Resource = reward,
            Amount = payoutRate,
            AmountIndex = index
        };

        return result;
    }

    void FixedUpdate()
    {
        if (!IsSpinning) return;

        float dT = Time.deltaTime;
        ElapsedTime += dT;

        // The stopped-wheel branch runs once per spin, because HasFinished blocks repeats until
        // the next click clears it.
        if (!Wheels[0].IsWheelSpinning() && !HasFinished)
        {
            HasFinished = true;
            IsSpinning = false;
            SpinSound.Stop();

            WinSound.gameObject.SetActive(true);
            SlotsAudioManager.Instance.Play(WinSound);

            // The payout scales with the last currency purchase: a 1.5 multiplier after a 2000
            // purchase adds 3000 to the earnings.
            double rate = UserManager.Instance.User.GetResource("PurchaseSweetenerLastCurrencyPurchase").Count;

            CreditsEarnedValue += Reward.Count * rate;
            // The counter label animates linearly from its current value to the new total over
            // three seconds.
            HOTween.To(this, 3.0f, new TweenParms().Prop("CreditValue", new PlugDouble(CreditsEarnedValue)).Ease(EaseType.Linear));

            tk2dSprite flashOne = WinFlashWheelInner;
            tk2dSprite flashTwo = WinFlashWheelOuter;
            Vector3 flashScale = new Vector3(0, -0.9f, 0.00001f);
            Vector3 flashTwoScale = new Vector3(0.0f, -0.3f, 0.00001f);

            // A slice of size one uses the jackpot flash with a slightly larger offset.
            if (SliceData[StopIndexPayout].SliceSize == 1)
            {
                flashOne = JackpotWinFlashWheelInner;
                flashScale = new Vector3(0, -1f, 0.00001f);
            }

            flashOne.gameObject.SetActive(true);
            // Parenting the flash to the slice's text mesh places it on the stopped slice and
            // keeps it moving with the wheel.
            flashOne.transform.parent = Wheels[0].GetWheelTextMesh(StopIndexPayout).transform;
            flashOne.transform.localPosition = flashScale;
            flashOne.transform.localScale = new Vector3(1, 1, 1);
            flashOne.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
            // Alpha starts at zero, and the chained tweens pulse it in, out, in and out at 0.7
            // seconds each, 2.8 seconds in all.
            BarAlpha = 0.0f;

            HOTween.To(this, 0.7f, new TweenParms()
                .Prop("BarAlpha", 1.0f, false).OnComplete(() =>
                {
                    HOTween.To(this, 0.7f, new TweenParms()
                             .Prop("BarAlpha", 0.0f, false).OnComplete(() =>
                             {
                                 HOTween.To(this, 0.7f, new TweenParms()
                                          .Prop("BarAlpha", 1.0f, false).OnComplete(() =>
                                          {
                                              HOTween.To(this, 0.7f, new TweenParms()
                                                       .Prop("BarAlpha", 0.0f, false));
                                          }));
                             }));
                }));

            // Save the win/tokens
            UserManager.Instance.User.SetResource("PurchaseSweetenerToken", PurchaseSweetenerTokens);
            // Both counts are saved after every spin, so the stored values follow each result;
            // GameOver later resets the saved earnings to zero.
            UserManager.Instance.User.SetResource("PurchaseSweetenerCreditsEarned", CreditsEarnedValue);

            // Log the reward...
            StatsManager.Instance.LogEvent(StatsName + "Results", new Dictionary<string, object>()
            { { "CreditSlice", SliceData[StopIndexPayout].Multiplier } }
            );
            // Heartbeat stats record the raw multiplier as the inflow, not the scaled credits.
            StatsManager.Instance.AppendHeartbeatStatsData("Inflow", StatsName, Reward.Count);

            // Check if the tokens are done
            if (PurchaseSweetenerTokens > 0)
            {
                // Reset to play again
                SpinVFX.SetActive(false);
                if (SpinButton != null)
                {
                    // The handler is re-added only while tokens remain, which arms the button for
                    // the next spin; at zero the flow goes to GameOver instead.
                    SpinButton.OnClick += SpinButton_OnClick;
                }
            }
            else
            {
                // Game over
                GameOver();
            }
        }
    }

    private void ResetWheel()
    {
        IsSpinning = false;
        ElapsedTime = 0.0f;

        foreach (SpinningWheel wheel in Wheels)
        {
            wheel.ResetWheel();
        }

        Dimmer.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        ButtonText.color = new Color(1, 1, 1, 0.0f);
        ButtonColor.color = new Color(1, 1, 1, 0.0f);
        SpinVFX.SetActive(false);
        WinDialog.SetActive(false);
        // The win dialog is pushed 7 units back in z here, and GameOver tweens it forward by the
        // same 7 when it appears.
        WinDialog.transform.localPosition = WinDialog.transform.localPosition + new Vector3(0, 0, -7);

        WinFlashWheelInner.gameObject.SetActive(false);
        WinFlashWheelOuter.gameObject.SetActive(false);
        JackpotWinFlashWheelInner.gameObject.SetActive(false);
        JackpotWinFlashWheelOuter.gameObject.SetActive(false);
    }

    public void Reset()
    {

    }

    /// <summary>
    /// Zeroes the saved earnings and adds the in-memory total, which already includes them from
    /// Setup, to the user's credits. The win dialog appears after a 1.5 second wait.
    /// </summary>
    public void GameOver()
    {
        // Reset the earned credits
        UserManager.Instance.User.SetResource("PurchaseSweetenerCreditsEarned", 0.0);

        // Apply the credits to the user
        UserManager.Instance.User.Credits += CreditsEarnedValue;

        if (BackgroundSound != null)
        {
            BackgroundSound.Stop();
        }

        if (WinAnimation != null)
        {
        }

        Sequence s = new Sequence();
        s.AppendInterval(1.5f);
        s.AppendCallback(() =>
        {
            WinDialog.SetActive(true);
            HOTween.To(WinDialog.transform, 1.0f, new TweenParms().Prop("localPosition", WinDialog.transform.localPosition + new Vector3(0, 0, 7)));
            WinText.text = Util.CreditFormat(CreditsEarnedValue);

            RegularWinLayer.SetActive(true);
            if (DialogSound != null)
            {
                DialogSound.gameObject.SetActive(true);
                SlotsAudioManager.Instance.Play(DialogSound);
            }

            // ClearEvents removes any earlier handlers, so OK runs only OnOkClick.
            CloseButton.ClearEvents();
            CloseButton.OnClick += OnOkClick;
        });
        s.Play();
    }

    private void OnOkClick()
    {
        // The handler is removed first, so OnComplete fires once per dialog.
        CloseButton.OnClick -= OnOkClick;

        if (OnComplete != null)
        {
            OnComplete();
        }
    }

    private float barAlpha;
    /// <summary>
    /// BarAlpha drives all four flash sprites together; only the active ones are visible, so the
    /// same pulse serves both normal and jackpot wins.
    /// </summary>
    public float BarAlpha
    {
        get
        {
            return barAlpha;
        }
        set
        {
            barAlpha = value;
            if (WinFlashWheelInner != null) WinFlashWheelInner.color = new Color(1, 1, 1, value);
            if (WinFlashWheelOuter != null) WinFlashWheelOuter.color = new Color(1, 1, 1, value);
            if (JackpotWinFlashWheelInner != null) JackpotWinFlashWheelInner.color = new Color(1, 1, 1, value);
            if (JackpotWinFlashWheelOuter != null) JackpotWinFlashWheelOuter.color = new Color(1, 1, 1, value);
        }
    }
}
