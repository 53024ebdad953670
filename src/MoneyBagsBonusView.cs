/*
 * Runs an offer bonus in which each bag shows a multiple of the bet, and each offer is revealed by
 * lighting two or three bags whose values add up to the prize. Start loads the config, builds the
 * machine and state machine, and wires the take and retry buttons. It also precomputes two
 * lookups: from each bag value to the positions that hold it, and from every two- and three-bag
 * sum to the value combinations that make it. SetOfferInfo labels the bags and raises OnBegin a
 * second later. SetCurrentOffer plays a flicker animation, then lights a matching combination and
 * enables the buttons. Clicks are forwarded as OnTakeDeal or OnPassDeal only while
 * ButtonsPressable is set. CompleteBonus shows the win dialog and raises OnComplete four seconds
 * later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections;
using UnityEngine;
using Engine;
using Holoville.HOTween;

public class MoneyBagsBonusView : BonusView, IMoneyBagsBonusView
{
    public event System.Action OnTakeDeal;
    public event System.Action OnPassDeal;
    public event System.Action OnBegin;
    public event System.Action OnComplete;

    public tk2dTextMesh OfferText, RemainingText, WinningsText;

    public List<tk2dSprite> BagsOrdered = new List<tk2dSprite>();
    public List<tk2dSprite> GlowsOrdered = new List<tk2dSprite>();
    /// <summary>
    /// Zero by default. SetOfferInfo multiplies each bag value by it for the labels, so left at 0
    /// every bag reads 0.
    /// </summary>
    public int Bet = 0;
    public tk2dSprite OfferSprite, Dimmer;
    public GameObject WinDialog;
    public tk2dUIItem TakeButton, RetryButton;
    public tk2dSprite TakeButtonSprite, RetryButtonSprite;
    public tk2dSlicedSprite TakeButtonSlicedSprite, RetryButtonSlicedSprite;
    public ParticleSystem TakeParticle, RetryParticle;
    public GameObject ResultPrefab;

    private MoneyBagsConfig Config;
    private MoneyBagsBonusMachine Machine;
    private Vector3 BonusPosition;
    private bool ButtonsPressable;
    /// <summary>
    /// Picks left, as last given to UpdateTries. The retry button stays visible only while this is
    /// above zero.
    /// </summary>
    private int Tries;

    /// <summary>
    /// Keeps a bag sprite and its glow together so the shuffles in AnimateNewOffer move them as
    /// one.
    /// </summary>
    public class BagGlowPair
    {
        public tk2dSprite Bag;
        public tk2dSprite Glow;
    }

    /// <summary>
    /// The same pairs as BagsOrdered and GlowsOrdered, reordered in place by each shuffle.
    /// </summary>
    private List<BagGlowPair> bagsShuffled = new List<BagGlowPair>();
    /// <summary>
    /// Maps a sum of two or three bag values to the space-separated value lists that produce it,
    /// for example 15 to "5 10".
    /// </summary>
    private Dictionary<double, List<string>> lightCombos = new Dictionary<double, List<string>>();
    /// <summary>
    /// Maps a bag value to the config positions that hold it. Positions are stored as doubles and
    /// cast back to int when used.
    /// </summary>
    private Dictionary<double, List<double>> bagIndex = new Dictionary<double, List<double>>();

    private void Start()
    {
        TextAsset asset = ConfigAsset;
        Stream stream = new MemoryStream(asset.bytes);

        Config = new MoneyBagsConfig(stream);
        Machine = new MoneyBagsBonusMachine(Config);
        StateMachine = new BonusStateMachine(Machine, UserManager.Instance.User, this, this.GameLogic);

        TakeButton.OnClick += TakeButton_OnClick;
        TakeButton.OnDown += TakeButton_OnDown;
        TakeButton.OnUp += TakeButton_OnUp;

        RetryButton.OnClick += RetryButton_OnClick;
        RetryButton.OnDown += RetryButton_OnDown;
        RetryButton.OnUp += RetryButton_OnUp;

        Vector3 pos = this.gameObject.transform.localPosition;
        // Position 2500 below the placed spot. Reset jumps here and tweens back up by 2500.
        BonusPosition = new Vector3(pos.x, pos.y - 2500.0f, pos.z);

        // pair bags with glows
        for (int i = 0; i < BagsOrdered.Count; i++)
        {
            // Pairs by position, so GlowsOrdered needs at least as many entries as BagsOrdered.
            bagsShuffled.Add(new BagGlowPair { Bag = BagsOrdered[i], Glow = GlowsOrdered[i] });
        }

        // set up index and light combos
        for (int i = 0; i < Config.BagValues.Count; i++)
        {
            double val = Config.BagValues[i];
            // A repeated value collects all of its positions. For example, values [1, 5, 5] give 5
            // → [1, 2].
            if (bagIndex.ContainsKey(val))
                bagIndex[val].Add(i);
            else
            {
                List<double> indexes = new List<double>();
                indexes.Add(i);
                bagIndex.Add(Config.BagValues[i], indexes);
            }
        }

        // Sums every pair of positions i<j. With [1, 5, 5], 6 maps to two "1 5" entries and 10
        // maps to "5 5".
        for (int i = 0; i < Config.BagValues.Count - 1; i++)
        {
            for (int j = i + 1; j < Config.BagValues.Count; j++)
            {
                double total = Config.BagValues[i] + Config.BagValues[j];
                if (lightCombos.ContainsKey(total))
                {
                    lightCombos[total].Add(Config.BagValues[i].ToString() + " " + Config.BagValues[j].ToString());
                }
                else
                {
                    List<string> combos = new List<string>();
                    combos.Add(Config.BagValues[i].ToString() + " " + Config.BagValues[j].ToString());
                    lightCombos[total] = combos;
                }
            }
        }

        // Does the same for every triple i<j<g, so one sum can hold both pair and triple
        // combinations. With [1, 5, 5], 11 maps to "1 5 5".
        for (int i = 0; i < Config.BagValues.Count - 2; i++)
        {
            for (int j = i + 1; j < Config.BagValues.Count -1; j++)
            {
                for (int g = j + 1; g < Config.BagValues.Count; g++)
                {
                    double total = Config.BagValues[i] + Config.BagValues[j] + Config.BagValues[g];
                    if (lightCombos.ContainsKey(total))
                    {
                        lightCombos[total].Add(Config.BagValues[i].ToString() + " " + Config.BagValues[j].ToString()
                            + " " + Config.BagValues[g].ToString());
                    }
                    else
                    {
                        List<string> combos = new List<string>();
                        combos.Add(Config.BagValues[i].ToString() + " " + Config.BagValues[j].ToString()
                            + " " + Config.BagValues[g].ToString());
                        lightCombos[total] = combos;
                    }
                }
            }
        }
    }

    private void Begin()
    {
        // Called by name through Invoke from SetOfferInfo, one second after the bags are labeled.
        if (OnBegin != null) this.OnBegin();
    }
    private void RetryButton_OnClick()
    {
        // Clicks are dropped while the offer animation, setup or completion has disabled the
        // buttons.
        if (ButtonsPressable && OnPassDeal != null) this.OnPassDeal();
    }

    private void RetryButton_OnDown()
    {
        // Swaps to the pressed art; OnUp restores the normal art, with the same ButtonsPressable
        // gate.
        if (ButtonsPressable) RetryButtonSprite.spriteId = RetryButtonSprite.GetSpriteIdByName("button_tryagain_down");
    }

    private void RetryButton_OnUp()
    {
        if (ButtonsPressable) RetryButtonSprite.spriteId = RetryButtonSprite.GetSpriteIdByName("button_tryagain_up");
    }

    private void TakeButton_OnClick()
    {
        if (ButtonsPressable && OnTakeDeal != null) this.OnTakeDeal();
    }

    private void TakeButton_OnDown()
    {
        if (ButtonsPressable) TakeButtonSprite.spriteId = TakeButtonSprite.GetSpriteIdByName("button_takeoffer_down");
    }

    private void TakeButton_OnUp()
    {
        if (ButtonsPressable) TakeButtonSprite.spriteId = TakeButtonSprite.GetSpriteIdByName("button_takeoffer_up");
    }

    public void SetOfferInfo(int tries)
    {
        // Config.BagValues is indexed by bag position, so it needs a value for each bag.
        for (int i = 0; i < BagsOrdered.Count; i++)
        {
            double val = Config.BagValues[i] * Bet;
            // Large values are shortened. A value of 50 with a bet of 1,000,000 gives 50,000,000;
            // because that is at least 1e7, it is divided by 1e6 and shown as 50 followed by M.
            if (val >= 1e7)
            {
                val = val / 1e6;
                BagsOrdered[i].gameObject.GetComponentInChildren<tk2dTextMesh>().text = Util.CreditFormat(val, invalidateIfZero: false, showCurrency: false, decimalFormat: Util.DecimalFormat.NoDecimals,
                    roundTraditionally: false) + "M";
            }
            else
                BagsOrdered[i].gameObject.GetComponentInChildren<tk2dTextMesh>().text = Util.CreditFormat(val, invalidateIfZero: false, showCurrency: false, decimalFormat: Util.DecimalFormat.NoDecimals,
                    roundTraditionally: false);

            BagsOrdered[i].gameObject.GetComponentInChildren<tk2dTextMesh>().Commit();
        }

        // OnBegin fires a second later. Until then the buttons stay greyed with retry visible, and
        // Reset relights the bags and replays the slide-in.
        Invoke("Begin", 1);

        ToggleButtons(false, true);
        this.Reset();
    }

    public void SetCurrentOffer(double value, double prize, int tries)
    {
        UpdateTries(tries);
        StartCoroutine(AnimateNewOffer(value, prize));

    }

    /// <summary>
    /// active controls whether clicks and pressed art respond, whether the particles play, and
    /// whether the buttons are white or grey; disabling also clears the offer text. retryActive
    /// separately shows or hides the retry button object.
    /// </summary>
    private void ToggleButtons(bool active, bool retryActive)
    {
        if (active)
        {
            ButtonsPressable = true;
            TakeParticle.Play();
            RetryParticle.Play();

            // The plain sprites take precedence. The sliced pair is tinted only when
            // TakeButtonSprite is unassigned, and then RetryButtonSlicedSprite must be assigned
            // too.
            if (TakeButtonSprite != null)
            {
                TakeButtonSprite.color = Color.white;
                RetryButtonSprite.color = Color.white;
            }
            else if (TakeButtonSlicedSprite != null)
            {
                TakeButtonSlicedSprite.color = Color.white;
                RetryButtonSlicedSprite.color = Color.white;
            }

            RetryButton.enabled = true;
            TakeButton.enabled = true;
        }
        else
        {
            ButtonsPressable = false;
            TakeParticle.Stop();
            RetryParticle.Stop();
            OfferText.text = string.Empty;

            if (TakeButtonSprite != null)
            {
                TakeButtonSprite.color = Color.gray;
                RetryButtonSprite.color = Color.gray;
            }
            else if (TakeButtonSlicedSprite != null)
            {
                TakeButtonSlicedSprite.color = Color.gray;
                RetryButtonSlicedSprite.color = Color.gray;
            }

            RetryButton.enabled = false;
            TakeButton.enabled = false;
        }

        if (retryActive)
        {
            RetryButton.gameObject.SetActive(true);
        }
        else
        {
            RetryButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// After the buttons are disabled and all bags dimmed, 17 random sets of bags flicker. Then one
    /// combination summing to prize is lit, the buttons are enabled and value is shown as the
    /// offer.
    /// </summary>
    public IEnumerator AnimateNewOffer(double value, double prize)
    {
        ToggleButtons(false, Tries > 0);
        System.Random rnd = new System.Random();

        foreach (BagGlowPair bag in bagsShuffled)
        {
            bag.Bag.color = new Color(0.3f, 0.3f, 0.3f);
            bag.Glow.color = new Color(1f, 1f, 1f, 0f); // make sure glow starts as no glow
        }

        // Each step plays a tick and re-dims the first three pairs, which covers the most that
        // were lit last step. It then shuffles and lights the new first two or three.
        for (int i = 0; i < 17; i++)
        {
            SlotsAudioManager.Instance.Play(UnityEngine.Resources.Load("Audio/CreditRollSingle") as AudioClip);
            for (int j = 0; j < 3; j++)
            {
                bagsShuffled[j].Bag.color = new Color(0.3f, 0.3f, 0.3f);
                bagsShuffled[j].Glow.color = new Color(1f, 1f, 1f, 0f); // make sure glow starts as no glow
            }

            // Next(0, 2) returns 0 or 1, so two or three bags light.
            int numBags = rnd.Next(0, 2);

            bagsShuffled.Shuffle();

            for (int j = 0; j < 2 + numBags; j++)
            {
                bagsShuffled[j].Bag.color = Color.white;
                bagsShuffled[j].Glow.color = Color.white;
            }
            // Steps 0–7 wait 0.2 s and steps 8–10 wait 0.25 s; after that each wait grows by 0.15
            // s. Step 16 waits 0.25 + 5 × 0.15 = 1.0 s.
            if (i < 8)
                yield return new WaitForSeconds(0.2f);
            else if (i < 11)
                yield return new WaitForSeconds(0.25f);
            else
                yield return new WaitForSeconds(0.25f + (i - 11) * 0.15f);
        }

        // Clears whatever the last flicker step lit before the real result is shown.
        for (int i = 0; i < 3; i++)
        {
            bagsShuffled[i].Bag.color = new Color(0.3f, 0.3f, 0.3f);
            bagsShuffled[i].Glow.color = new Color(1f, 1f, 1f, 0f); // make sure glow starts as no glow
        }

        // prize has to be one of the pair or triple sums built in Start, or this lookup throws
        // KeyNotFoundException.
        List<string> lightOptions = lightCombos[prize];

        // Shuffling the stored list picks a random combination, and the new order stays in
        // lightCombos.
        lightOptions.Shuffle();

        double prev = -1;

        // Sorted so equal values sit together, which the prev comparison relies on.
        List<double> bags = lightOptions[0].Split(' ').Select(double.Parse).ToList();
        bags.Sort();

        foreach (double bag in bags)
        {
            // A value seen twice in a row lights both positions that hold it. With [1, 5, 5], "5
            // 5" lights positions 1 and 2.
            if (bag == prev)
            {
                BagsOrdered[(int)bagIndex[bag][0]].color = Color.white;
                BagsOrdered[(int)bagIndex[bag][1]].color = Color.white;
                GlowsOrdered[(int)bagIndex[bag][0]].color = Color.white;
                GlowsOrdered[(int)bagIndex[bag][1]].color = Color.white;
            }
            else
            {
                // A value held at two or more positions lights one of its first two positions at
                // random. A value held at a single position lights that one.
                int choiceIndex = rnd.Next(0, 2);
                if (bagIndex[bag].Count > 1)
                {
                    BagsOrdered[(int)bagIndex[bag][choiceIndex]].color = Color.white;
                    GlowsOrdered[(int)bagIndex[bag][choiceIndex]].color = Color.white;
                }
                else
                {
                    BagsOrdered[(int)bagIndex[bag][0]].color = Color.white;
                    GlowsOrdered[(int)bagIndex[bag][0]].color = Color.white;
                }
            }
            prev = bag;
        }

        SlotsAudioManager.Instance.Play(UnityEngine.Resources.Load("Audio/RewardAppear") as AudioClip);
        yield return new WaitForSeconds(0.25f);
        // Retry stays visible only while picks remain.
        ToggleButtons(true, Tries > 0);

        this.OfferText.text = Util.CreditFormat(value, invalidateIfZero: false, showCurrency: false, decimalFormat: Util.DecimalFormat.NoDecimals,
            roundTraditionally: false);
        this.OfferText.Commit();
    }

    public void UpdateTries(int tries)
    {
        // Stored so later ToggleButtons calls can decide whether retry stays visible.
        this.Tries = tries;
        RemainingText.text = tries.ToString();
        RemainingText.Commit();
    }

    public void CompleteBonus(double amount)
    {
        StartCoroutine(CompletionAnimation(amount));
    }

    /// <summary>
    /// Logs completion with the remaining tries, ducks the background audio, shows the winnings,
    /// slides the dialog 300 forward on z, disables the buttons, and raises OnComplete after 4 s.
    /// </summary>
    public IEnumerator CompletionAnimation(double amount)
    {
        StatsManager.Instance.LogEvent("Bonus_" + Config.Name + "_DND_Complete", 
            new Dictionary<string, object>() { {"TriesRemaining", this.Tries.ToString() } });

        // duck for sound length + 5s
        GameLogic.DuckBGAudio(5.0f + SlotsAudioManager.Instance.Play(UnityEngine.Resources.Load("Audio/RewardSummaryDialog") as AudioClip));

        WinDialog.gameObject.SetActive(true);
        WinningsText.text = Util.CreditFormat(amount, invalidateIfZero: false, showCurrency: false, decimalFormat: Util.DecimalFormat.NoDecimals,
            roundTraditionally: false);
        WinningsText.Commit();

        // Reset moves the dialog back 300 when it finds it active, so the forward and back offsets
        // stay paired.
        HOTween.To(this.WinDialog.transform, 1.0f, new TweenParms().Prop("localPosition",
            WinDialog.transform.localPosition + new Vector3(0.0f, 0.0f, 300.0f)));
        
        ToggleButtons(false, Tries > 0);

        yield return new WaitForSeconds(4.0f);

        RaiseComplete();
    }

    private void RaiseComplete()
    {
        if (OnComplete != null)
            OnComplete();
    }

    /// <summary>
    /// Lights every bag and glow, restores picks to NumPicks, and replays the entry: the panel
    /// jumps 2500 down with a clear dimmer, then over one second it slides up while the dimmer
    /// fades to opaque black.
    /// </summary>
    public void Reset()
    {
        foreach (tk2dSprite bag in BagsOrdered)
        {
            bag.color = Color.white;
        }

        foreach (tk2dSprite glow in GlowsOrdered)
        {
            glow.color = Color.white;
        }

        // The z offset is undone only while the dialog is showing, matching the single forward
        // tween in CompletionAnimation.
        if (WinDialog.gameObject.activeSelf)
        {
            WinDialog.gameObject.SetActive(false);
            WinDialog.transform.localPosition = WinDialog.transform.localPosition + new Vector3(0.0f, 0.0f, -300.0f);
        }

        UpdateTries(Machine.Config.NumPicks);
        ToggleButtons(false, true);

        this.gameObject.transform.localPosition = BonusPosition;
        this.Dimmer.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);

        HOTween.To(this.gameObject.transform, 1.0f, new TweenParms().Prop("localPosition",
            this.gameObject.transform.localPosition + new Vector3(0.0f, 2500.0f, 0.0f)));
        HOTween.To(this.Dimmer, 1.0f, new TweenParms().Prop("color", new Color(0.0f, 0.0f, 0.0f, 1.0f)));
    }
}
