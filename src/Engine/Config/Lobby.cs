using System.Collections.Generic;

namespace Engine
{
    /// <summary>
    /// The config names a 1x1 card Small, a 2x2 Big; the lobby page lays them out as Single and
    /// Large.
    /// </summary>
    public enum CardSize
    {
        Small,
        Single = Small,
        Tall,
        Big,
        Large = Big,
        Empty,
        DeluxeSmall,
        DeluxeSingle = DeluxeSmall,
    }

    public enum ViewType
    {
        None,
        AssetBundle,
        iFrame,
    }

    public enum Platform
    {
        IOS,
        Android,
        Amazon,
        WebGL,
        WebMobile,
    }

    /// <summary>
    /// Keys of a bundle's third-party provider data: the provider's name (read as PROVIDER_KEY too)
    /// and its game's id (read as PROVIDER_ID_KEY and under the providers' names too).
    /// </summary>
    public enum Provider
    {
        Zynga,
        GameID,
        PROVIDER_KEY = Zynga,
        PROVIDER_ID_KEY = GameID,
        Synergy2 = GameID,
        StackedSocialGames = GameID,
        Wildcard = GameID,
    }

    /// <summary>
    /// A machine's card in the lobby layout: its size, the level and VIP tier that unlock it, and
    /// its optional unlock cost.
    /// </summary>
    public class LobbyItem
    {
        public string Name { get; set; }
        public CardSize Size { get; set; }
        public bool IsNew { get; set; }
        public int VIPTier { get; set; }
        public int Level { get; set; }
        public List<string> Filters { get; set; }
        public string MasterySettingName { get; set; }
        public bool IsPromoReleased { get; set; }
        public Resource UnlockCost { get; set; }
    }

    /// <summary>
    /// A lobby card that is not a plain machine: it opens a dialog, a sale, a promotion or a set of
    /// machines.
    /// </summary>
    public class SpecialLobbyCardItem : LobbyItem
    {
        public string ImageUrl { get; set; }
        public string DialogBGImage { get; set; }
        public SpecialLobbyCardClickAction Action { get; set; }
        public string PrefabToLoadOnClick { get; set; }
        public bool DisableSiren { get; set; }
        public bool DisableDownloadIcon { get; set; }
        public bool IsSpecialFeatured { get; set; }
        public string[] Machines { get; set; }
        public string PromoKey { get; set; }
        public Dictionary<string, object> RemoteImageURLs { get; set; }
        public SweepstakesEvent Sweepstakes { get; set; }
        public string SweepstakesName { get; set; }
        public List<Condition> Conditions { get; set; }
    }

    /// <summary>
    /// A lobby screen of the bundle config: its file, version and whether it is downloaded.
    /// </summary>
    public class LobbyConfig
    {
        public string Filename { get; set; }
        public int Version { get; set; }
        public bool IsRemote { get; set; }
    }

    /// <summary>
    /// The tint of a machine's lobby card, as percentages of full colour.
    /// </summary>
    public class LobbyCardColor
    {
        public string MachineName { get; set; }
        public float RedPercent { get; set; }
        public float GreenPercent { get; set; }
        public float BluePercent { get; set; }
        public float AlphaPercent { get; set; }
    }

    /// <summary>
    /// A machine of the VIP lounge and the VIP tier that unlocks it.
    /// </summary>
    public class VIPLoungeConfig
    {
        public string MachineName { get; set; }
        public int UnlockTier { get; set; }
    }

    /// <summary>
    /// A high roller machine, by machine name.
    /// </summary>
    public class HighRollerConfig
    {
        public string Id { get; set; }
    }
}
