using System;
using System.Collections.Generic;
using Engine;
using Engine.Config;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class VIPMemberDialog : DialogView
{
    public tk2dUIItem CloseButton;
    public VIPIntroView IntroView;
    public VIPMainView MainView;
    public GameObject VipMatchButton;
    public GameObject PositionAnimationContainer;
    public GameObject RotationAnimationContainer;
    public GameObject ScaleAnimationContainer;
    public GameObject VipCardBorderPrefab;
    public GameObject VipCardBorderHolder;
    public GameObject Mask;

    public enum AnimationType
    {
        Default,
        CardSlot,
    }

    private Vector3 m_animatedFrom;
    private AnimationType m_animation;
    private string m_source;
    private VIPCardBorder m_border;

    /// <summary>
    /// Shows the dialog
    /// </summary>
    public override void Open()
    {
        base.Open();

        if (VipMatchButton != null)
        {
            VipMatchButton.SetActive(UserManager.Instance.GetExperiment("VIPMatch") == 1);
        }

        ToggleSparkles(false);
        AnimateIn();
    }

    /// <summary>
    /// Sets up both views, records the shown tier and wires the buttons. It is meant to run before
    /// Open, because Open animates using the stored animation type and origin.
    /// </summary>
    public void Init(bool showIntro, Vector3 animateFrom, string source, AnimationType openAnimation = AnimationType.Default)
    {
        m_source = source;
        
        User user = UserManager.Instance.User;

        // Show the fancy animated VIP card with a sweet border.
        if (VipCardBorderPrefab != null)
        {
            // VipCardBorderHolder must be assigned whenever the prefab is, because it is
            // dereferenced without a check.
            var vipCard = Util.InstantiateOnParent(VipCardBorderPrefab, VipCardBorderHolder.transform);
            vipCard.transform.localPosition = new Vector3(0, 0, 0);
            m_border = vipCard.GetComponent<VIPCardBorder>();
            m_border.Init(user);

            // VIP Upsell A/B test -- if Member = NOT VIP, we need to show the card on the intro.
            // Always show the card on the main view to visually indicate members.
            UXConfig uxConfig = PlatformConstants.GetConfig<UXConfig>();
            bool vipUpsell = uxConfig != null ? uxConfig.VIPUpsell : false;
            if (vipUpsell)
            {
                // Under the upsell, the member icon is hidden during the intro and is turned on
                // later by the flip to the main view.
                m_border.Icon.gameObject.SetActive(!showIntro);
            }
        }

        m_animatedFrom = animateFrom;
        m_animation = openAnimation;
        MainView.Show(!showIntro);
        IntroView.Show(showIntro);
        
        VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
        if (config == null)
        {
            // Thrown after the views have already been toggled, so the dialog is left with the
            // intro or main view showing but unpopulated.
            throw new InvalidOperationException("VIPConfig not defined to show VIPMemberDialog");
        }
        double vipPoints = VIPUserEx.GetVIPPoints(user);
        // The tier comes from the config's tier list, while MainView.Populate works out its own
        // tier from the raw points with the same list.
        int userTierIndex = VIPUserEx.GetVIPTierIndex(user, config.Tiers);

        // Mark the VIP tier we're showing, to fire events only once per level up
        VIPUserEx.SetLastSeenVIPTier(user, userTierIndex);

        VIPTier userTier = config.Tiers[userTierIndex];
        IntroView.BannerText = String.Format("Congratulations!\nYou're now a {0} VIP", userTier.Name);

        MainView.Populate(config.Tiers, vipPoints);

        // Attach events here   
        if (showIntro && IntroView.ContinueButton != null)
        {
            // Events are added on each Init; calling Init twice on the same instance would
            // subscribe the handlers twice.
            IntroView.ContinueButton.OnClick += AnimateFlipToMainView;
        }

        if (CloseButton != null)
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }

        StatsManager.Instance.LogEvent("VIPMemberDialogView", new Dictionary<string, object> { { "Source", m_source } });
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>
            {
                { "domain", "VIPMember" },
                { "kingdom", m_source },
                { "phylum", "open" }
            });
        }
    }

    public void AnimateIn()
    {
        Vector3 scaleFrom;
        Vector3 scaleUpTo;

        switch (m_animation)
        {
            case AnimationType.CardSlot:
                // Despite its name, scaleTo holds the container's resting position, which is the
                // target of the position tween.
                Vector3 scaleTo = PositionAnimationContainer.transform.localPosition;
                Quaternion origRotation = RotationAnimationContainer.transform.localRotation;

                // Back out of the container bounds and start with rotation and scale 
                Vector3 scaleFromPosition = new Vector3(15.9f, -279.9f, 0f);
                PositionAnimationContainer.transform.localPosition = scaleFromPosition;

                // Card pops out and lays flat
                Quaternion scaleToRotation = Quaternion.Euler(0f, 0f, 270f);
                RotationAnimationContainer.transform.localRotation = scaleToRotation;

                // Smoll fella we want to appear as  
                Vector3 scaleTo1 = ScaleAnimationContainer.transform.localScale;
                // Scale is multiplied component-wise, so a resting scale of (1,1,1) starts at
                // (0.4,0.4,0.4).
                scaleFrom = ScaleAnimationContainer.transform.localScale;
                scaleFrom.Scale(new Vector3(0.4f, 0.4f, 0.4f));
                ScaleAnimationContainer.transform.localScale = scaleFrom;
                
                // Animate to the card slot
                HOTween.To(PositionAnimationContainer.gameObject.transform, .7f, new TweenParms().Prop("localPosition", scaleTo).Ease(EaseType.EaseOutBack).OnComplete(() =>
                {
                    // Position container is the last to open, trigger sparkles once the card is clear of its container!
                    ToggleSparkles(true);
                }));

                // Lay the card flat
                HOTween.To(RotationAnimationContainer.gameObject.transform, .55f,
                    new TweenParms().Prop("localRotation", origRotation).Ease(EaseType.EaseOutBack).Delay(.15f));

                // Animate the card so it appears as it lays flat 
                HOTween.To(ScaleAnimationContainer.gameObject.transform, .55f,
                    new TweenParms().Prop("localScale", scaleTo1).Ease(EaseType.EaseOutBack).Delay(.15f));

                SlotsAudioManager.Instance.Play(Resources.Load("Audio/VIP_Reveal") as AudioClip, 1f, 0, -1, null);
                break;
            default: // Everything else falls back no the default
                // The dialog starts at 1% of its resting scale; a resting scale of 2 starts at
                // 0.02.
                scaleTo = transform.localScale;
                scaleFrom = transform.localScale;
                scaleFrom.Scale(new Vector3(.01f, .01f, .01f));
                transform.localScale = scaleFrom;

                if (m_animatedFrom != Vector3.zero)
                {
                    // Store the dialog position in a vector3 then set it to the VIPCard position, then animates out  
                    Vector3 origPos = transform.localPosition;
                    // The origin is written to localPosition, so animateFrom is treated as local
                    // to the dialog's parent even when callers pass a world position.
                    gameObject.transform.localPosition = m_animatedFrom;

                    //animate to dialog open position
                    HOTween.To(gameObject.transform, .6f, new TweenParms().Prop("localPosition", origPos));
                }

                HOTween.To(gameObject.transform, .55f,
                    new TweenParms().Prop("rotation", new Vector3(0f, 360f, 0f), true).Ease(EaseType.Linear));

                HOTween.To(gameObject.transform, .6f, new TweenParms().Prop("localScale", scaleTo).OnComplete(() =>
                {
                    ToggleSparkles(true);
                }));
                break;
        }
    }

    /// <summary>
    /// Plays the opening in reverse; Close is called from the last tween's OnComplete, so the
    /// dialog stays alive until the animation ends.
    /// </summary>
    public void AnimateOut()
    {
        ToggleSparkles(false);
        Vector3 scaleTo;

        switch (m_animation)
        {
            case AnimationType.CardSlot:
                // Back out of the container bounds and start with rotation and scale 
                Vector3 scaleToPosition = new Vector3(15.9f, -279.9f, 0f);

                // Card pops out and lays flat
                Quaternion scaleToRotation = Quaternion.Euler(0f, 0f, 270f);

                // Smoll fella we want to appear as  
                scaleTo = new Vector3(.4f, .4f, .4f);

                // Animate to the card slot
                HOTween.To(PositionAnimationContainer.gameObject.transform, .7f, new TweenParms().Prop("localPosition", scaleToPosition).Ease(EaseType.EaseInBack).OnComplete(() =>
                {
                    Close();
                    SlotsAudioManager.Instance.Play(Resources.Load("Audio/VIP_Card") as AudioClip, 1f, 0, -1, null);
                }));

                // Lay the card flat
                HOTween.To(RotationAnimationContainer.gameObject.transform, .55f,
                    new TweenParms().Prop("localRotation", scaleToRotation).Ease(EaseType.EaseInBack));
                
                // Animate the card so it appears as it lays flat 
                HOTween.To(ScaleAnimationContainer.gameObject.transform, .55f,
                    new TweenParms().Prop("localScale", scaleTo).Ease(EaseType.EaseInBack));
                break;
            default: // Everything else falls back no the default
                scaleTo = transform.localScale;
                // Shrinks to 1% of the current scale, mirroring AnimateIn's start.
                scaleTo.Scale(new Vector3(.01f, .01f, .01f));

                if (m_animatedFrom != Vector3.zero)
                {
                    //animate back to where the dialog came from
                    HOTween.To(gameObject.transform, .6f, new TweenParms().Prop("localPosition", m_animatedFrom));
                }

                HOTween.To(gameObject.transform, .55f,
                    new TweenParms().Prop("rotation", new Vector3(0f, -360f, 0f), true).Ease(EaseType.Linear));

                HOTween.To(gameObject.transform, .6f, new TweenParms().Prop("localScale", scaleTo).OnComplete(() =>
                {
                    Close();
                }));
                break;
        }
    }

    private void ToggleSparkles(bool show)
    {
        if (MainView.Sparkles != null)
        {
            foreach (GameObject sparkle in MainView.Sparkles)
            {
                sparkle.SetActive(show);
            }
        }
    }

    /// <summary>
    /// The flip turns 90 degrees so the dialog is edge-on, swaps the views while they cannot be
    /// seen, then jumps to -90 degrees and turns back to 0, so the new face never shows mirrored.
    /// </summary>
    private void AnimateFlipToMainView()
    {
        // Flip halfway round
        HOTween.To(gameObject.transform,
            .3f,
            new TweenParms()
                .Prop("rotation", new Vector3(0f, 90f, 0f), true)
                .OnComplete((TweenEvent t) =>
                {
                    MainView.Show(true);
                    IntroView.Show(false);

                    // Union the member icon on top of the mask
                    if (m_border != null && m_border.gameObject != null)
                    {
                        m_border.Icon.gameObject.SetActive(true);
                    }

                    // Finish the flip to show the main view
                    gameObject.transform.rotation = Quaternion.AngleAxis(-90.000f, Vector3.up);
                    HOTween.To(gameObject.transform, .3f, new TweenParms().Prop("rotation", new Vector3(0f, 0f, 0f)));
                })); 
    }

    private void CloseButton_OnClick()
    {
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>
            {
                { "domain", "VIPMember" },
                { "kingdom", m_source },
                { "phylum", "close" }
            });
        }

        // Unsubscribing first stops repeated clicks during the closing animation from starting
        // AnimateOut again.
        CloseButton.OnClick -= CloseButton_OnClick;
        AnimateOut();
    }

    /// <summary>
    /// Grants catch-up VIP points once per user. The VIPGrandFather resource marks the grant, and
    /// points are only added when that key is absent.
    /// </summary>
    public static void TryGrandFatherReward()
    {
        User user = UserManager.Instance.User;

        if (user.Resources.ContainsKey("VIPGrandFather"))
        {
            return;
        }
        
        VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
        if (config == null)
        {
            return;
        }

        // Reward old players for their spending prior to VIP launch
        double purchases = 0;
        // A zero rate skips the purchase part to avoid dividing by zero. Example: 50 spent at 10
        // per dollar and 2 points per dollar gives round(50/10*2) = 10.
        if (config.GrandFatherCreditsPerDollar != 0)
        {
            purchases = Math.Round(user.Stats.SumPurchases / config.GrandFatherCreditsPerDollar
                * config.PointsEarnedPerDollar);
        }

        // Reward for leveling during that time
        // Heterogeneous looking logic, but manages to fit reward tiers around intermittent rewards
        int userLevel = user.Level.LevelNum;
        List<VIPPointsConfig> pointsConfigs = GameConfig.Instance.VIPPoints;
        if (pointsConfigs == null)
        {
            return;
        }

        double leveling = 0;
        // The loop stops at the first entry at or above the user's level, so it assumes VIPPoints
        // is sorted by ascending Level; any later lower-level entries are ignored.
        foreach (VIPPointsConfig pointsConfig in pointsConfigs)
        {
            // Once our user's level is reached, no more leveling rewards will accumulate
            if (pointsConfig.Level < userLevel)
            {
                leveling += pointsConfig.Points;
            } else
            {
                break;
            }
        }

        // This is logged before the points are added and the flag is set, so a failure after this
        // point logs an event for a grant that was not recorded.
        StatsManager.Instance.LogEvent("VIPGrandFatherPoints", new Dictionary<string, object>() { { "purchases", purchases.ToString() }, { "leveling", leveling.ToString() } });

        // Get there faster.
        UserManager.Instance.AddVIPPoints(purchases + leveling, "grandfather");

        // Don't send this reward again
        user.GetResource("VIPGrandFather").Count = 1;

        UserManager.Instance.Save(true);
    }
}
