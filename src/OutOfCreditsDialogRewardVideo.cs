/*
 * Adds a third slot to the out-of-credits dialog that offers a rewarded video. Init labels the
 * slot with the video's credit reward and wires its button, and a click plays the video when that
 * is allowed, then closes the dialog.
 */
using Engine;
using Talvirio;
using Assets.Payments;
using UnityEngine;
using System;
using System.Collections.Generic;

public class OutOfCreditsDialogRewardVideo : OutOfCreditsDialogV2
{
	public tk2dTextMesh Slot3Text;
	public tk2dUIItem Slot3Button;

	public override void Init(Action onPurchaseComplete)
	{
		base.Init (onPurchaseComplete);

 		MoPubConfig abConfig = AdPlatformConstants.GetConfig<MoPubConfig> ();

		// Only the first rewarded video ad unit in the config is queried, both here and in
		// WatchClick.
		List<MoPubBase.Reward> rewardList = MoPubAndroid.GetAvailableRewards (abConfig.RewardedVideoAdUnits [0]);

		if (Slot3Text != null) {
			int reward = 0;
			if (rewardList != null && rewardList.Count > 0) {
				reward = rewardList [0].Amount;
			} else {
				reward = AdManager.Instance.DefaultVideoAdReward;
			}
			Slot3Text.text = "WATCH VIDEO " + Util.CreditFormat (reward) + " CREDITS";

		}

		Slot3Button.OnClick += () => WatchClick ();
	}

	public void WatchClick()
	{
		MoPubConfig abConfig = AdPlatformConstants.GetConfig<MoPubConfig> ();

		if (AdManager.Instance.MoPubListener.HasRewardedVideo (abConfig.RewardedVideoAdUnits [0]) && 
			UserManager.Instance.User.HasFlag ("Ftue_Has_Ended")) {
			AdManager.Instance.MoPubListener.ShowRewardedVideo ("out_of_credits", abConfig.RewardedVideoAdUnits [0]);
		}
		// The dialog closes whether or not a video was shown.
		CloseDialog ();
	}
}
