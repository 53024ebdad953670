/*
 * Immutable holder for a single AppLovin SDK key set at construction.
 */
namespace Engine {
    public class AppLovinConfig : AdPlatformConfig 
    {
        public AppLovinConfig(string sdkKey) {
            SDK_KEY = sdkKey;
        }
        public string SDK_KEY { get; private set; }
    }
}
