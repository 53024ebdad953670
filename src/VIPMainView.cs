using System;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Table of what your current status is, your progress and the tier requirements
/// </summary>
[Serializable]
public class VIPMainView
{
    /// <summary>
    /// The view for this dialog.
    /// </summary>
    public GameObject View;

    /// <summary>
    /// The level name text.
    /// </summary>
    public tk2dTextMesh LevelName;
    
    /// <summary>
    /// The next level label
    /// </summary>    
    public tk2dTextMesh NextLevelLabel;

    /// <summary>
    /// The next level name text.
    /// </summary> 
    public tk2dTextMesh NextLevelName;

    /// <summary>
    /// The points text for user's current points.
    /// </summary>
    public tk2dTextMesh PointsText;

    /// <summary>
    /// The points target text for user's target points, i.e. next level points.
    /// </summary>
    public tk2dTextMesh PointsTargetText;

    /// <summary>
    /// The icon for the current level.
    /// </summary> 
    public tk2dSprite CurrentLevelIcon;

    /// <summary>
    /// The icon for the next level.
    /// </summary>
    public tk2dSprite NextLevelIcon;

    /// <summary>
    /// Progress bar to the next level. It's clipped to show
    /// the percentage that is done to the next level.
    /// </summary>
    public tk2dClippedSprite ProgressBarSprite;

    /// <summary>
    /// List of lines, each showing a different status
    /// like different levels.
    /// </summary> 
    public VIPInfoLine[] Lines;
    
    /// <summary>
    /// The exclusive content column thats hidden when showing an upsell
    /// </summary> 
    public GameObject ExclusiveContentColumn;

    /// <summary>
    /// The sparkles that glitter on the main dialog. Important gaming
    /// aesthetics.
    /// </summary>
    public GameObject[] Sparkles;

    /// <summary>
    /// Shows or hides the view.
    /// </summary>
    /// <param name="visible"></param>
    public void Show(bool visible)
    {
        if (View != null)
        {
            View.SetActive(visible);
        }
    }

