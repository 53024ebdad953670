/*
 * Runs a prize-wheel bonus. Start loads the wheel config from the serialized asset and builds the
 * bonus machine and a state machine that is handed this view. Init receives the landing slice
 * index, the reward and the bet; it resets the wheel, fills the slices from the config, shows or
 * hides the grand-jackpot slice, tweens the panel into view and arms the spin button. A click
 * starts the wheel toward the stored index. FixedUpdate then polls the wheel until it stops and
 * calls GameOver, which fills in the win dialog after 1.5 s and raises OnComplete 4 s after that.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;

using UnityEngine;
using Engine;

using Holoville.HOTween;
using Holoville.HOTween.Core;

public class MegaWheelBonusView : BonusView, IBonusView
{
    public event Action OnComplete;

    public SpinningWheel WheelObj;
    public GameObject View;
    public GameObject SpinVFX, StartSpinVFX;
    public tk2dSprite WheelTicker, Dimmer;
    public tk2dUIItem SpinButton;
    public tk2dTextMesh ButtonText;
    public tk2dSprite ButtonColor;

    public AudioSource SpinSound;
    public GameObject WinAnimation;
    public AudioSource DialogSound;

    public tk2dSprite GrandJackpotSlice;
    public GameObject WinDialog, RegularWinLayer, JackpotWinLayer;
    public tk2dTextMesh WheelMultiplierText, BetMultiplierText, WinText, WedgeText;
    public tk2dBaseSprite WedgeArt;

    private MegaWheelConfig Config;
    private MegaWheelBonusMachine Machine;
    private List<double> SlicePayouts;
    private List<MegaWheelPayout> SlicePayoutsData;
    private double Bet;
    private double[] Payouts;

    private float WheelSliceRads;
    private bool IsSpinning, IsSlowing;
    private float RotationInRadians;
    private float Speed, ElapsedTime;
    /// <summary>
    /// Slice index the wheel is told to land on. GameOver also uses it to index Config.Payouts, so
    /// it must be valid for that list.
    /// </summary>
    private int StopIndex;
    /// <summary>
    /// Win passed to Init; its Count is the amount GameOver displays.
    /// </summary>
    private Resource Reward;
    /// <summary>
    /// Position 500 units below where the panel was placed. ResetWheel jumps the panel here and
    /// Init tweens it back up by 500.
    /// </summary>
    private Vector3 WheelLocation;
    /// <summary>
    /// Set once the wheel has stopped and cleared on each click, so GameOver fires once per spin.
    /// </summary>
    private bool HasFinished;
    private float WhenToStopSpinning;

    private void Start()
    {
        // Load config
        TextAsset asset = ConfigAsset;
        Stream stream = new MemoryStream(asset.bytes);
        Config = MegaWheelConfig.FromFile(stream);

        Machine = new MegaWheelBonusMachine(Config);

        StateMachine = new BonusStateMachine(Machine, UserManager.Instance.User, this, this.GameLogic);

        Vector3 pos = this.gameObject.transform.localPosition;
        WheelLocation = new Vector3(pos.x, pos.y - 500, pos.z);
    }

    void OnEnable()
    {
        // Keeps the wheel panel hidden until Init shows it, and restores the pre-spin effect that
        // the click turns off.
        View.SetActive(false);
        StartSpinVFX.SetActive(true);
        ChangeSnapshot();
    }

    void SpinButton_OnClick()
    {
        // Unsubscribes first so further taps during a spin cannot restart the wheel. Init
        // subscribes the handler again for the next bonus.
        SpinButton.OnClick -= SpinButton_OnClick;
        WheelObj.SpinWheel(StopIndex);
        IsSpinning = true;
        SpinVFX.SetActive(true);
        StartSpinVFX.SetActive(false);
        // Greys the label to show the button no longer responds.
        ButtonText.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
        
        SpinSound.gameObject.SetActive(true);
        SlotsAudioManager.Instance.Play(SpinSound, 1.0f, 0.0f, -1f);

        HasFinished = false;
    }

    void FixedUpdate()
    {
        if (!IsSpinning)
            return;

        float dt = Time.deltaTime;
        ElapsedTime += dt;

        // Wheel motion belongs to SpinningWheel; this method only polls it each physics step while
        // IsSpinning is set.
        if (!WheelObj.IsWheelSpinning() && !HasFinished)
        {
            // Enough wheel rotation has passed.
            // Stop the wheel.
            HasFinished = true;

            Debug.Log("MT - Stopped at speed: " + Speed + " with fixed update time of " + Time.deltaTime);
            IsSpinning = false;
            GameOver(Reward.Count);
        }
    }

    /// <summary>
    /// Returns everything to its pre-entry state. The dimmer, label and button backing are made
    /// fully transparent so Init's tweens can fade them in.
    /// </summary>
    void ResetWheel()
    {
        IsSpinning = IsSlowing = false;
        ElapsedTime = 0.0f;

        WheelObj.ResetWheel();
        this.gameObject.transform.localPosition = WheelLocation;

        Dimmer.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);

        ButtonText.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        ButtonColor.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

        SpinVFX.SetActive(false);
        WinDialog.SetActive(false);
        // Pushes the dialog back 7 on z, and GameOver tweens it forward 7 when it is shown. Each
        // reset and each show have to pair up, or the dialog's depth shifts.
        WinDialog.transform.localPosition = WinDialog.transform.localPosition + new Vector3(0.0f, 0.0f, -7.0f);
    }

    public void Init(int index, Resource winnings, List<double> slicePayouts, double bet)
    {
        StopIndex = index;
        Reward = winnings;

        SlicePayouts = slicePayouts;

        Bet = bet;

        ResetWheel();

        // Populate the wheel with values
        List<SpinningWheelSlice> wheelPayouts = Config.Payouts.Select(x => x as SpinningWheelSlice).ToList();
        // Slices come from Config.Payouts cast with as, so any entry that is not a
        // SpinningWheelSlice becomes null in the list.
        WheelObj.PopulateWheel(wheelPayouts);

        var progressiveConfig = GameConfig.Instance.GetProgressiveConfigForMachine(Config.Name);
        if (GrandJackpotSlice != null)
        {
            // The jackpot slice shows only when the config has a jackpot and the bet reaches the
            // progressive minimum. GameOver applies the same bet test before it chooses the
            // jackpot layer.
            if (Config.HasJackpot() && Bet >= progressiveConfig.MinBet)
            {
                GrandJackpotSlice.gameObject.SetActive(true);
            }
            else
            {
                GrandJackpotSlice.gameObject.SetActive(false);
            }
        }

        // Slides the panel up 500 over one second, undoing ResetWheel's offset, while the dimmer
        // fades to 80% black. The label and backing fade in after a one-second delay.
        HOTween.To(this.gameObject.transform, 1.0f, new TweenParms().Prop("localPosition", 
            this.gameObject.transform.localPosition + new Vector3(0.0f, 500.0f, 0.0f)));
        HOTween.To(Dimmer, 1.0f, new TweenParms().Prop("color", new Color(0.0f, 0.0f, 0.0f, 0.8f)));
        HOTween.To(ButtonText, 1.0f, new TweenParms().Prop("color", new Color(1.0f, 1.0f, 1.0f, 1.0f)).Delay(1.0f));
        HOTween.To(ButtonColor, 1.0f, new TweenParms().Prop("color", new Color(1.0f, 1.0f, 1.0f, 1.0f)).Delay(1.0f));

        View.SetActive(true);

        if (SpinButton != null)
        {
            // Subscribed here and removed on click, so each Init arms a single spin.
            SpinButton.OnClick += SpinButton_OnClick;
        }
    }

    public void Reset()
    {
    }

    /// <summary>
    /// amount is Reward.Count, passed from FixedUpdate. The sequence waits 1.5 s, fills in and
    /// slides the dialog, waits 4 s, and then raises OnComplete.
    /// </summary>
    public void GameOver(double amount)
    {
        SpinSound.Stop();

        var gameLogic = GameObject.FindObjectOfType<GameLogic>();

        gameLogic.FadeBGAudioToZero(2.0f);

        if (WinAnimation != null)
        {
            UnityEngine.Object.Instantiate(WinAnimation);
        }

        Sequence s = new Sequence();
        s.AppendInterval(1.5f);
        s.AppendCallback(() => {

            // The landed slice's jackpot type and colors come from the config entry at StopIndex.
            var payout = Config.Payouts[StopIndex];

            WinDialog.SetActive(true);
            HOTween.To(WinDialog.transform, 1.0f, new TweenParms().Prop("localPosition",
                WinDialog.transform.localPosition + new Vector3(0.0f, 0.0f, 7.0f)));

            WinText.text = Util.CreditFormat(amount, invalidateIfZero: false, showCurrency: false, decimalFormat: Util.DecimalFormat.NoDecimals,
                roundTraditionally: false);

            var progressiveConfig = GameConfig.Instance.GetProgressiveConfigForMachine(Config.Name);
            if (payout.JackpotType == "GrandJackpot" && Bet >= progressiveConfig.MinBet)
            {
                RegularWinLayer.SetActive(false);
                JackpotWinLayer.SetActive(true);
            }
            else
            {
                RegularWinLayer.SetActive(true);
                JackpotWinLayer.SetActive(false);
                // Multiplier is amount divided by bet. For example, amount 5000 with bet 100 shows
                // 50.
                WheelMultiplierText.text = (amount / Bet).ToString();
                BetMultiplierText.text = Bet.ToString();

                // Stacks the multiplier's characters vertically for the wedge label, so 50 becomes
                // 5, a newline, then 0.
                string multiplier = (amount / Bet).ToString();
                string result = "";
                result += multiplier[0];
                for (int i = 1; i < multiplier.Length; i++)
                {
                    result += "\n";
                    result += multiplier[i];
                }

                WedgeText.text = result;

                // Colors are stored as four colon-separated components from 0 to 255, parsed with
                // the invariant culture and scaled to 0–1. For example, 255:0:0:255 gives opaque
                // red.
                string[] textColors = payout.TextColor.Split(':');
                float textR = float.Parse(textColors[0], CultureInfo.InvariantCulture.NumberFormat);
                float textG = float.Parse(textColors[1], CultureInfo.InvariantCulture.NumberFormat);
                float textB = float.Parse(textColors[2], CultureInfo.InvariantCulture.NumberFormat);
                float textA = float.Parse(textColors[3], CultureInfo.InvariantCulture.NumberFormat);
                WedgeText.color = new Color(textR / 255.0f, textG / 255.0f, textB / 255.0f, textA / 255.0f);

                string[] wedgeColors = payout.WedgeColor.Split(':');
                float wedgeR = float.Parse(wedgeColors[0], CultureInfo.InvariantCulture.NumberFormat);
                float wedgeG = float.Parse(wedgeColors[1], CultureInfo.InvariantCulture.NumberFormat);
                float wedgeB = float.Parse(wedgeColors[2], CultureInfo.InvariantCulture.NumberFormat);
                float wedgeA = float.Parse(wedgeColors[3], CultureInfo.InvariantCulture.NumberFormat);
                WedgeArt.color = new Color(wedgeR / 255.0f, wedgeG / 255.0f, wedgeB / 255.0f, wedgeA / 255.0f);
            }

            if (DialogSound != null)
            {
                DialogSound.gameObject.SetActive(true);
                SlotsAudioManager.Instance.Play(DialogSound, 1.0f, 0.0f, -1f);
            }
        });

        s.AppendInterval(4.0f);

        s.AppendCallback(() => {
            if (OnComplete != null)
                OnComplete();
        });

        s.Play();
    }

    /// <summary>
    /// Raises OnComplete at once, without GameOver's delays.
    /// </summary>
    protected void RaiseComplete()
    {
        if (OnComplete != null)
            OnComplete();
    }
}
