/*
 * Shows a lobby button for a rewarded video ad while one is available, labelled with the credit
 * reward. Start hides the button and fills the label once. Update then runs every 3 seconds to
 * show or hide the button according to the ad listener, and to reset the daily rewarded-video
 * counters once a day has passed. Clicking plays the ad for the lobby placement and hides the
 * button until a later check finds another ad.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;

public class RewardedVideoLobbyLogic : MonoBehaviour
{
	public tk2dUIItem Button;
	public tk2dTextMesh CreditText;

	private List<MoPubBase.Reward> Rewards { get; set; }
	
	private float nextActionTime = 0.0f;
	private float period = 3f; // 3 seconds
	
	private string rewardedVideoAdUnit = string.Empty;

	private void Start()
	{
		if (Button != null)
		{
			Button.OnClick += Button_OnClick;
			// Stays hidden until the first check in Update decides from ad availability.
			Button.gameObject.SetActive(false);

			UpdateRewardedVideoText();
		}
	}

    private void UpdateRewardedVideoText()
    {
        bool eligibility = true;
        // When the "RewardedVideoExcludePayers" experiment is 1, paying users get neither an ad
        // unit nor a label.
        if (UserManager.Instance.GetExperiment("RewardedVideoExcludePayers") == 1)
        {
            eligibility = !UserManager.Instance.User.Stats.PayerStatus;
        }

        if (UserManager.Instance.GetExperiment("RewardedVideo") != 0 && eligibility)
        {
            MoPubConfig mopubConfig = AdPlatformConstants.GetConfig<MoPubConfig>();
            if (mopubConfig != null)
            {
                // Without a MoPub config the ad unit stays an empty string, and that value is used
                // both for the reward lookup and for the availability checks.
                rewardedVideoAdUnit = mopubConfig.RewardedVideoAdUnits[0];
            }
            Rewards = MoPubAndroid.GetAvailableRewards(rewardedVideoAdUnit);
            // The label is set only when a default reward exists. The first reward's amount is
            // used if it is positive; otherwise the default is shown.
            if (AdManager.Instance.DefaultVideoAdReward > 0 && CreditText != null)
            {
                int rewardCredit = 0;

                if (Rewards != null &&
                    Rewards.Count > 0 &&
                    Rewards[0].Amount > 0)
                {
                    rewardCredit = Rewards[0].Amount;
                }
                else
                {
                    rewardCredit = AdManager.Instance.DefaultVideoAdReward;
                }
                CreditText.text = Util.CreditFormat(rewardCredit, false, false, Util.DecimalFormat.NoDecimals, false);
            }
        }
    }	

	private void Update()
	{
		if (Time.time > nextActionTime ) 
		{
			// Adding the period, instead of setting it from Time.time, keeps a fixed schedule:
			// checks run on the first frame and then once Time.time passes 3, 6, 9 seconds and so
			// on.
			nextActionTime += period;

			// Specific experiment for FTUE bet flow, where it is adverse to have a rewarded video ad show up on LL
			if (UserManager.Instance.GetExperiment("FtueForceWin") == 1 && !UserManager.Instance.User.HasFlag("Ftue_Has_Ended"))
			{
				// While the FTUE experiment is 1, every check is skipped until the user's level
				// exceeds the configured FTUE level. The flag is then set once and the checks go
				// ahead from then on.
				if (UserManager.Instance.User.Level.LevelNum > ConfigManager.Instance.FtueUserLevel)
				{
					UserManager.Instance.User.SetFlag("Ftue_Has_Ended");
				}
				if (!UserManager.Instance.User.HasFlag("Ftue_Has_Ended"))
				{
					return;
				}
			}
			
			if (Button != null && Button.gameObject != null)
			{
				bool rewardedVideoAvailable = AdManager.Instance.MoPubListener.HasRewardedVideo(rewardedVideoAdUnit);				
				Button.gameObject.SetActive(rewardedVideoAvailable);

                if (rewardedVideoAvailable)
                {
                    Debug.Log("Rewared Video ad is available.  Button should show.");
                }
                else
                {
                    Debug.Log("Rewared Video ad is NOT available.  Button should NOT show.");
                }
			}
            if (UserManager.Instance.User.Dates != null)
            {
                if (UserManager.Instance.User.GetDate("DailyResetTimer") == null)
                {
                    UserManager.Instance.User.SetDate("DailyResetTimer", System.DateTime.UtcNow);
                }

                System.DateTime lastDailyUpdateTime = UserManager.Instance.User.GetDate("DailyResetTimer").Value;
                
                // A day or more since the stored time resets the three rewarded-video daily
                // counters and restarts the timer from now.
                int daysSinceLastUpdate = Util.DaysSinceDate(lastDailyUpdateTime);
                if (daysSinceLastUpdate >= 1)
                {
                    UserManager.Instance.User.SetDate("DailyResetTimer", System.DateTime.UtcNow);
                    UserManager.Instance.User.GetResource("RVLobbyHardLimitDailyCounter").Count = 0;
                    UserManager.Instance.User.GetResource("RVHourlyHardLimitDailyCounter").Count = 0;
                    UserManager.Instance.User.GetResource("RVDialogHardLimitDailyCounter").Count = 0;
                }
            }
		}
	}

	private void Button_OnClick()
	{
		AdManager.Instance.MoPubListener.ShowRewardedVideo("lobby", rewardedVideoAdUnit);
		Button.gameObject.SetActive(false);
	}

	void OnDestroy() 
	{
		if (Button != null)
		{
			// Removes the handler added in Start.
			Button.OnClick -= Button_OnClick;
		}
	}
}
