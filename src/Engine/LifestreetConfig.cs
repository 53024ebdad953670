/*
 * Immutable Lifestreet site, slot and ad key strings; unlike the ad networks that extend
 * AdPlatformConfig, it extends AdConfig.
 */
namespace Engine {
    public class LifestreetConfig : AdConfig {
        public LifestreetConfig(string siteId, string slotId, string adKey) {
            SiteId = siteId;
            SlotId = slotId;
            AdKey = adKey;
        
        }
        public string SiteId { get; private set; }

        public string SlotId { get; private set; }

        public string AdKey { get; private set; }
    }
}
