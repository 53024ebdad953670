/*
 * Shows a progress bar and multiplier label for a pay-per-symbol feature, animated with HOTween.
 * SetConfig must receive a PayPerSymbolConfig before AnimateToState does anything, and it resets
 * the bar to a 5% sliver with the label at 1. AnimateToState compares each new state with
 * LastState and fills toward the config's percentage for that state. When that percentage falls
 * back, it fills to full, pops the new multiplier, and refills from the sliver. Start caches the
 * backing width that all fill sizes scale.
 */
using Collapsing;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using UnityEngine;

public class PayPerSymbolView : MonoBehaviour, IPayoutScalarView
{
    public tk2dTextMesh TextTarget;
    public tk2dSlicedSprite BackingSprite;
    public tk2dSlicedSprite FillSprite;
    public tk2dSlicedSprite GlowSprite;
    public float AnimateSeconds = 0.4f;
    public Transform FlyPosition;
    public GameObject ProgressBar;

    private PayPerSymbolConfig Config { get; set; }
    /// <summary>
    /// Full bar width taken from BackingSprite in Start. A fill of percent p is sized Width * p.
    /// </summary>
    private float Width;
    /// <summary>
    /// Last state the bar animated to. Only a larger state animates, and state 0 resets it.
    /// </summary>
    private int LastState { get; set;}
    private int Increment { get; set; }

    public Action<string, bool> NotifyEvent
    {
        get;
        set;
    }

    /// <summary>
    /// Logs missing sprites and hides the glow until AnimateTo shows it.
    /// </summary>
    void Start () {
        bool corrupted = false;

        if(BackingSprite == null)
        {
            Debug.LogError("BackingSprite not set");
        }
        if (FillSprite == null)
        {
            Debug.LogError("FillSprite not set");
        }

        if(corrupted) {
            gameObject.SetActive(false);
            return;
        }

        Width = BackingSprite.dimensions.x;

        if (GlowSprite != null)
        {
            GlowSprite.gameObject.SetActive(false);
        }
    }

    private void SetText(string text)
    {
        if (TextTarget != null)
        {
            TextTarget.text = text;
        }
    }

    /// <summary>
    /// Resizes the fill and glow instantly, with no tween.
    /// </summary>
    private void SetPercent(float percent)
    {
        Vector2 dims = FillSprite.dimensions;
        dims.x = Width * percent;
        FillSprite.dimensions = dims;

        if (GlowSprite != null)
        {
            GlowSprite.dimensions = dims;
        }
    }

    /// <summary>
    /// The optional callback is attached only to the fill tween. The glow fades in over 15% of the
    /// duration, holds for 35%, fades out over 50%, and is then hidden. With 0.4 seconds that is
    /// 0.06, 0.14 and 0.2 seconds, matching the fill.
    /// </summary>
    private void AnimateTo(float percent, TweenDelegate.TweenCallback complete = null)
    {
        TweenParms tp = new TweenParms().Prop("dimensions", new Vector2(Width * percent, FillSprite.dimensions.y)).Ease(EaseType.Linear);
        if(complete != null)
        {
            tp.OnComplete(complete);
        }

        HOTween.To(FillSprite, AnimateSeconds, tp);

        if(GlowSprite != null)
        {
            // Matching TweenParms, without the callback, drive the glow, so the glow and the fill grow in step.
            HOTween.To(GlowSprite, AnimateSeconds, new TweenParms().Prop("dimensions", new Vector2(Width * percent, FillSprite.dimensions.y)).Ease(EaseType.Linear));
            
            Color col = GlowSprite.color;
            col.a = 0f;
            GlowSprite.color = col;
            GlowSprite.gameObject.SetActive(true);

            Sequence seq = new Sequence();
            col.a = 1f;
            seq.Append(HOTween.To(GlowSprite, AnimateSeconds * 0.15f, new TweenParms().Prop("color", col)));
            seq.AppendInterval(AnimateSeconds * 0.35f);
            col.a = 0f;
            seq.Append(HOTween.To(GlowSprite, AnimateSeconds * 0.5f, new TweenParms().Prop("color", col)));
            seq.AppendCallback(() =>
                {
                    GlowSprite.gameObject.SetActive(false);
                });
            seq.Play();
        }
    }

