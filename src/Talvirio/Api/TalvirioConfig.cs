using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Talvirio.Api
{
    /// <summary>
    /// Settings of the API layer, registered in PlatformConstants.
    /// </summary>
    public class TalvirioConfig
    {
        /// <summary>
        /// Serializer settings for request bodies, error replies and the local cache; dates go out in UTC.
        /// </summary>
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        /// <summary>
        /// Maps a game's app prefix to the code its data is kept under on the network.
        /// </summary>
        public static readonly Dictionary<string, string> GameToNetworkCodes = new Dictionary<string, string>
        {
            {"hcl", "hollywood-casino"}
        };

        public static string LocalFileCachePath
        {
            get { return Path.Combine(Application.persistentDataPath, "TalvirioCache.json"); }
        }

        public TalvirioConfig(string serverBaseUrl, string appId, float defaultTimeout, int maxRetriesPerRequest, int retryTimeCap, int maxRequestsPerFrame)
        {
            ServerBaseUrl = serverBaseUrl;
            AppId = appId;
            DefaultTimeout = defaultTimeout;
            MaxRetriesPerRequest = maxRetriesPerRequest;
            RetryTimeCap = retryTimeCap;
            MaxRequestsPerFrame = maxRequestsPerFrame;
        }

        public string ServerBaseUrl { get; set; }
        public string AppId { get; private set; }

        /// <summary>
        /// Seconds a request may stay in flight when its caller gives no timeout.
        /// </summary>
        public float DefaultTimeout { get; private set; }
        public int MaxRetriesPerRequest { get; private set; }

        /// <summary>
        /// Upper bound, in seconds, of the backoff between retries.
        /// </summary>
        public int RetryTimeCap { get; private set; }
        public int MaxRequestsPerFrame { get; private set; }
    }
}
