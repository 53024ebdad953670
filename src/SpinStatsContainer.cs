/*
 * Shows one symbol's name, picture and winnings, with the winnings counting up over time.
 * Increment drives the RollupAmount property through a HOTween sequence, and the property's setter
 * rewrites the winnings text on every tween step.
 */
using Holoville.HOTween;
using UnityEngine;

public class SpinStatsContainer : MonoBehaviour
{
    public tk2dSprite SymbolPic;
    public tk2dTextMesh SymbolName;
    public tk2dTextMesh SymbolWinnings;
    private Sequence TweenSequence;
    private double TargetAmount;
    private double rollup;

    /// <summary>
    /// HOTween reaches this property through the string "RollupAmount" in Increment, so renaming it
    /// breaks the count-up.
    /// </summary>
    public double RollupAmount
    {
        get { return rollup; }
        set {
            rollup = value;
            FormatAmount(rollup);
        }
    }

    public void Init(Engine.Symbol symbol, tk2dSpriteCollectionData artset, double amount, string machineName)
    {
        if (SymbolName != null)
        {
            SymbolName.text = symbol.Name;
        }

        if (SymbolPic != null && artset != null && machineName != null)
        {
            UserManager.Instance.SetUpgradedSymbolAsset(symbol, SymbolPic, artset, machineName);
        }

        if (SymbolWinnings != null)
        {
            // The first count-up runs over three seconds, starting from whatever RollupAmount
            // holds (zero on a fresh component).
            this.Increment(amount, false, 3.0f);
        }
    }

    /// <summary>
    /// Kills any running count-up and tweens linearly from the value now shown to the new target.
    /// With delta set, the amount is added to the previous target, not to the shown value: after a
    /// target of 100, Increment(50, true) aims at 150 even if the first tween had only reached 60.
    /// </summary>
    public void Increment(double creditAmount, bool delta = false, float durationSeconds = 1.0f)
    {
        if(TweenSequence != null)
        {
            TweenSequence.Kill();
        }

        double targ = 0;
        if(!delta)
        {
            targ = creditAmount;
        }
        else
        {
            targ = TargetAmount + creditAmount;
        }

        TargetAmount = targ;
        TweenSequence = new Sequence();
        TweenSequence.Append(HOTween.To(this, durationSeconds,
        new TweenParms()
        .Prop("RollupAmount", new Holoville.HOTween.Plugins.Core.PlugDouble(TargetAmount))
        .Ease(Holoville.HOTween.EaseType.Linear)));
        TweenSequence.Play();
    }

    private void FormatAmount(double creditAmount)
    {
        if(SymbolWinnings != null)
        {
			// Floors to a whole credit before formatting, so 12.9 shows as 12.
			SymbolWinnings.text = Util.CreditFormat(Mathf.Floor((float)creditAmount));
        }
    }
}
