/*
 * Bugsnag settings in which only the key and notify level vary; the constructor fixes the
 * environment to production and the platform to android, and turns SSL and auto-notify on.
 */
using static Bugsnag;

namespace Engine {
    public class BugsnagConfig : MetricConfig {

        /// <summary>
        /// The notify level is Error when the caller omits it.
        /// </summary>
        public BugsnagConfig(string key, LogSeverity notifyLevel = LogSeverity.Error) {
            Key = key;
            UseSSL = true;
            AutoNotify = true;
            NotifyLevel = notifyLevel;
            Environment = "production";
            Platform = "android";
        }
        public string Key { get; private set; }

        public string Environment { get; private set; }

        public string Platform { get; private set; }

        public bool UseSSL { get; private set; }

        public bool AutoNotify { get; private set; }

        public LogSeverity NotifyLevel { get; private set; }
    }
}
