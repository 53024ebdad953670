// Stand-in for the Amplitude Unity SDK (here named RocketAmplitude, with the SDK's MiniJSON copy in
// AmplitudeNS.MiniJSON): keeps the API key, user, user properties, session state and the events and
// revenue logged. Its device id is made once and kept in the app's data folder, as the SDK keeps its own.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class RocketAmplitude
{
    static RocketAmplitude s_instance;

    public static RocketAmplitude Instance
    {
        get { return s_instance ?? (s_instance = new RocketAmplitude()); }
    }

    public bool logging;
    public string ApiKey { get; private set; }
    public string UserId { get; private set; }
    public bool UsesAdId { get; private set; }
    public bool InSession { get; private set; }
    public string BrowserInfo { get; private set; }
    public readonly Dictionary<string, object> UserProperties = new Dictionary<string, object>();
    public readonly List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();
    string m_deviceId;

    public void UseAdID()
    {
        UsesAdId = true;
    }

    public void init(string apiKey)
    {
        ApiKey = apiKey;
        string path = Path.Combine(Application.persistentDataPath, "amplitude_device_id");
        if (File.Exists(path))
        {
            m_deviceId = File.ReadAllText(path);
        }
        else
        {
            m_deviceId = Guid.NewGuid().ToString();
            File.WriteAllText(path, m_deviceId);
        }
    }

    /// <summary>The device id; null until init.</summary>
    public string getDeviceId()
    {
        return m_deviceId;
    }

    public void setUserId(string userId)
    {
        UserId = userId;
    }

    public void setUserProperties(IDictionary<string, object> properties)
    {
        foreach (var pair in properties)
        {
            UserProperties[pair.Key] = pair.Value;
        }
    }

    public void setBrowserInfo(string browserName, string browserVersion)
    {
        BrowserInfo = browserName + " " + browserVersion;
    }

    public void startSession()
    {
        InSession = true;
    }

    public void endSession()
    {
        InSession = false;
    }

    public void logEvent(string eventType, IDictionary<string, object> eventProperties)
    {
        Events.Add(new KeyValuePair<string, IDictionary<string, object>>(eventType, eventProperties));
        if (logging)
        {
            Debug.Log("Amplitude event " + eventType);
        }
    }

    public void logRevenue(string productId, int quantity, double price)
    {
        logEvent("revenue_amount", new Dictionary<string, object> { { "productId", productId }, { "quantity", quantity }, { "price", price } });
    }
}

namespace AmplitudeNS.MiniJSON
{
    public static class Json
    {
        public static string Serialize(object obj)
        {
            return global::MiniJSON.Json.Serialize(obj);
        }
    }
}