    /// <summary>
    /// Scales the label to 1.3 over 0.2 seconds, swaps the text at the peak, and scales it back.
    /// Without a TextTarget, nothing happens and no event fires.
    /// </summary>
    private void PopMultiplier(string newText)
    {
        if (TextTarget == null)
        {
            return;
        }

        FireEvent("multiplier");

        Sequence seq = new Sequence();
        seq.Append(HOTween.To(TextTarget.transform, 0.2f, new TweenParms().Prop("localScale", new Vector3(1.3f, 1.3f, 1f)).Ease(EaseType.EaseOutQuad)));
        seq.AppendCallback(() =>
        {
            SetText(newText);
        });
        seq.Append(HOTween.To(TextTarget.transform, 0.2f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.EaseInQuad)));
        seq.Play();
    }

    public void SetConfig(object config)
    {
        if(config is PayPerSymbolConfig)
        {
            Config = config as PayPerSymbolConfig;
            LastState = 0;
            SetPercent(0.05f);
            Increment = 0;
            SetText((1f).ToString());
        }
        else
        {
            Debug.LogError("Game View contains a PayPerSymbolView but the game balance does not");
        }
    }

    public void AnimateToState(int state)
    {
        if(Config == null)
        {
            return;
        }

        // Any positive state pulses the bar's scale, even when the state did not increase.
        if(state > 0)
        {
            Sequence seq = new Sequence();
            seq.Append(
                HOTween.To(ProgressBar.transform, 0.1f, new TweenParms().
                           Prop("localScale", new Vector3(1.05f, 1.2f, 1f)))
                );
            seq.Append(
                HOTween.To(ProgressBar.transform, 0.2f, new TweenParms().
                           Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.EaseOutExpo))
                );
            seq.Play();
        }

        // A lower non-zero state does nothing further and leaves LastState unchanged.
        if(state > LastState)
        {
            float percentDiff = Config.GetPercentThroughConfig(LastState);
            float nextStatePercent = Config.GetPercentThroughConfig(state);
            double targetMultiplier = Config.GetScoreForMatches(state);

            // A percentage that does not rise means a tier boundary was passed. For example, going
            // from 0.8 to 0.2 fills to 1, pops the multiplier, drops to 0.05 and animates to 0.2.
            // A new percentage of 0 instead just pulses the bar.
            if(nextStatePercent <= percentDiff)
            {
                AnimateTo(1f, delegate
                {
                    PopMultiplier(targetMultiplier.ToString());
                    SetPercent(0.05f);

                    if(nextStatePercent > 0f)
                    {
                        AnimateTo(nextStatePercent);
                    }
                    else
                    {
                        Vector3 newScale = ProgressBar.transform.localScale;
                        newScale.x = 1.05f;
                        newScale.y = 1.2f;
                        ProgressBar.transform.localScale = newScale;

                        HOTween.To(ProgressBar.transform, 0.3f, new TweenParms().
                                   Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.Linear));
                    }
               });
            }
            else
            {
                // Within a tier, the label changes immediately without the pop.
                SetText(targetMultiplier.ToString());
                AnimateTo(nextStatePercent);
            }

            // Updated now, before the wrap callback runs, so a call made during the animation
            // compares against the new state.
            LastState = state;
        }
        else if(state == 0)
        {
            SetText((1f).ToString());
            SetPercent(0.05f);
            LastState = 0;
        }
    }

    /// <summary>
    /// Returns the first tier whose Matches exceeds state, or the last tier. With tiers at 3, 6 and
    /// 9, state 4 gives the 6 tier and state 10 gives the 9 tier.
    /// </summary>
    private PayPerSymbolConfig.PayConfig GetPayConfigForState(int state)
    {
        foreach(PayPerSymbolConfig.PayConfig config in Config.PayHierarchy)
        {
            if(config.Matches > state)
            {
                return config;
            }
        }
        return Config.PayHierarchy[Config.PayHierarchy.Length - 1];
    }

    public Vector3 GetFlyPosition()
    {
        if(FlyPosition != null)
        {
            return FlyPosition.position;
        }

        // Falls back to the backing sprite's position when no FlyPosition is assigned.
        return BackingSprite.transform.position;
    }

    private void FireEvent(string name, bool start = true)
    {
        if (NotifyEvent != null)
        {
            NotifyEvent(name, start);
        }
    }
}
