/*
 * Provides a single shared ad entry point: the lazily created instance owns a MoPub listener and
 * an AdStateMachine. Preload and trigger requests both look up the first interstitial ad unit in
 * the MoPub config and pass it, with the caller's source string, to that state machine. The static
 * flags are process-wide state shared by every caller.
 */
using UnityEngine;
using Engine;
using Facebook.Unity;



public class AdManager : MonoBehaviour
{
    public static bool HasInterstitialAd = false;

    public AdStateMachine AdStateMachine;

    public static bool LoadedLobbyOnce = false;

    public static bool WaitingForPostBonusAd = false;


    public MoPubAdManager MoPubListener;

    public int DefaultVideoAdReward;





    AdManager()
    {       
        MoPubListener = new MoPubAdManager(AdPlatformConstants.GetConfig<MoPubConfig>());
        AdStateMachine = new AdStateMachine();
    }

    // Singleton property
    public static AdManager Instance
    {
        get
        {
            // Created on first read; every later read returns the same object.
            return instance ?? (instance = new AdManager());
        }
    }
    

    private static AdManager instance = null;

    public bool CanShowAds()
    {
        // Returns true unconditionally, so the active check in the state machine passes.
        return true;
    }


    public void PreloadInterstitialAd(string source)
    {
        MoPubConfig moPubConfig = AdPlatformConstants.GetConfig<MoPubConfig>();
        // Only index 0 of the interstitial ad units is used; an empty collection makes this
        // indexing throw.
        string adUnitKey = moPubConfig.InterstitialAdUnits[0];
        AdStateMachine.PreLoadAd(source, adUnitKey);
    }

    public void TriggerInterstitialAd(string source)
    {
        MoPubConfig moPubConfig = AdPlatformConstants.GetConfig<MoPubConfig>();
        string adUnitKey = moPubConfig.InterstitialAdUnits[0];
        AdStateMachine.TriggerPlacement(source , adUnitKey);
    }


}
