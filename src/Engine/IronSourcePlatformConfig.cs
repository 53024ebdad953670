/*
 * Ad platform settings holding one IronSource app key, set at construction.
 */
namespace Engine {
    public class IronSourcePlatformConfig : AdPlatformConfig 
    {
        public IronSourcePlatformConfig(string appKey) {
            APP_KEY = appKey;
        }
        public string APP_KEY { get; private set; }
    }
}
