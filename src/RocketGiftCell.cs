/*
 * Sets the reward text to "+" and the formatted count of the user's BasicGift, ignoring the
 * request and friend.
 */
using UnityEngine;

public class RocketGiftCell : FBGiftCell {

    public override void Populate(FBRequest request, FBUser friend) {
        if (Reward != null) {
            Reward.text = "+" + Util.CreditFormat(UserManager.Instance.User.LastBundleConfig.GetGift("BasicGift").Count, false, false, Util.DecimalFormat.NoDecimals);
        }
    }

}
