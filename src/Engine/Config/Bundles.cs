using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Engine
{
    /// <summary>
    /// A machine's content bundle: where it is loaded from and how it is shown.
    /// </summary>
    public class BundleDescription
    {
        public string Name { get; set; }
        public string BaseURL { get; set; }
        public string FileName { get; set; }
        public int Version { get; set; }
        private string loadType;

        /// <summary>
        /// "Local" or "Remote": the config's override for the platform the game runs on, else the
        /// bundle's own.
        /// </summary>
        public string LoadType
        {
            get
            {
                Platform platform;
                string loadTypeOverride;
                if (LoadTypeOverrides != null && System.Enum.TryParse(BundleConfig.CurrentPlatform, out platform)
                    && LoadTypeOverrides.TryGetValue(platform, out loadTypeOverride) && !string.IsNullOrEmpty(loadTypeOverride))
                {
                    return loadTypeOverride;
                }
                return loadType;
            }
            set { loadType = value; }
        }
        public string Description { get; set; }
        public int Lobby { get; set; }
        public Dictionary<Platform, string> LoadTypeOverrides { get; set; }
        public ViewType ViewType { get; set; }
        public string UnlockPackageName { get; set; }
        public string URLOptions { get; set; }
        public bool DisableTournaments { get; set; }
        public string ReleaseDate { get; set; }
        public Dictionary<Provider, string> ProviderData { get; set; }

        /// <summary>
        /// The bundle's address: base URL, platform folder, version folder, file name, then the
        /// URL options.
        /// </summary>
        public string GetURL(string platformFolder, string versionFolder)
        {
            return (BaseURL ?? string.Empty).TrimEnd('/') + "/" + platformFolder + versionFolder + FileName + (URLOptions ?? string.Empty);
        }
    }

    /// <summary>
    /// The lobby side of the game read as JSON from the "Bundles" resource (or a newer copy on
    /// disk): the lobbies, gifts, card colours, high roller and VIP lounge machines.
    /// </summary>
    public class BundleConfig
    {
        public const int CONFIG_FILE_VERSION_CORRUPTED = -2;

        /// <summary>
        /// The promo platform folder of this build.
        /// </summary>
        public static string CurrentPlatform;

        public BundleConfig(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 1024, true))
            {
                JsonConvert.PopulateObject(reader.ReadToEnd(), this, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            }
        }

        [JsonProperty("Version")]
        public int ConfigVersion { get; set; }

        /// <summary>
        /// "Full", "Ortho" or "OrthoBigCards": the lobby scene to load.
        /// </summary>
        public string LobbyType { get; set; }
        public List<LobbyConfig> Lobbies { get; set; } = new List<LobbyConfig>();
        public Dictionary<string, Resource> Gifts { get; set; } = new Dictionary<string, Resource>();
        public List<LobbyCardColor> LobbyCardColors { get; set; } = new List<LobbyCardColor>();
        public List<HighRollerConfig> HighRollerConfigs { get; set; } = new List<HighRollerConfig>();
        public List<VIPLoungeConfig> VIPLoungeConfigs { get; set; } = new List<VIPLoungeConfig>();

        public static int FindVersionNumber(Stream stream)
        {
            return ConfigFile.Find(stream, CONFIG_FILE_VERSION_CORRUPTED);
        }

        /// <summary>
        /// The gift of that name, a copy; a gift the config lacks gives nothing.
        /// </summary>
        public Resource GetGift(string name)
        {
            Resource gift;
            return Gifts.TryGetValue(name, out gift) ? gift.DeepCopy() : new Resource { Name = name, Count = 0 };
        }

        /// <summary>
        /// The lobby numbered from 1 in the list; none for other numbers (the VIP lounge is -1).
        /// </summary>
        public LobbyConfig GetLobbyConfig(int lobby)
        {
            return lobby >= 1 && lobby <= Lobbies.Count ? Lobbies[lobby - 1] : null;
        }

        public bool IsFullLobby()
        {
            return LobbyType == "Full";
        }

        public bool IsOrthoLobby()
        {
            return LobbyType == "Ortho";
        }

        public bool IsOrthoLobbyBigCards()
        {
            return LobbyType == "OrthoBigCards";
        }
    }
}
