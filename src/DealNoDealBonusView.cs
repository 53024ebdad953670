/*
 * Drives a deal-or-no-deal bonus screen. Start parses the config from the TextAsset bytes, builds
 * the bonus machine and a BonusStateMachine that is given this view, and hooks both buttons. The
 * IDealOrNoDealBonusView members receive the offer range, each new offer and the final amount.
 * Player choices and progress go back out through OnTakeDeal, OnPassDeal, OnBegin and OnComplete.
 * ButtonsPressable gates both buttons, so clicks are ignored while an offer is still rolling.
 */
using System.Collections;
using System.IO;
using Engine;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// View component for Deal/No-Deal Bonuses.
/// </summary>
public class DealNoDealBonusView : BonusView, IDealOrNoDealBonusView
{
    public tk2dTextMesh OfferText;
    public tk2dTextMesh RemainingText;
    public tk2dTextMesh PromptText;

    public tk2dUIItem TakeButton;
    public tk2dUIItem RetryButton;

    public tk2dSprite TakeButtonSprite;
    public tk2dSprite RetryButtonSprite;

    public tk2dSlicedSprite TakeButtonSlicedSprite;
    public tk2dSlicedSprite RetryButtonSlicedSprite;

    public GameObject ResultPrefab;

    private DealNoDealConfig Config;
    private DealNoDealBonusMachine Machine;

    private bool ButtonsPressable;

    private int Tries;
    private double Low;
    private double High;

    void Start()
    {
        var configInput = ConfigAsset;
        Stream configStream = new MemoryStream(configInput.bytes);
        Config = new DealNoDealConfig(configStream);

        Machine = new DealNoDealBonusMachine(Config);
        StateMachine = new BonusStateMachine(Machine, UserManager.Instance.User, this, GameLogic);

        TakeButton.OnClick += TakeButton_OnClick;
        RetryButton.OnClick += RetryButton_OnClick;

    }
    void Begin()
    {
        if (OnBegin != null)
        {
            OnBegin();
        }
    }
    void RetryButton_OnClick()
    {
        // A click does nothing while buttons are not pressable or when nothing is subscribed.
        if (ButtonsPressable && OnPassDeal != null)
        {
            OnPassDeal();
        }
    }

    void TakeButton_OnClick()
    {
        if (ButtonsPressable && OnTakeDeal != null)
        {
            OnTakeDeal();
        }
    }

    #region Events

    public event System.Action OnTakeDeal;
    public event System.Action OnPassDeal;
    public event System.Action OnBegin;
    public event System.Action OnComplete;

    #endregion
    #region IDealOrNoDealBonusView implementation

    public void SetOfferInfo(double low, double high, int tries)
    {
        Low = low;
        // A low of zero or less is raised to 1, so neither the random roll nor the prompt starts
        // below 1.
        if (Low <= 0)
            Low = 1;
        High = high;
        // Begin raises OnBegin one second from now, after the reset below has already run.
        Invoke("Begin", 1);

        // Buttons start dimmed and disabled, with Retry visible.
        ToggleButtons(false, true);
        Reset();
    }

    public void SetCurrentOffer(double value, int tries)
    {
        // Tries is stored before the animation starts, because AnimateNewOffer uses it to decide
        // whether Retry stays visible.
        UpdateTries(tries);
        StartCoroutine(AnimateNewOffer(value));
    }

    #endregion

    void ToggleButtons(bool active, bool retryActive)
    {
        if (active)
        {
            ButtonsPressable = true;
            // The plain sprite pair takes precedence. The sliced pair is recoloured only when
            // TakeButtonSprite is unset, and the else branch dims them to alpha 0.5.
            if (TakeButtonSprite != null)
            {
                TakeButtonSprite.color = new Color(1, 1, 1, 1);
                RetryButtonSprite.color = new Color(1, 1, 1, 1);
            }
            else if (TakeButtonSlicedSprite != null)
            {
                TakeButtonSlicedSprite.color = new Color(1, 1, 1, 1);
                RetryButtonSlicedSprite.color = new Color(1, 1, 1, 1);
            }
            RetryButton.enabled = true;
            TakeButton.enabled = true;
        }
        else
        {
            ButtonsPressable = false;
            if (TakeButtonSprite != null)
            {
                TakeButtonSprite.color = new Color(1, 1, 1, 0.5f);
                RetryButtonSprite.color = new Color(1, 1, 1, 0.5f);
            }
            else if (TakeButtonSlicedSprite != null)
            {
                TakeButtonSlicedSprite.color = new Color(1, 1, 1, 0.5f);
                RetryButtonSlicedSprite.color = new Color(1, 1, 1, 0.5f);
            }
            
            RetryButton.enabled = false;
            TakeButton.enabled = false;
        }

        // Retry visibility is set apart from pressability, so Retry can be hidden while Take stays
        // usable.
        if (retryActive)
        {
            RetryButton.gameObject.SetActive(true);
        }
        else
        {
            RetryButton.gameObject.SetActive(false);
        }
    }

