/*
 * Empty base class for analytics and error reporting settings types.
 */
namespace Engine {
    public class MetricConfig {
        public MetricConfig() {
        }
    }
}
