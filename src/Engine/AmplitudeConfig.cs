/*
 * Immutable pair of Amplitude keys, one live and one sandbox, both set once by the constructor.
 */
namespace Engine {
    public class AmplitudeConfig {

        public AmplitudeConfig(string key, string sandboxKey) {
            Key = key;
            SandboxKey = sandboxKey;
        }
        public string Key { get; private set; }
        public string SandboxKey { get; private set; }
    }
}
