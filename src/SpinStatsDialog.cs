/*
 * Shows per-symbol spin results and a total that rolls up on screen. Init creates one stats panel
 * per container slot for each config symbol, sums the matching result counts and passes that sum
 * to Increment. Increment replaces any running tween with a HOTween sequence that moves
 * RollupAmount linearly toward the target. Each tween step goes through the property setter, which
 * writes the formatted value to TotalAmountText. A looping sound plays during the roll-up and is
 * stopped by a callback appended after the tween.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

public class SpinStatsDialog : DialogView
{
    public tk2dUIItem BuyButton;

    public tk2dUIItem CloseButton;

    public tk2dUIItem CollectButton;

    public tk2dUIItem InfoButton;

    public tk2dTextMesh TotalAmountText;

    public Transform[] Containers;

    public AudioClip RollUpLoopAudio;

    public GameObject StatsContainerPrefab;
    private Sequence TweenSequence;

    public float RollupTimeout = 3;

    private double TargetAmount;

    private double rollup;
    /// <summary>
    /// HOTween finds this property by the string "RollupAmount", so renaming it breaks the roll-up
    /// without a compile error. The setter is what refreshes the text on every tween step.
    /// </summary>
    public double RollupAmount
    {

        get {
            return rollup;
        }
        set {
            rollup = value;
            FormatAmount(rollup);
        }
    }
    private float StartRollup;
    private AudioSource RollUpLoopSource
    {
        get;
        set;
    }
    // Use this for initialization
    private void Awake()
    {
        if (CloseButton != null)
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }

        if (CollectButton != null)
        {
            // Collect shares the close handler, so both buttons simply dismiss the dialog.
            CollectButton.OnClick += CloseButton_OnClick;
        }

        if (InfoButton != null)
        {
            InfoButton.OnClick += InfoButton_OnClick;
        }
    }

    private void CloseButton_OnClick()
    {
        Close();
    }

    private void InfoButton_OnClick()
    {
    }

    public void Init(Engine.SlotConfig config, Dictionary<string, double> results, tk2dSpriteCollectionData artset)
    {
        List<Engine.Symbol> symbols = config.Symbols;
        double amount = 0.0;
        // Slots beyond the symbol count stay empty, and symbols beyond the slot count are skipped.
        // Example: symbols A, B and C, four containers and results {A: 3, B: 2} give panels
        // showing 3, 2 and 0, an empty fourth slot, and a total of 5.
        for (int i = 0; i < Containers.Length; i++)
        {
            if (i < symbols.Count)
            {
                double count = 0.0;
                if (results.ContainsKey(symbols[i].Name))
                {
                    count = results[symbols[i].Name];
                }

                GameObject go = Util.InstantiateOnParent(StatsContainerPrefab, Containers[i]);
                SpinStatsContainer container = go.GetComponent<SpinStatsContainer>();
                if (container != null)
                {
                    container.Init(symbols[i], artset, count, config.Name);
                    // A count is added to the total only when the prefab carries a
                    // SpinStatsContainer.
                    amount += count;
                }
            }
        }

        Increment(amount, false, RollupTimeout);
    }

    public void Increment(double creditAmount, bool delta = false, float durationSeconds = 1.0f)
    {
        if (TweenSequence != null)
        {
            // Killing the old sequence keeps it from writing RollupAmount alongside the new one.
            TweenSequence.Kill();
        }

        double newTarget = 0.0;
        if (!delta)
        {
            newTarget = creditAmount;
        }
        else
        {
            // With delta, the amount is added to the last target rather than the displayed value.
            // A target of 100 plus 20 gives 120 even if the roll-up is still at 60.
            newTarget = TargetAmount + creditAmount;
        }

        TargetAmount = newTarget;

        // The loop starts only for a positive creditAmount, so a zero total rolls up silently.
        if (RollUpLoopAudio != null && creditAmount > 0)
        {
            RollUpLoopSource = SlotsAudioManager.Instance.Loop(RollUpLoopAudio, 1.0f, 0.0f, 5.0f, null);
        }

        TweenSequence = new Sequence();

        TweenSequence.Append(HOTween.To(this, durationSeconds, new TweenParms().Prop("RollupAmount", new PlugDouble(TargetAmount)).Ease(EaseType.Linear)));

        TweenSequence.AppendCallback(() =>
        {
            if (RollUpLoopSource != null)
            {
                RollUpLoopSource.Stop();
            }
        });

        StartRollup = Time.time;

        TweenSequence.Play();
    }

    private void FormatAmount(double creditAmount)
    {
        if (TotalAmountText != null)
        {
            TotalAmountText.text = Util.CreditFormat(creditAmount, false, false, Util.DecimalFormat.NoDecimals);
        }
    }
}
