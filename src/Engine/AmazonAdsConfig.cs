/*
 * Immutable holder for a single Amazon ads key, set by the constructor.
 */
namespace Engine {
    public class AmazonAdsConfig : AdPlatformConfig 
    {
        public AmazonAdsConfig(string key) {
            Key = key;
        }
        public string Key { get; private set; }
    }
}
