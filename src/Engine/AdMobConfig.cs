/*
 * Immutable AdMob settings: the placement, reward placement and app ids are set once by the
 * constructor, and the variant placement is optional and stays null when omitted.
 */
namespace Engine {
    public class AdMobConfig : AdPlatformConfig 
    {
        /// <summary>
        /// Arguments go in this order: placement, reward placement, app id, then the optional
        /// variant.
        /// </summary>
        public AdMobConfig(string placement, string rewardPlacementId, string appId, string placementVariant = null) 
        {
            PlacementId = placement;
            RewardPlacementId = rewardPlacementId;
            AppId = appId;
            PlacementIdVariant = placementVariant;
        }
        public string PlacementId { get; private set; }
        public string PlacementIdVariant { get; private set; }
        public string AppId { get; private set; }

        public string adUnitId { get; private set; }
        public string RewardPlacementId { get; private set; }
    }
}
