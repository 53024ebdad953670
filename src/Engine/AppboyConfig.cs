/*
 * Metric settings holding one Appboy key in a public, writable field.
 */
namespace Engine {
    public class AppboyConfig : MetricConfig
    {
        public string Key;

        public AppboyConfig(string key) {
            Key = key;
        }
    }
}
