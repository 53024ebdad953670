// Stand-in for the Adjust SDK for Unity (com.adjust.sdk): keeps the started config and the tracked
// events. No session reaches an Adjust server from here, so no adid is known and no session or
// attribution callback comes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox,
        Production
    }

    public class AdjustAttribution
    {
        public string trackerName;
        public string campaign;
        public string adid;
    }

    public class AdjustSessionSuccess
    {
        public string Adid;
    }

    public class AdjustSessionFailure
    {
        public string Adid;
    }

    public class AdjustConfig
    {
        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
            AppToken = appToken;
            Environment = environment;
        }

        public string AppToken { get; private set; }
        public AdjustEnvironment Environment { get; private set; }
        public double DelayStart { get; private set; }
        public Action<AdjustAttribution> AttributionChangedDelegate { get; private set; }
        public Action<AdjustSessionSuccess> SessionSuccessDelegate { get; private set; }
        public Action<AdjustSessionFailure> SessionFailureDelegate { get; private set; }

        /// <summary>
        /// The sceneName argument is ignored in this stub; in the Adjust Unity SDK it names the
        /// game object that receives the callback.
        /// </summary>
        public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName = "Adjust")
        {
            AttributionChangedDelegate = attributionChangedDelegate;
        }

        public void setSessionSuccessDelegate(Action<AdjustSessionSuccess> sessionSuccessDelegate, string sceneName = "Adjust")
        {
            SessionSuccessDelegate = sessionSuccessDelegate;
        }

        public void setSessionFailureDelegate(Action<AdjustSessionFailure> sessionFailureDelegate, string sceneName = "Adjust")
        {
            SessionFailureDelegate = sessionFailureDelegate;
        }

        /// <summary>
        /// The delay is only stored; nothing here waits on it.
        /// </summary>
        public void setDelayStart(double delayStart)
        {
            DelayStart = delayStart;
        }
    }

    public class AdjustEvent
    {
        public AdjustEvent(string eventToken)
        {
            EventToken = eventToken;
        }

        public string EventToken { get; private set; }
        public double? Revenue { get; private set; }
        public string Currency { get; private set; }

        public void setRevenue(double amount, string currency)
        {
            Revenue = amount;
            Currency = currency;
        }
    }

    public class Adjust : MonoBehaviour
    {
        public static AdjustConfig StartedConfig { get; private set; }
        public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();

        public static void start(AdjustConfig adjustConfig)
        {
            StartedConfig = adjustConfig;
        }

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            TrackedEvents.Add(adjustEvent);
        }

        public static string getAdid()
        {
            return null;
        }
    }
}
