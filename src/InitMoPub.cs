/*
 * Init step that sets up the AppLovin SDK and the Chartboost SDK, taking Chartboost's id and
 * signature from AdPlatformConstants. It then initializes AdManager's MoPub listener and yields
 * one frame.
 */
using Engine;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;


public class InitMoPub : IInitStep{
    public InitMoPub() {
    }

    public string GetName() {
        return "InitMoPub";
    }

    public IEnumerator Execute() {
        // Applovin
        {
			AppLovin.SetSdkKey("YOUR_APPLOVIN_SDK_KEY");
			AppLovin.InitializeSdk();
        };

        // Chartboost
        {
            ChartboostConfig chartboostConfig = AdPlatformConstants.GetConfig<ChartboostConfig>();
            ChartboostSDK.CBSettings.setAppId(chartboostConfig.Id, chartboostConfig.Signature); 
            ChartboostSDK.CBExternal.init();
        }

        AdManager.Instance.MoPubListener.Init();

        yield return null;
    }
}
