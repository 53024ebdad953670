using UnityEngine;
using Holoville.HOTween;
using Engine;
using System;

/// <summary>
/// The individual lines and text on the table 
/// shown in a VIP member dialog.
/// </summary>
public class VIPInfoLine : MonoBehaviour
{
    /// <summary>
    /// The icon shown.
    /// </summary>
    public tk2dSprite Icon;

    /// <summary>
    /// The level name text.
    /// </summary>
    public tk2dTextMesh LevelName;

    /// <summary>
    /// The text shown for how many points are required for this line
    /// (not how many points a user has)
    /// </summary>
    public tk2dTextMesh PointsRequiredText;

    /// <summary>
    /// The credit bonus text.
    /// </summary>
    public tk2dTextMesh CreditBonusText;

    /// <summary>
    /// The daily bonus text.
    /// </summary>
    public tk2dTextMesh DailyBonusText;

    /// <summary>
    /// The backing highlight sprite if any
    /// </summary>
    public GameObject BackingHighlight;

    /// <summary>
    /// Fills one table row for the given tier and staggers its pop animation by row; counter is the
    /// row position, so row 3 starts at 0.5 + 0.3 = 0.8 seconds.
    /// </summary>
    public void Populate(VIPTier tier, int counter)
    {   
        // Throws rather than returning, so a missing VIPConfig surfaces while the dialog is being
        // built instead of leaving a half-filled row.
        VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();       
        
        if (config == null)
        {
            throw new InvalidOperationException("VIPConfig not defined to show VIPMemberDialog");
        }

        int whichTierIndex = 0;
        whichTierIndex = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User, config.Tiers);

        // The user's tier is looked up by index into the same config array, so the tier ==
        // userTier check below compares references from one array.
        var userTier = config.Tiers[whichTierIndex];
        
        float dlayTarget = .5f;
        // Each row starts 0.1 seconds after the one above it, with a fixed 0.5 second lead-in for
        // the dialog's own opening.
        float dlay = (counter * .1f) + dlayTarget;

        if (Icon != null)
        {
            Icon.SetSprite(tier.Name);
            DoAnimation(Icon, dlay, counter);
        }

        if (LevelName != null)
        {
            LevelName.text = String.Format("{0}", tier.Name);
            DoAnimation(LevelName, dlay, counter);
        }

        if (PointsRequiredText != null)
        {
            PointsRequiredText.text = String.Format("{0:n0}", tier.PointRequirement);
            DoAnimation(PointsRequiredText, dlay, counter);
        }

        if (CreditBonusText != null)
        {
            CreditBonusText.text = String.Format("+{0:p0}", tier.CreditBonusPercent);
            DoAnimation(CreditBonusText, dlay, counter);       
        }

        if (DailyBonusText != null)
        {
            DailyBonusText.text = String.Format("+{0:p0}", tier.DailyBonusPercent);
            DoAnimation(DailyBonusText, dlay, counter);                   
        }

        //Colourize the user's tier line
        if (tier == userTier)
        {
            // These four assignments are not null-guarded like the ones above, so the highlighted
            // row must have all four text meshes assigned.
            Color vipTierPointsTextColor = new Color(1f, .85f, 0f);
            LevelName.color = vipTierPointsTextColor;
            PointsRequiredText.color = vipTierPointsTextColor;
            CreditBonusText.color = vipTierPointsTextColor;
            DailyBonusText.color = vipTierPointsTextColor;                                    
        }
    }

    /// <summary>
    /// Pops the element up and back down over 0.75 seconds in total, with each half taking 0.375
    /// seconds.
    /// </summary>
    private void DoAnimation(MonoBehaviour whichText, float dlay, int counter)
    {
        float tweenTimeDone = .75f;

        //Scale it up with a delay
        float scaleUpTo = 1.25f + (counter * .125f);
        // Lower rows scale further: row 0 peaks at 1.25 and row 2 peaks at 1.5.
        HOTween.To(whichText.transform, tweenTimeDone/2, new TweenParms().Prop("localScale", new Vector3(scaleUpTo, scaleUpTo, scaleUpTo)).Delay(dlay).Ease(EaseType.EaseInQuad));

        //Back to normal scale
        HOTween.To(whichText.transform, tweenTimeDone/2, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Delay(dlay + tweenTimeDone / 2).Ease(EaseType.EaseOutQuad));
    }   
}
