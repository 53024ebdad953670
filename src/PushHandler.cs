using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handler class for push notifications. Used for tracking push
/// notification stats.
/// </summary>
public class PushHandler : MonoBehaviour
{
    public event Action OnPushDataReceived;

    // global singleton
    static PushHandler instance;
    public static PushHandler Instance { get { return instance; } }

    // the registration token
    protected string deviceToken;
    public string DeviceToken
    {
        get
        {
            return deviceToken;
        }
        set
        {
            deviceToken = value;
        }
    }

    // experiment name used for push notifications
    public const string PUSH_EXPERIMENT = "PushNotifs";

    /// <summary>
    /// Each Awake overwrites the instance, so a second PushHandler in a later scene replaces the
    /// first one, and both objects survive loads.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad(gameObject);

        // initialize our global instance
        instance = this;
    }

    public void Init()
    {
    }

    void OnApplicationPause(bool isPausing)
    {
    }

    /// <summary>
    /// Records stats pushRegistered event with device token.
    /// </summary>
    public void RecordStatsPushRegistered()
    {
        // DeviceToken may still be null if no token has been set, and it is logged as-is.
        StatsManager.Instance.LogEvent("pushRegistered",
            new Dictionary<string, object>()
            {
                { "token", DeviceToken },
                { "variant", UserManager.Instance.GetExperiment(PUSH_EXPERIMENT) }
            }
        );
    }

    void ClearBadgeCounter()
    {
    }

    IEnumerator RetryBadgeCounter()
    {
        yield return new WaitForSeconds(1f);
        Debug.Log("Retrying ClearBadgeCounter...");
        ClearBadgeCounter();
    }
}
