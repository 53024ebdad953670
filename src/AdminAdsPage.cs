/*
 * Builds a fixed grid of admin buttons once, in the constructor, and redraws that grid every time
 * the page is drawn. The first rows toggle the ad test flag and label the MoPub section. Later
 * rows call AdManager to preload or trigger an interstitial, and to load or show rewarded videos
 * for the ad units listed in the MoPub config. One pair of rewarded rows is always added, and two
 * more pairs only when the config lists exactly three units.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;

public class AdminAdsPage : AdminPage
{
    private const string ADS_TITLE = "Ads";

    private List<List<AdminElement>> Rows;

    private int ThrottleIndex;

    private bool AdTestMode;

    public AdminAdsPage(AdminController controller)
        : base(controller)
    {
        // Each inner list is one row of elements, drawn in list order; the rows added further down
        // append to this list.
        Rows = new List<List<AdminElement>>
        {
            new List<AdminElement>
            {
                new AdminElement(AdminElementType.BUTTON, "Ad Test HUD: " + (AdTestMode ? "On" : "Off"), delegate
                {
                    AdTestMode = !AdTestMode;
                })
            },
            new List<AdminElement>
            {
                new AdminElement(AdminElementType.LABEL, "MoPub")
            }
        };
        MoPubConfig config = AdPlatformConstants.GetConfig<MoPubConfig>();
        // Requires at least one rewarded unit in the config; an empty array makes this indexing
        // throw out of the constructor.
        string rewardedVideoAdUnit = config.RewardedVideoAdUnits[0];
        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON, "Load Int Ad", delegate
            {
                AdManager.Instance.PreloadInterstitialAd("admin panel");
            }),
            new AdminElement(AdminElementType.BUTTON, "Show Int Ad", delegate
            {
                AdManager.Instance.TriggerInterstitialAd("admin panel");
            })
        });
        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON, "Load Rewarded Ad1", delegate
            {
                AdManager.Instance.MoPubListener.LoadRewardedVideo("admin panel", rewardedVideoAdUnit);
            }),
            new AdminElement(AdminElementType.BUTTON, "Show Credits Rewarded Ad1", delegate
            {
                AdManager.Instance.MoPubListener.ShowRewardedVideo("admin panel", rewardedVideoAdUnit);
            })
        });
        // With two units, or with four or more, only the first unit gets buttons; units two and
        // three are wired only when the length is exactly three.
        if (config.RewardedVideoAdUnits.Length != 3)
        {
            return;
        }
        // Each unit is copied into its own local, so each Load and Show delegate pair closes over
        // a distinct unit id.
        string rewardedVideoAdUnit2 = config.RewardedVideoAdUnits[1];
        string rewardedVideoAdUnit3 = config.RewardedVideoAdUnits[2];
        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON, "Load Rewarded Ad2", delegate
            {
                AdManager.Instance.MoPubListener.LoadRewardedVideo("admin panel", rewardedVideoAdUnit2);
            }),
            new AdminElement(AdminElementType.BUTTON, "Show Credits Rewarded Ad2", delegate
            {
                AdManager.Instance.MoPubListener.ShowRewardedVideo("admin panel", rewardedVideoAdUnit2);
            })
        });
        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON, "Load Rewarded Ad3", delegate
            {
                AdManager.Instance.MoPubListener.LoadRewardedVideo("admin panel", rewardedVideoAdUnit3);
            }),
            new AdminElement(AdminElementType.BUTTON, "Show Credits Rewarded Ad3", delegate
            {
                AdManager.Instance.MoPubListener.ShowRewardedVideo("admin panel", rewardedVideoAdUnit3);
            })
        });
    }

    protected override string GetTitle()
    {
        return "Ads";
    }

    protected override void Draw()
    {
        DrawElements(Rows);
    }
}
