// Stand-in for the Chartboost Unity SDK (ChartboostSDK.CBSettings, CBExternal): keeps the app id and
// signature and whether the SDK was started; it serves no ads itself (the game's ads go through the
// MoPub stand-in).
namespace ChartboostSDK
{
    public static class CBSettings
    {
        public static string AppId { get; private set; }
        public static string AppSignature { get; private set; }

        public static void setAppId(string appId, string appSignature)
        {
            AppId = appId;
            AppSignature = appSignature;
        }
    }

    public static class CBExternal
    {
        public static bool Initialized { get; private set; }

        public static void init()
        {
            Initialized = true;
        }
    }
}
