/*
 * Receives push notification callbacks and stays alive across scene loads. It passes push payloads
 * to OnPushReceived subscribers. On a GCM registration it stores the device token and registers it
 * with Appboy when an AppboyConfig is present.
 */
using Engine;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DynamicParseInitializeBehaviour : MonoBehaviour
{
    public event Action<string> OnPushReceived;

    public bool Initialized { get; private set; }

    public void Awake()
    {
        DontDestroyOnLoad(this);
    }

    public void Init()
    {
        Initialized = true;
    }

    public void OnPushNotificationReceived(string pushPayloadString)
    {
        if (OnPushReceived != null)
        {
            OnPushReceived(pushPayloadString);
        }
    }

    public void OnGcmRegistrationReceived(string registrationId)
    {
        PushHandler.Instance.DeviceToken = registrationId;
        AppboyConfig config = PlatformConstants.GetConfig<AppboyConfig>();
        if (config != null)
        {
            Appboy.AppboyBinding.RegisterAppboyPushMessages(registrationId);
        }
    }
}
