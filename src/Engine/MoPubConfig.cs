/*
 * MoPub ad unit id lists for each ad format, kept in public fields. The constructor stores the
 * caller's arrays by reference, so later changes to those arrays show through here.
 */
namespace Engine 
{
    public class MoPubConfig : AdPlatformConfig 
    {
        public string[] BannerAdUnits;
        public string[] InterstitialAdUnits;
        public string[] RewardedVideoAdUnits;
        public string[] RewardedRichMediaAdUnits;

        public MoPubConfig(string[] bannerAdUnits, string[] interstitialAdUnits, string[] rewardedVideoAdUnits, string[] rewardedRichMediaAdUnits) {
            BannerAdUnits = bannerAdUnits;
            InterstitialAdUnits = interstitialAdUnits;
            RewardedVideoAdUnits = rewardedVideoAdUnits;
            RewardedRichMediaAdUnits = rewardedRichMediaAdUnits;
        }
    }
}
