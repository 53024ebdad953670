/*
 * Extends VIPPurchaseDialog with a daily bonus panel, a rate-app alternative to it, sale promo and
 * banner images, a progress bar toward the next tier, and open and close stats. Open starts a
 * coroutine that refreshes the bonus panel every second until the bonus can be collected, and
 * Close stops it. SaleMod is set only by SetPromoMod from InitStats, so the promo image in
 * Initialize loads only if InitStats ran before it. The banner override is static and shared by
 * every instance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class VIPDeluxePurchaseDialog : VIPPurchaseDialog
{
    public tk2dSprite VIPSaleImage; //background of VIP dialog
    public tk2dSprite ProgressBarBG;
    public tk2dClippedSprite ProgressBar;
    public tk2dUIItem CollectBonusButton;
    public tk2dUIItem RateAppPostBonusUI;
   
    /// <summary>
    /// button and UI we switch between for showing times for free chips vs. rate us bonus
    /// </summary>
    public tk2dTextMesh DailyBonusText;
    public tk2dSlicedSprite DailyBonusButton;
    public tk2dSprite DailyTitleSprite;
    public GameObject DailyBonusTimerSprite;
    public GameObject DailyBonusAnimationPrefab;

    public GameObject CollectBonus;
    /// <summary>
    /// If specified, this sprite is loaded via URL of the current VIP Sale for the VIP Dialog
    /// </summary>
    public tk2dSprite PromoSprite;

    private UILogic UI {get; set;}

    /// <summary>
    /// Filled by ParseOverrideBanner; when it is present, it takes precedence over the active
    /// sale's banner.
    /// </summary>
    public static BannerOverride InstanceBannerOverride { get; protected set; }
    private tk2dTextMesh RateAppTimerText { get; set; }
    private StartSaleModifier SaleMod { get; set; }

    public override void Initialize(Action onPurchaseComplete, string source, string suffix = "", string page = "MainPage")
    {
        base.Initialize(onPurchaseComplete, source, suffix, page);
        // UI is looked up here and then read without a check by HideCollectBonusIfInMachine and
        // the timer coroutine.
        UI = FindObjectOfType<UILogic>();

        if (CollectBonusButton != null)
        {
            CollectBonusButton.OnClick += CollectBonusButton_OnClick;

            if (UI != null && RateAppPostBonusUI != null)
            {
                if (PlatformConstants.GetConfig<RateAppConfig>() != null)
                {
                    // The countdown text is a child named "Text"; if it is absent, the rate-app
                    // countdown is simply not written.
                    var timeText = RateAppPostBonusUI.transform.Find("Text");
                    if (timeText != null)
                    {
                        RateAppTimerText = timeText.GetComponent<tk2dTextMesh>();
                    }
                    // The handler closes this dialog first and queues the rate dialog only when
                    // RateAppDialogV2.ShouldShow allows it.
                    RateAppPostBonusUI.OnClick += () =>
                    {
                        Close();
                        if (RateAppDialogV2.ShouldShow())
                        {
                            RateAppDialogV2 dialog = UI.DialogManager.CreateAndQueueDialog<RateAppDialogV2>("RateAppDialog_Step1");
                            dialog.Init("vipDeluxePurchase");
                        }
                    };
                }
            }
        }

        if (PromoSprite != null && SaleMod != null)
        {
            string promoURL = SaleMod.SalePagePromo;

            // A null or empty promo URL loads nothing.
            if (promoURL != null && promoURL != string.Empty)
            {
                Util.LoadAndCacheImage(PromoSprite, promoURL);
            }
        }

        if (VIPSaleImage != null)
        {
            // If an override exists but its URL is empty, nothing loads: the sale banner is used
            // only when there is no override at all.
            if (InstanceBannerOverride != null)
            {
                var bannerURL = InstanceBannerOverride.GetBannerURL();

                if (!string.IsNullOrEmpty(bannerURL))
                {
                    Util.LoadAndCacheImage(VIPSaleImage, bannerURL);
                }
            }
            else if (SaleManager.Instance.ActiveSale != null)
            {
                var bannerURL = SaleManager.Instance.ActiveSale.SaleBannerURL;

                if (!string.IsNullOrEmpty(bannerURL))
                {
                    Util.LoadAndCacheImage(VIPSaleImage, bannerURL);
                }
            }
        }
        HideCollectBonusIfInMachine();
    }

    /// <summary>
    /// Each entry replaces the previous override, so the last one wins, and an empty list keeps the
    /// old one. Every entry must have a "BannerURL" key; a non-string value yields a null URL.
    /// </summary>
    public static void ParseOverrideBanner(List<object> bannerOverrideData)
    {
        foreach (Dictionary<string, object> item in bannerOverrideData)
        {
            var Url = item["BannerURL"] as string;
            InstanceBannerOverride = new BannerOverride(Url);
        }
    }

    /// <summary>
    /// Called at the end of Initialize and on every timer tick. Removing an already-detached
    /// handler does nothing, so repeat calls are harmless.
    /// </summary>
    private void HideCollectBonusIfInMachine()
    {
        if (UI.CurrentSlotMachineUI != null && CollectBonusButton != null && CollectBonus != null)
        {
            //if we're invoking VIP dialog from slot machine, hide the daily collection button. 
            CollectBonus.SetActive(false);
            CollectBonusButton.OnClick -= CollectBonusButton_OnClick;
        }
    }

    private void SetPromoMod()
    {
        if (PromoSprite != null)
        {
            // Only the first active StartSaleModifier is used, and only when a promo sprite is
            // assigned.
            var startSaleMods = Modifier.GetAllActive<StartSaleModifier>();
            if (startSaleMods != null && startSaleMods.Count > 0)
            {
                SaleMod = startSaleMods[0];
            }
        }
    }

    public override void InitStats(string source)
    {
        SetPromoMod();

        bool featured = true;

        var activeEvents = GameEventManager.Instance.ActivePromotionEvents(true);

        var activeEventNames = new List<string>();

        if (activeEvents != null)
        {
            activeEvents.ForEach(ae =>
            {
                activeEventNames.Add(ae.Key);
            });
        }

        // The promo URL is logged as the primary sale, or an empty string when there is no
        // modifier or URL.
        string primarySale = SaleMod == null ? string.Empty : (SaleMod.SalePagePromo == null ? string.Empty : SaleMod.SalePagePromo);

        StatsManager.Instance.LogEvent("buyPageView",
                                        new Dictionary<string, object>()
                                        {
                                            {"source", source},
                                            {"playerLevel", UserManager.Instance.User.Level.LevelNum.ToString()},
                                            {"page", this.Page},
                                            {"featuredClick", featured},
                                            {"activeEvents", activeEvents},
                                            {"primarySale", primarySale}
                                        });
		
		// Kept so Close can log its close event under the same domain.
		m_source = source;
		
		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
		{		
			PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>{ {"domain", source}, 
																    {"kingdom", "buyPage"}, 
																    {"phylum", "open"}});
		}
    }

    public override void Open()
    {
        base.Open();
        timeUpdater = StartCoroutine(UpdateDailyBonusTimer());
    }

    public override void Close ()
	{
		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
		{		
			PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>{ {"domain", m_source}, 
																    {"kingdom", "buyPage"}, 
																    {"phylum", "close"}});
		}		

        // The coroutine is stopped before base.Close, but the close stat above is logged even when
        // this check fails.
        if (this.gameObject != null)
        {
            if (timeUpdater != null)
            {
                StopCoroutine(timeUpdater);
            }
            base.Close();
        }
    }
	
	//This is populate for delux VIP dialogs
	public override void Populate(int tierIndex, VIPConfig config)
	{
		// Without both progress sprites, nothing is populated, not even the base dialog.
		if (ProgressBarBG != null && ProgressBar != null)
		{
			base.Populate(tierIndex, config);
					
			//if we are max vip don't try and advance tiers
			if (tierIndex < 0)
			{
				tierIndex = 0;
			}
			else if ((tierIndex+1) >= config.Tiers.Length) 
			{
				tierIndex = config.Tiers.Length - 2;
			}
			
			//track from current vip level to next one
			VIPTier nextTier = config.Tiers[tierIndex+1];
			// The ratio is points divided by the next tier's requirement, e.g. 500 / 2000 = 0.25,
			// which shows the left quarter of the bar. It is not clamped, so it can exceed 1.
			float ProgressRatio = (float)(UserManager.Instance.User.GetVIPPoints()/nextTier.PointRequirement);
			ProgressBar.ClipRect = new Rect(0f, 0f, ProgressRatio, 1f);
		}
	}

    /// <summary>
    /// The handler does nothing unless a lobby exists and reports the bonus as collectable. It then
    /// collects, plays the animation at z 20 scaled to 0.01, and restarts the countdown coroutine.
    /// </summary>
    public void CollectBonusButton_OnClick()
    {
        Debug.Log(" daily bonus collected, send notif");
        LobbyOrthoLogic lobby = FindObjectOfType<LobbyOrthoLogic>();
        if (lobby != null)
        {
            if (!lobby.CanCollectDailyBonus())
            {
                return;
            }

            //update timer
            lobby.CollectHourlyBonus();
            //animation
            if (DailyBonusAnimationPrefab != null)
            {
                GameObject animation = Instantiate(DailyBonusAnimationPrefab, new Vector3(0f, 0f, 20f), Quaternion.identity) as GameObject;
                animation.transform.localScale = new Vector3(.01f, .01f, .01f);
            }
            Debug.Log(" daily bonus collected, send notif");
            timeUpdater = StartCoroutine(UpdateDailyBonusTimer());
        }
    }

    private Coroutine timeUpdater { get; set; }
    /// <summary>
    /// Refreshes the panel, then exits once the bonus is collectable; otherwise it waits one
    /// second. After it exits, only a collect click restarts it.
    /// </summary>
    System.Collections.IEnumerator UpdateDailyBonusTimer()
    {
        while (true)
        {
            UpdateDailyBonusButtonState();

            if (UI.CanCollectDailyBonus())
            {
                break;
            }

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Three states: collectable shows the collect button; otherwise, if the rate app is eligible,
    /// its prompt shows with a countdown; otherwise the timer sprite shows the countdown.
    /// </summary>
    private void UpdateDailyBonusButtonState()
    {
        if (UI.CanCollectDailyBonus())
        {
            //show collect button
            RateAppPostBonusUI.gameObject.SetActive(false);
            CollectBonusButton.gameObject.SetActive(true);

            DailyBonusTimerSprite.SetActive(false);
            DailyBonusButton.gameObject.SetActive(true);
        }
        else if (RateAppDialogV2.CanShowFromMultiplier(100d) 
            && RateAppDialogV2.ShouldShow())
        {
            RateAppPostBonusUI.gameObject.SetActive(true);
            CollectBonusButton.gameObject.SetActive(false);

            DailyBonusTimerSprite.SetActive(false);
            DailyBonusButton.gameObject.SetActive(false);

            var timeLeft = getRemainingBonusTime();
            // Only arguments 1 and 2 are used, so hours are not shown: 1:05:30 left displays
            // "05:30".
            var time = string.Format("{1:00}:{2:00}",
                timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);

            if (RateAppTimerText != null)
            {
                RateAppTimerText.text = time;
            }
        }
        else
        {
            RateAppPostBonusUI.gameObject.SetActive(false);
            CollectBonusButton.gameObject.SetActive(true);

            DailyBonusTimerSprite.SetActive(true);
            DailyBonusButton.gameObject.SetActive(false);

            var timeLeft = getRemainingBonusTime();
            DailyBonusText.text = string.Format("{1:00}:{2:00}",
                timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
        }

        // This reapplies the in-machine hiding after each state change.
        HideCollectBonusIfInMachine();
    }

    private TimeSpan getRemainingBonusTime()
    {
        var user = UserManager.Instance.User;
        // Example: last collection at 10:00 with a 60-minute duration gives 11:00, so at 10:15 the
        // result is 45 minutes. The result goes negative after that time, and LastCollection is
        // compared against local time.
        DateTime nextBonus = user.LastCollection + TimeSpan.FromMinutes((double)user.DailyBonusMinuteDuration);
        return nextBonus - DateTime.Now;
    }

    protected override void OnBuyClick(PurchasePackage package)
    {
        base.OnBuyClick(package);
    }

    /// <summary>
    /// Holds the banner URL parsed from override data.
    /// </summary>
    public class BannerOverride
    {
        private string bannerURL;

        public BannerOverride(string str)
        {
            this.bannerURL = str;
        }

        public string GetBannerURL()
        {
            return bannerURL;
        }

    }
}