    /// <summary>
    /// Populates this table with some stats on the next level.
    /// </summary>
    /// <param name="vipPoints">Current VIP points</param>
    public void Populate(VIPTier[] tiers, double vipPoints)
    {
        // Find current tier based off user's points
        int currentTierIndex = tiers.Length - 1;
        for (int i = 1; i < tiers.Length; i++)
        {
            if (vipPoints < tiers[i].PointRequirement)
            {
                currentTierIndex = i - 1;
                break;
            }
        }

        // At the top tier, next equals current, so the point difference is 0. Every block below
        // uses that 0 to mean there are no more levels.
        int nextTierIndex = currentTierIndex + 1;

        // If we're at the top tier already, make next and current the top one
        if (nextTierIndex >= tiers.Length)
        {
            nextTierIndex = tiers.Length - 1;
        }

        VIPTier currentTier = tiers[currentTierIndex];
        VIPTier nextTier = tiers[nextTierIndex];

        if (LevelName != null)
        {
            LevelName.text = String.Format("{0}", currentTier.Name);
        }

        if (NextLevelName != null)
        {
            int pointsDifference = nextTier.PointRequirement - currentTier.PointRequirement;

            // No more levels
            if (pointsDifference == 0)
            {
                this.NextLevelName.gameObject.SetActive(false);
            }
            else
            {
                this.NextLevelName.gameObject.SetActive(true);
                NextLevelName.text = String.Format("{0}", nextTier.Name);
            }
        }

        if (this.NextLevelLabel != null)
        {
            // Hide the next level label when we've reach the end of the levels.
            int pointsDifference = nextTier.PointRequirement - currentTier.PointRequirement;
            this.NextLevelLabel.gameObject.SetActive(pointsDifference != 0);
        }

        if (PointsText != null)
        {
            PointsText.text = String.Format("{0:n0}", vipPoints);
        }

        if (PointsTargetText != null)
        {
            int pointsDifference = nextTier.PointRequirement - currentTier.PointRequirement;
            this.PointsTargetText.text = pointsDifference != 0 ? String.Format("...of {0:n0}", nextTier.PointRequirement) : String.Empty;
        }

        if (CurrentLevelIcon != null)
        {
            //When showing VIPMemberCaptureDialog there is no current tier, so lets just turn the gem off and not worry about it
            if (currentTier.Name == VIPUserEx.VIPLevelNone)
            {
                CurrentLevelIcon.gameObject.SetActive(false);
            }else {
                CurrentLevelIcon.gameObject.SetActive(true);
                CurrentLevelIcon.SetSprite(currentTier.Name);
            }
        }

        if (NextLevelIcon != null)
        {
            int pointsDifference = nextTier.PointRequirement - currentTier.PointRequirement;

            // No more levels
            if (pointsDifference == 0)
            {
                this.NextLevelIcon.gameObject.SetActive(false);
            }
            else
            {
                this.NextLevelIcon.gameObject.SetActive(true);
                NextLevelIcon.SetSprite(nextTier.Name);
            }
        }

        // This is all about the progress bar
        if (ProgressBarSprite != null)
        {
            int pointsDifference = nextTier.PointRequirement - currentTier.PointRequirement;

            float percentage = 1.0f;
            if (pointsDifference != 0)
            {
                // Progress is measured from the current tier's floor. With 1,500 points between
                // floors of 1,000 and 3,000, the bar is 500/2000 = 0.25. The points are truncated
                // to int before subtracting.
                percentage = (((int)vipPoints - currentTier.PointRequirement) / (float)pointsDifference);
            }

            var tempClipRect = ProgressBarSprite.ClipRect;
            tempClipRect.width = percentage;
            ProgressBarSprite.ClipRect = tempClipRect;
        }

        int offset = 1;
        for (int i = 0; i < Lines.Length; ++i)
        {
            // Rows are filled from the highest tier down, so row 0 shows the top tier.
            int tierIndex = tiers.Length - offset;

            // Tiers with a point requirement of 0, such as the base tier, and rows beyond the tier
            // count are hidden.
            if (tierIndex >= 0 && tiers[tierIndex].PointRequirement > 0)
            {
                Lines[i].Populate(tiers[tiers.Length - offset], i);

                if (Lines[i].BackingHighlight != null)
                {
                    // Fade in highlight
                    var color = currentTier.TierColor;
                    color.a = 0;
                    Lines[i].BackingHighlight.GetComponent<tk2dSprite>().color = color;

                    Lines[i].BackingHighlight.SetActive(tiers[tiers.Length - offset].Name == currentTier.Name);                 
                    // The highlight's color starts fully transparent and fades in to the current
                    // tier's color after 2 seconds. It is only visible on the current tier's row.
                    HOTween.To(Lines[i].BackingHighlight.GetComponent<tk2dSprite>(), 1f, new TweenParms().Prop("color", currentTier.TierColor).Delay(2f));                    
                }
            }
            else
            {
                // Hide unused lines
                Lines[i].gameObject.SetActive(false);
            }

            ++offset;
        }

        // Vip Upsell A/B Test, change wording for Member tier
        UXConfig uxConfig = PlatformConstants.GetConfig<UXConfig>();
        bool vipUpsell = uxConfig != null ? uxConfig.VIPUpsell : false;
        if (vipUpsell)
        {
            // The tier is read from the user's record, not from the vipPoints passed in, so the
            // two can disagree.
            int tierIndex = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User);
            if (tierIndex == 0)
            {
                if (this.LevelName != null)
                {
                    this.LevelName.text = "Member";
                }

                // Dot to bar
                if (this.NextLevelIcon != null)
                {
                    this.NextLevelIcon.SetSprite(currentTier.Name);
                }

                // Lines[0] and its BackingHighlight must exist when the upsell is on and the user
                // is in tier 0.
                this.Lines[0].BackingHighlight.SetActive(false); // Current tier highlight
            }
            else if (this.LevelName != null)
            {
                // This appends to the name set earlier in Populate, so a second Populate on the
                // same text gives a doubled suffix only if LevelName was not reset in between.
                this.LevelName.text += " Member";
            }
        }

        PulseGems();
    }

    // Pulse the gems
    private void PulseGems()
    {
        // The shrink and grow tweens run back to back, 2 seconds each, giving a 4-second cycle.
        if (this.CurrentLevelIcon != null)
        {
            HOTween.To(this.CurrentLevelIcon.transform, 2f, new TweenParms().Prop("localScale", new Vector3(0.9f, .9f, 0.9f)).Ease(EaseType.EaseInOutSine));
            HOTween.To(this.CurrentLevelIcon.transform, 2f, new TweenParms().Prop("localScale", new Vector3(1.1f, 1.1f, 1.1f)).Delay(2f).Ease(EaseType.EaseInOutSine));
        }

        if (this.NextLevelIcon == null)
        {
            return;
        }

        HOTween.To(this.NextLevelIcon.transform, 2f, new TweenParms().Prop("localScale", new Vector3(0.9f, .9f, 0.9f)).Ease(EaseType.EaseInOutSine));

        HOTween.To(this.NextLevelIcon.transform, 2f, new TweenParms().Prop("localScale", new Vector3(1.1f, 1.1f, 1.1f)).Delay(2f).Ease(EaseType.EaseInOutSine).OnComplete(() =>
        {
            PulseGems();
        }));
    }
}
