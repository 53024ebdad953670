// Stand-in for the AppLovin Unity plugin (AppLovin): keeps the SDK key and whether the SDK was
// started; it serves no ads itself (the game's ads go through the MoPub stand-in).
public static class AppLovin
{
    public static string SdkKey { get; private set; }
    public static bool Initialized { get; private set; }

    public static void SetSdkKey(string sdkKey)
    {
        SdkKey = sdkKey;
    }

    public static void InitializeSdk()
    {
        Initialized = true;
    }
}
