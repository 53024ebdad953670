/*
 * Init step that starts the Adjust SDK only when AdPlatformConstants holds an
 * AdjustPlatformConfig, then yields one frame.
 */
using Engine;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using com.adjust.sdk;

public class InitPlugins : IInitStep{
    public InitPlugins() {

    }

    public string GetName() {
        return "InitPlugins";
    }

    public IEnumerator Execute() {
        AdjustPlatformConfig adjustConfig = AdPlatformConstants.GetConfig<AdjustPlatformConfig>();
        if (adjustConfig != null)
        {
            InitializeAdjust();
        }

        yield return null;
    }

    void InitializeAdjust()
    {
        AdjustPlatformConfig adjustConfig = AdPlatformConstants.GetConfig<AdjustPlatformConfig>();

        // Keeps any Adjust component already in the scene alive across scene loads.
        Adjust currentAdjust = Object.FindObjectOfType<Adjust>();
        if (currentAdjust != null) {
            Object.DontDestroyOnLoad(currentAdjust.gameObject);
        }

        AdjustConfig config = new AdjustConfig(adjustConfig.Token, AdjustEnvironment.Sandbox);

        // This production-environment config is the one passed to Adjust.start. It routes
        // attribution changes and session success and failure callbacks to PivStatManager.
        AdjustConfig prod = new AdjustConfig(adjustConfig.Token, AdjustEnvironment.Production);
        prod.setAttributionChangedDelegate(PivStatManager.Instance.AttributionChangedDelegate, "Adjust");
        prod.setSessionSuccessDelegate(PivStatManager.Instance.SessionSuccessCallback, "Adjust");
        prod.setSessionFailureDelegate(PivStatManager.Instance.SessionFailureCallback, "Adjust");
        // Asks the Adjust SDK to delay its first session start by one second.
        prod.setDelayStart(1);
        Adjust.start(prod);
    }
}