    public IEnumerator AnimateNewOffer(double value)
    {
        ToggleButtons(false, Tries > 0);
        // Rolls 20 random amounts between Low and High and slows down as it goes. Ten steps wait
        // 0.1 s each (1.0 s). Five wait 0.15 s each (0.75 s). The last five wait 0.15, 0.25, 0.35,
        // 0.45 and 0.55 s (1.75 s). The real offer lands after about 3.5 s.
        for (var i = 0; i < 20; i++)
        {
            SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditRollSingle") as AudioClip);
            OfferText.text = Util.CreditFormat(Random.Range((float)Low, (float)High));
            OfferText.Commit();
            if (i < 10)
            {
                yield return new WaitForSeconds(0.1f);
            }
            else if (i < 15)
            {
                yield return new WaitForSeconds(0.15f);
            }
            else
            {
                yield return new WaitForSeconds(0.15f + ((i - 15) * 0.1f));
            }
        }

        SlotsAudioManager.Instance.Play(Resources.Load("Audio/RewardAppear") as AudioClip);

        OfferText.text = Util.CreditFormat(value);
        // Amounts above one million get the smaller 40 scale instead of 60.
        if (value > 1000000)
        {
            OfferText.scale = new Vector3(40.0f, 40.0f, 40.0f);
        }
        else
        {
            OfferText.scale = new Vector3(60.0f, 60.0f, 60.0f);
        }
        OfferText.Commit();
        yield return new WaitForSeconds(0.25f);
        // Buttons return 0.25 s after the final value. Retry remains only while tries are left, so
        // Tries 0 leaves just Take.
        ToggleButtons(true, Tries > 0);
    }

    public void UpdateTries(int tries)
    {
        Tries = tries;
        // Zero or negative tries blank the text instead of showing a count.
        if (tries > 0)
        {
            RemainingText.text = "You have " + tries + " tries left...";
        }
        else
        {
            RemainingText.text = string.Empty;
        }
        RemainingText.Commit();
    }

    public void CompleteBonus(double amount)
    {
        StartCoroutine(CompletionAnimation(amount));
    }

    public IEnumerator CompletionAnimation(double amount)
    {
        StatsManager.Instance.LogEvent("Bonus_" + Config.Name + "_DND_Complete", new System.Collections.Generic.Dictionary<string, object>() {{"TriesRemaining", Tries.ToString()}});

        // Background audio is ducked for five seconds plus the value Play returns for the summary
        // clip.
        GameLogic.DuckBGAudio(5.0f + SlotsAudioManager.Instance.Play(Resources.Load("Audio/RewardSummaryDialog") as AudioClip));

        // The text pulses through 8 yoyo loops of 0.5 s, about 4 s in all. Completion is raised
        // after only 1 s, so the pulse keeps running past OnComplete.
        var scale = HOTween.To(OfferText.transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(1.5f, 1.5f, 1.5f)).Loops(8, LoopType.Yoyo));

        yield return new WaitForSeconds(1.0f);
        RaiseComplete();
    }

    void RaiseComplete()
    {
        if(OnComplete != null)
        {
            OnComplete();
        }
    }

    public void Reset()
    {
        // Before any offer, the offer text shows High and the tries counter shows the config's
        // NumPicks.
        OfferText.text = Util.CreditFormat(High);
        OfferText.Commit();
        UpdateTries(Machine.Config.NumPicks);
        PromptText.text = "Win between " + Util.CreditFormat(Low) + " and " + Util.CreditFormat(High);
        PromptText.Commit();
        ToggleButtons(false, true);
    }
}
