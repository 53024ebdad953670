/*
 * Challenge progress toaster whose bar animates from a previous to a new progress value. Populate
 * must run before InitBar, because it records the black bar's full size, which every later width
 * is scaled from. InitBar sets the texts and the starting bar, then tweens the BarAlpha and
 * CurrentProgress properties by name, so their setters redraw the bar and the glow while HOTween
 * moves the values.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;

public class ChallengeToasterView : ToasterView
{
  public tk2dTextMesh BarValueText;
  public tk2dSlicedSprite GlowBarSprite;
  public tk2dSlicedSprite BrightBarSprite;
  public tk2dSlicedSprite ColorBarSprite;
  public tk2dSlicedSprite BlackBarSprite;

  private double Goal;
  private Vector2 BarWidthDimensions;
  private Tweener existingExpGrow;
  private float barAlpha;
  private double currentProgress;

  public override void Populate(Assets.SlotMachineLogic.ToasterConfig config)
  {
    base.Populate(config);
    BarWidthDimensions = this.BlackBarSprite.dimensions;
  }

  public void InitBar(Challenge challenge, double prevProgress, double newProgress)
  {
    Goal = ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, challenge);

    TitleText.text = string.Format(challenge.Title, Goal);
    DescriptionText.text = ChallengeManager.Instance.FormatRemainingTime(challenge);

    // Figure out progress bar
    this.currentProgress = prevProgress;
    float barPercentage = 1f;
    if (Goal != 0)
      barPercentage = 1f - (float)(this.currentProgress / Goal);
    this.UpdateBarByPercent(barPercentage);

    this.BarAlpha = 0f;

    GlowBarSprite.gameObject.SetActive(true);
    BrightBarSprite.gameObject.SetActive(true);

    this.BarValueText.text = string.Format("{0:n0} / {1:n0}", Math.Round(this.currentProgress), Goal);
    this.BarValueText.Commit();

    // Both tweens wait 1.4 s. The glow fades in over 0.2 s while progress runs to newProgress over
    // 1 s, then the glow fades out over 0.7 s and its sprites are switched off.
    HOTween.To(this, 0.2f, new TweenParms().Delay(1.4f).Prop("BarAlpha", 1f));
    HOTween.To(this, 1f, new TweenParms().Delay(1.4f).Prop("CurrentProgress", new PlugDouble(newProgress)).OnComplete(() =>
    {
      existingExpGrow = HOTween.To(this, 0.7f, new TweenParms().Prop("BarAlpha", 0f)
        .OnComplete(() =>
        {
          BrightBarSprite.gameObject.SetActive(false);
          GlowBarSprite.gameObject.SetActive(false);
          existingExpGrow = null;
        }));
    }));
  }

  public void UpdateBarByPercent(float barPercent)
  {
    this.BlackBarSprite.dimensions = new Vector2(this.BarWidthDimensions.x * barPercent, this.BarWidthDimensions.y);
  }

  //Used for the tweener to access the alpha value of the UI bar
  public float BarAlpha
  {
    get
    {
      return this.barAlpha;
    }
    set
    {
      this.barAlpha = value;

      if (GlowBarSprite != null)
      {
        // Tints white with only the alpha changing, so the glow and bright sprites fade without
        // being recolored.
        GlowBarSprite.color = new Color(1f, 1f, 1f, value);
      }
      if (BrightBarSprite != null)
      {
        BrightBarSprite.color = new Color(1f, 1f, 1f, value);
      }
    }
  }

  //Used for the tweener to access the progress value of the UI bar
  public double CurrentProgress
  {
    get
    {
      return this.currentProgress;
    }
    set
    {
      this.currentProgress = value;

      float barPercentage = 1f;
      if (Goal != 0)
      {
        barPercentage = 1f - (float)(this.currentProgress / Goal);
      }
      UpdateBarByPercent(barPercentage);

      if (BarValueText != null)
      {
        BarValueText.text = string.Format("{0:n0} / {1:n0}", Math.Round(this.currentProgress), Goal);
        BarValueText.Commit();
      }
    }
  }
}
