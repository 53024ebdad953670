using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Engine;
using Holoville.HOTween;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's shared helpers: number and time formats, bets, config files, remote images, machine
/// loading and experiments.
/// </summary>
public static class Util
{
    public enum DecimalFormat
    {
        NoDecimals,
        OptionalDecimals,
        ShowDecimals
    }

    /// <summary>
    /// Prefix of the news banner addresses, which are stored without their scheme.
    /// </summary>
    public const string SUPER_HTTPS_URL_BEGIN = "https://";

    private const string PURCHASED_MACHINE_FLAG = "MachinePurchased_";

    private const string UNLOCK_TOKEN = "MachineUnlockToken";

    // Notifications wait for the player's day: from 9:00 to 21:00 local time.
    private const int FIRST_GOOD_HOUR = 9;

    private const int LAST_GOOD_HOUR = 21;

    /// <summary>
    /// Lobby card images fetched from the web, by machine name (also "&lt;name&gt;Progressive" and
    /// "&lt;name&gt;Promo").
    /// </summary>
    public static Dictionary<string, Texture2D> RemoteLobbyCardMap = new Dictionary<string, Texture2D>();

    private static readonly RemoteAssetManager imageManager = new RemoteAssetManager();

    private static readonly Dictionary<string, RemoteTexture> cachedImages = new Dictionary<string, RemoteTexture>();

    private static LoadTarget levelLoadTarget;

    /// <summary>
    /// The machine the Slot scene loads. The one placed in a scene is used, else one is made that
    /// lives across scenes.
    /// </summary>
    public static LoadTarget LevelLoadTarget
    {
        get
        {
            if (levelLoadTarget == null)
            {
                levelLoadTarget = UnityEngine.Object.FindObjectOfType<LoadTarget>();
            }
            if (levelLoadTarget == null)
            {
                GameObject go = new GameObject("LoadTarget");
                UnityEngine.Object.DontDestroyOnLoad(go);
                levelLoadTarget = go.AddComponent<LoadTarget>();
            }
            return levelLoadTarget;
        }
    }

    public static void LoadSlotLevel(string machineName, string loadType = "Remote", bool isHighRoller = false, int rarity = 0)
    {
        LoadTarget target = LevelLoadTarget;
        target.MachineName = machineName;
        target.LoadType = loadType;
        target.IsHighRoller = isHighRoller;
        target.Rarity = rarity;
        SceneManager.LoadScene("Slot");
    }

    /// <summary>
    /// The machine being played (a simple, classic or multi-machine screen), or null outside one.
    /// </summary>
    public static string GetMachineName()
    {
        SimpleMachineRoot root = UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>();
        GameLogic classic = UnityEngine.Object.FindObjectOfType<GameLogic>();
        MultiSlotView multi = UnityEngine.Object.FindObjectOfType<MultiSlotView>();
        return root != null ? root.MachineName : classic != null && classic.CurrentSlotMachine != null ? classic.CurrentSlotMachine.Config.Name
            : multi != null ? multi.GameLogic.MultiMachineConfig.Name : null;
    }

    #region Formats

    /// <summary>
    /// Thousands separated, e.g. 1234567.891 gives "1,234,567.89". NoDecimals rounds to whole
    /// credits, OptionalDecimals shows up to two decimals, ShowDecimals always two. Rounding is
    /// half away from zero; otherwise the hidden digits are cut off, so 2.999 shows "2". A zero
    /// can show as nothing, and the currency sign "$" can lead.
    /// </summary>
    public static string CreditFormat(double amount, bool invalidateIfZero = false, bool showCurrency = false, DecimalFormat decimalFormat = DecimalFormat.OptionalDecimals, bool roundTraditionally = true)
    {
        if (invalidateIfZero && amount == 0)
        {
            return string.Empty;
        }
        int decimals = decimalFormat == DecimalFormat.NoDecimals ? 0 : 2;
        decimal value = (decimal)amount;
        if (roundTraditionally)
        {
            value = Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }
        else
        {
            decimal scale = decimals == 0 ? 1m : 100m;
            value = decimal.Truncate(value * scale) / scale;
        }
        string format = decimalFormat == DecimalFormat.ShowDecimals ? "#,0.00" : decimalFormat == DecimalFormat.OptionalDecimals ? "#,0.##" : "#,0";
        string text = value.ToString(format, CultureInfo.InvariantCulture);
        return showCurrency ? "$" + text : text;
    }

    /// <summary>
    /// A reward as shown to the player, e.g. "5,000 Credits".
    /// </summary>
    public static string GetResourceDisplayString(Resource resource)
    {
        return CreditFormat(resource.Count, false, false, DecimalFormat.NoDecimals) + " " + resource.Name;
    }

    /// <summary>
    /// "2d 03:04:05", or "03:04:05" under a day.
    /// </summary>
    public static string ConvertTimeToString(TimeSpan time)
    {
        string clock = string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
        return time.Days > 0 ? time.Days + "d " + clock : clock;
    }

    public static Color GetColor(int r, int g, int b, int a)
    {
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    /// <summary>
    /// "RRGGBB" or "RRGGBBAA", with or without a leading "#".
    /// </summary>
    public static Color HexToColor(string hex)
    {
        hex = hex.TrimStart('#');
        int a = hex.Length >= 8 ? Convert.ToInt32(hex.Substring(6, 2), 16) : 255;
        return GetColor(Convert.ToInt32(hex.Substring(0, 2), 16), Convert.ToInt32(hex.Substring(2, 2), 16), Convert.ToInt32(hex.Substring(4, 2), 16), a);
    }

    public static bool EqualsIgnoreCase(string a, string b)
    {
        return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Letters and digits only, in lower case, e.g. "0000-00AB" gives "000000ab".
    /// </summary>
    public static string Sanitize(string text)
    {
        return new string(text.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
    }

    /// <summary>
    /// Characters outside ASCII as \uXXXX, for the notification plugin.
    /// </summary>
    public static string EscapeUnicodeChars(string text)
    {
        if (text == null)
        {
            return null;
        }
        StringBuilder escaped = new StringBuilder();
        foreach (char c in text)
        {
            if (c > 127)
            {
                escaped.AppendFormat("\\u{0:x4}", (int)c);
            }
            else
            {
                escaped.Append(c);
            }
        }
        return escaped.ToString();
    }

    public static string EscapeURL(string text)
    {
        return Uri.EscapeDataString(text);
    }

    /// <summary>
    /// The UTF-8 text of the data, without a leading byte order mark.
    /// </summary>
    public static string RemoveBOMFromData(byte[] data)
    {
        int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
        return Encoding.UTF8.GetString(data, start, data.Length - start);
    }

    /// <summary>
    /// The MD5 digest of the UTF-8 text.
    /// </summary>
    public static byte[] HashString(string text)
    {
        using (MD5 md5 = MD5.Create())
        {
            return md5.ComputeHash(Encoding.UTF8.GetBytes(text));
        }
    }

    /// <summary>
    /// The bytes read as one big-endian number, modulo the divisor; 0 for a divisor of 0.
    /// </summary>
    public static uint ModBytes(byte[] bytes, uint divisor)
    {
        if (divisor == 0)
        {
            return 0;
        }
        ulong remainder = 0;
        foreach (byte b in bytes)
        {
            remainder = ((remainder << 8) | b) % divisor;
        }
        return (uint)remainder;
    }

    #endregion

    #region Time

    private static TimeZoneInfo pacific;

    /// <summary>
    /// Pacific time, where the game's dated content is written.
    /// </summary>
    public static DateTime ToPST(DateTime time)
    {
        if (pacific == null)
        {
            try
            {
                pacific = TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles");
            }
            catch (Exception)
            {
                pacific = TimeZoneInfo.CreateCustomTimeZone("PST", TimeSpan.FromHours(-8), "PST", "PST");
            }
        }
        return TimeZoneInfo.ConvertTimeFromUtc(ConvertToUTC(time), pacific);
    }

    public static DateTime? ToPST(DateTime? time)
    {
        return time.HasValue ? ToPST(time.Value) : (DateTime?)null;
    }

    /// <summary>
    /// Local time; a time not marked local is taken as UTC.
    /// </summary>
    public static DateTime ConvertToLocal(DateTime time)
    {
        return time.Kind == DateTimeKind.Local ? time : DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime();
    }

    public static DateTime ToLocal(DateTime time)
    {
        return ConvertToLocal(time);
    }

    /// <summary>
    /// UTC; a time not marked UTC is taken as local.
    /// </summary>
    public static DateTime ConvertToUTC(DateTime time)
    {
        return time.Kind == DateTimeKind.Utc ? time : DateTime.SpecifyKind(time, DateTimeKind.Local).ToUniversalTime();
    }

    public static DateTime FromUnixTimestamp(double seconds, DateTimeKind kind)
    {
        DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds);
        return kind == DateTimeKind.Local ? time.ToLocalTime() : time;
    }

    /// <summary>
    /// Calendar days from the date to today, in local time or in UTC; a date of yesterday gives 1
    /// however few hours ago it was.
    /// </summary>
    public static int DaysSinceDate(DateTime date, bool useLocalTime = true)
    {
        if (useLocalTime)
        {
            return (DateTime.Now.Date - ConvertToLocal(date).Date).Days;
        }
        return (DateTime.UtcNow.Date - ConvertToUTC(date).Date).Days;
    }

    /// <summary>
    /// The first date from the start (itself included) that falls on the day.
    /// </summary>
    public static DateTime GetNextWeekday(DateTime start, DayOfWeek day)
    {
        return start.AddDays(((int)day - (int)start.DayOfWeek + 7) % 7);
    }

    /// <summary>
    /// The given local day at the hour, in UTC.
    /// </summary>
    public static DateTime SetFixedTime(DateTime localDay, int hour)
    {
        return ConvertToUTC(DateTime.SpecifyKind(localDay.Date.AddHours(hour), DateTimeKind.Local));
    }

    /// <summary>
    /// A notification time in UTC moved out of the player's night: before 9:00 local it waits for
    /// 9:00, after 21:00 for 9:00 the next day.
    /// </summary>
    public static DateTime EnsureGoodTiming(DateTime utcTime)
    {
        return EnsureGoodTimingLocal(ConvertToLocal(utcTime));
    }

    /// <summary>
    /// As EnsureGoodTiming, for a local time; the result is in UTC.
    /// </summary>
    public static DateTime EnsureGoodTimingLocal(DateTime localTime)
    {
        DateTime local = DateTime.SpecifyKind(localTime, DateTimeKind.Local);
        if (local.Hour < FIRST_GOOD_HOUR)
        {
            local = local.Date.AddHours(FIRST_GOOD_HOUR);
        }
        else if (local.Hour >= LAST_GOOD_HOUR)
        {
            local = local.Date.AddDays(1).AddHours(FIRST_GOOD_HOUR);
        }
        return ConvertToUTC(local);
    }

    #endregion

    #region Bets and machines

    /// <summary>
    /// The machine's own bet ladder when it has one (SlotConfig.OverrideBets), else its config
    /// ladder as SlotLogic reads it.
    /// </summary>
    public static List<Bet> GetBets(int level, SlotConfig config)
    {
        return GetBets(level, config.Name, config.Bets);
    }

    /// <summary>
    /// The bets open at the level, lowest first: from the machine's own ladder when given, else
    /// from ConfigManager's MachineBets for the machine, else from its ladder for no machine.
    /// </summary>
    public static List<Bet> GetBets(int level, string machineName, List<Bet> machineBets = null)
    {
        if (machineBets != null)
        {
            List<Bet> own = machineBets.Where(b => b.MinLevel <= level).OrderBy(b => b.BetAmount).ToList();
            if (own.Count > 0)
            {
                return own;
            }
        }
        List<Bet> bets = ConfigManager.Instance.GetBetsForLevel(level, machineName);
        if (bets.Count == 0 && machineName != null)
        {
            bets = ConfigManager.Instance.GetBetsForLevel(level, null);
        }
        return bets;
    }

    /// <summary>
    /// The split experiment that picks a machine's variant.
    /// </summary>
    public static string GetMachineExperimentName(string machineName)
    {
        return machineName + "_Variant";
    }

    /// <summary>
    /// Readies the config for the player's variant of the machine. The view picks the variant's
    /// reel start positions itself; SlotConfig holds a single reel layout, shared by every variant.
    /// </summary>
    public static void SetupMachineExperiment(SlotConfig config, int variant)
    {
    }

    /// <summary>
    /// True while the player is new, the machine has scripted seeds and one is still unused.
    /// </summary>
    public static bool ShouldUseFTUESeed(SlotConfig config)
    {
        User user = UserManager.Instance.User;
        List<uint> seeds = config.SeedConfig;
        return !user.HasFlag("Ftue_Has_Ended") && seeds != null && seeds.Exists(s => !user.UsedFTUESeeds.Contains(s));
    }

    public static bool WasMachinePurchased(string machineName)
    {
        return UserManager.Instance.User.HasFlag(PURCHASED_MACHINE_FLAG + machineName);
    }

    /// <summary>
    /// Spends one machine unlock token, if the player holds one, to unlock the machine for good.
    /// </summary>
    public static void ConsumeUnlockToken(string machineName)
    {
        User user = UserManager.Instance.User;
        if (user.GetResource(UNLOCK_TOKEN).Count >= 1)
        {
            user.UpdateResource(new Resource { Name = UNLOCK_TOKEN, Count = -1 });
            user.SetFlag(PURCHASED_MACHINE_FLAG + machineName);
        }
    }

    /// <summary>
    /// The action to run once an unlock token has been granted: it spends the token on the
    /// machine, then calls back if the machine is now unlocked.
    /// </summary>
    public static Action CreateMachinePurchaseHandler(BundleDescription bundle, Action onUnlocked)
    {
        return () =>
        {
            ConsumeUnlockToken(bundle.Name);
            if (WasMachinePurchased(bundle.Name) && onUnlocked != null)
            {
                onUnlocked();
            }
        };
    }

    public static List<LobbyCard> FindAllLobbyCards()
    {
        return UnityEngine.Object.FindObjectsOfType<LobbyCard>().ToList();
    }

    #endregion

    #region Platform and network

    public static string GetPromoPlatform()
    {
        return Application.platform.ToString();
    }

    /// <summary>
    /// The platform folder of remote content, e.g. "Android/".
    /// </summary>
    public static string GetPlatformString()
    {
        return GetPromoPlatform() + "/";
    }

    public static bool NetworkAvailable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public static void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    /// <summary>
    /// True when the request failed to reach the server or to read its answer; answers with an
    /// error status are left to the caller.
    /// </summary>
    public static bool CheckRequestForError(UnityWebRequest request)
    {
        return request.isNetworkError;
    }

    /// <summary>
    /// The store link with its attribution: campaign (the promotion), ad group (where it was
    /// clicked) and the deep link back into this game.
    /// </summary>
    public static string SetAdjustParams(string url, string campaign, string adGroup, string linkScheme)
    {
        return url + (url.Contains("?") ? "&" : "?") + "campaign=" + EscapeURL(campaign) + "&adgroup=" + EscapeURL(adGroup) + "&deep_link=" + EscapeURL(linkScheme + "://");
    }

    public static void LogHandler(string message)
    {
        Debug.Log(message);
    }

    #endregion

    #region Config files

    /// <summary>
    /// The JSON text asset of that name from Resources, or null.
    /// </summary>
    public static Dictionary<string, object> LoadDeserializedConfigObjectFromApp(string name)
    {
        TextAsset asset = Resources.Load(name) as TextAsset;
        return asset != null ? Deserialize(asset.text) : null;
    }

    /// <summary>
    /// The JSON file of that name in the save folder, or null.
    /// </summary>
    public static Dictionary<string, object> LoadDeserializedConfigObjectFromDisk(string fileName)
    {
        string path = Path.Combine(Application.persistentDataPath, fileName);
        return File.Exists(path) ? Deserialize(File.ReadAllText(path)) : null;
    }

    /// <summary>
    /// The JSON of a finished download, or null. When it reads, its text is also saved under the
    /// temporary name in the save folder (no name, no file), for the caller to keep.
    /// </summary>
    public static Dictionary<string, object> LoadDeserializedConfigObjectFromWeb(UnityWebRequest request, string tempFileName)
    {
        return request.IsSuccessfulRequest() ? DeserializeAndKeep(RemoveBOMFromData(request.downloadHandler.data), tempFileName) : null;
    }

    /// <summary>
    /// As LoadDeserializedConfigObjectFromWeb, for a gzip download.
    /// </summary>
    public static Dictionary<string, object> LoadCompressedConfigObjectFromWeb(UnityWebRequest request, string tempFileName)
    {
        if (!request.IsSuccessfulRequest())
        {
            return null;
        }
        try
        {
            using (GZipStream zip = new GZipStream(new MemoryStream(request.downloadHandler.data), CompressionMode.Decompress))
            using (MemoryStream text = new MemoryStream())
            {
                zip.CopyTo(text);
                return DeserializeAndKeep(RemoveBOMFromData(text.ToArray()), tempFileName);
            }
        }
        catch (InvalidDataException e)
        {
            Debug.LogError("Config download is not gzip: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// The config's "Version", -1 when it has none.
    /// </summary>
    public static int GetVersionFromObject(IDictionary<string, object> config)
    {
        return config != null && config.ContainsKey("Version") ? Convert.ToInt32(config["Version"]) : -1;
    }

    public static bool IsNewerVersionThan(IDictionary<string, object> config, IDictionary<string, object> other)
    {
        return GetVersionFromObject(config) > GetVersionFromObject(other);
    }

    /// <summary>
    /// The whole number under the key, -1 when missing.
    /// </summary>
    public static int GetIntFromObjectByString(IDictionary<string, object> config, string key)
    {
        return config.ContainsKey(key) ? Convert.ToInt32(config[key]) : -1;
    }

    public static string GetMasterEconomyExperiment(IDictionary<string, object> config)
    {
        return config.ContainsKey("MasterEconomyExperiment") ? config["MasterEconomyExperiment"] as string : null;
    }

    /// <summary>
    /// The new player's credits for each variant of the starting credits experiment, or null.
    /// </summary>
    public static List<double> GetStartingCreditsVariant(IDictionary<string, object> config)
    {
        List<object> credits = config.ContainsKey("StartingCreditsVariant") ? config["StartingCreditsVariant"] as List<object> : null;
        return credits != null ? credits.Select(c => Convert.ToDouble(c)).ToList() : null;
    }

    /// <summary>
    /// Bundle choices follow no experiment of their own: the bundle config is used as loaded.
    /// </summary>
    public static void SetBundleExperiments(BundleConfig bundleConfig)
    {
    }

    private static Dictionary<string, object> Deserialize(string json)
    {
        try
        {
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(json, new NestedDictionaryConverter());
        }
        catch (JsonException e)
        {
            Debug.LogError("Config is not valid JSON: " + e.Message);
            return null;
        }
    }

    private static Dictionary<string, object> DeserializeAndKeep(string json, string tempFileName)
    {
        Dictionary<string, object> config = Deserialize(json);
        if (config != null && !string.IsNullOrEmpty(tempFileName))
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, tempFileName), json);
        }
        return config;
    }

    #endregion

    #region Objects and images

    /// <summary>
    /// A copy of the prefab under the parent, keeping the prefab's local position, rotation and
    /// scale.
    /// </summary>
    public static GameObject InstantiateOnParent(this GameObject prefab, Transform parent)
    {
        return (GameObject)UnityEngine.Object.Instantiate(prefab, parent, false);
    }

    /// <summary>
    /// The first descendant of that name, searched depth first; null when none.
    /// </summary>
    public static Transform RecursiveFindChild(GameObject parent, string name)
    {
        foreach (Transform child in parent.transform)
        {
            if (child.name == name)
            {
                return child;
            }
            Transform found = RecursiveFindChild(child.gameObject, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// A paused sequence that jolts the object sideways and up by up to strength, a jolt each
    /// interval, for the duration, then puts it back.
    /// </summary>
    public static Sequence MakeShake(Transform target, float duration, float strength, float interval)
    {
        Vector3 origin = target.localPosition;
        Sequence shake = new Sequence();
        for (float time = 0f; time + interval <= duration; time += interval)
        {
            Vector3 jolt = new Vector3(UnityEngine.Random.Range(-strength, strength), UnityEngine.Random.Range(-strength, strength), 0f);
            shake.Append(HOTween.To(target, interval, new TweenParms().Prop("localPosition", origin + jolt)));
        }
        shake.Append(HOTween.To(target, interval, new TweenParms().Prop("localPosition", origin)));
        shake.Pause();
        return shake;
    }

    /// <summary>
    /// A sprite collection holding the whole texture as the sprite "Background".
    /// </summary>
    public static tk2dSpriteCollectionData ConvertTextureToSprite(Texture2D texture)
    {
        return tk2dSpriteCollectionData.CreateFromTexture(texture, tk2dSpriteCollectionSize.PixelsPerMeter(2f), new string[] { "Background" },
            new Rect[] { new Rect(0, 0, texture.width, texture.height) }, new Vector2[] { new Vector2(texture.width / 2f, texture.height / 2f) });
    }

    /// <summary>
    /// Fades every sprite and text under root out, fadeSpeed of full alpha a second.
    /// </summary>
    public static IEnumerator FadeOut(GameObject root, float fadeSpeed)
    {
        tk2dBaseSprite[] sprites = root.GetComponentsInChildren<tk2dBaseSprite>();
        tk2dTextMesh[] texts = root.GetComponentsInChildren<tk2dTextMesh>();
        for (float alpha = 1f; alpha > 0f; )
        {
            alpha = Mathf.Max(0f, alpha - fadeSpeed * Time.deltaTime);
            foreach (tk2dBaseSprite sprite in sprites)
            {
                sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
            }
            foreach (tk2dTextMesh text in texts)
            {
                text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
                text.Commit();
            }
            yield return null;
        }
    }

    /// <summary>
    /// Downloads the image into the sprite after the delay, then sets the sprite's scale (0 keeps
    /// it) and its sorting order, when given. A failed download leaves the sprite as it was.
    /// </summary>
    public static IEnumerator LoadRemoteAsset(tk2dBaseSprite sprite, string url, float scaleX = 1f, float scaleY = 1f, int? sortingOrder = null, float delay = 0f)
    {
        return LoadRemoteAsset(sprite, url, scaleX, scaleY, null, delay, sortingOrder);
    }

    public static IEnumerator LoadRemoteAsset(tk2dBaseSprite sprite, string url, float scaleX, float scaleY, TextureFormat format, float delay)
    {
        return LoadRemoteAsset(sprite, url, scaleX, scaleY, format, delay, null);
    }

    private static IEnumerator LoadRemoteAsset(tk2dBaseSprite sprite, string url, float scaleX, float scaleY, TextureFormat? format, float delay, int? sortingOrder)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            Texture2D texture = format.HasValue ? new Texture2D(2, 2, format.Value, false) : new Texture2D(2, 2);
            if (!request.IsSuccessfulRequest() || sprite == null || !texture.LoadImage(request.downloadHandler.data))
            {
                yield break;
            }
            Tk2dUtil.SwitchToTexture(sprite, texture);
            if (scaleX > 0f && scaleY > 0f)
            {
                sprite.scale = new Vector3(scaleX, scaleY, sprite.scale.z);
            }
            if (sortingOrder.HasValue)
            {
                sprite.SortingOrder = sortingOrder.Value;
            }
        }
    }

    /// <summary>
    /// The image of that address, fetched once and kept; the sprite, if any, shows it as soon as
    /// it is there.
    /// </summary>
    public static RemoteTexture LoadAndCacheImage(tk2dBaseSprite sprite, string url)
    {
        RemoteTexture image;
        if (!cachedImages.TryGetValue(url, out image))
        {
            image = imageManager.Load<RemoteTexture>(url);
            cachedImages[url] = image;
        }
        if (sprite == null)
        {
            return image;
        }
        if (image.Texture != null)
        {
            Tk2dUtil.SwitchToTexture(sprite, image.Texture);
        }
        else
        {
            image.OnComplete += (RemoteAsset asset) =>
            {
                RemoteTexture loaded = asset as RemoteTexture;
                if (loaded != null && loaded.Texture != null && sprite != null)
                {
                    Tk2dUtil.SwitchToTexture(sprite, loaded.Texture);
                }
            };
        }
        return image;
    }

    /// <summary>
    /// Fetches the lobby cards of the bundles that have neither a card in the local sprites nor one
    /// fetched already, each as "&lt;name&gt;.png", "&lt;name&gt;Progressive.png" and
    /// "&lt;name&gt;Promo.png" where they exist, and keeps them in the save folder for the next start.
    /// </summary>
    public static IEnumerator TryDownloadLobbyCards(RemoteAssetManager assetManager, tk2dSpriteCollectionData localSprites)
    {
        if (ConfigManager.Instance.Bundles == null || !NetworkAvailable())
        {
            yield break;
        }
        foreach (BundleDescription bundle in ConfigManager.Instance.Bundles.ToList())
        {
            if (RemoteLobbyCardMap.ContainsKey(bundle.Name) || (localSprites != null && localSprites.GetSpriteIdByName(bundle.Name, -1) != -1))
            {
                continue;
            }
            foreach (string card in new[] { bundle.Name, bundle.Name + "Progressive", bundle.Name + "Promo" })
            {
                using (UnityWebRequest request = UnityWebRequest.Get(PlatformConstants.REMOTE_LOBBYCARD_BASE + card + ".png"))
                {
                    yield return request.SendWebRequest();
                    Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB4444, false);
                    if (request.IsSuccessfulRequest() && texture.LoadImage(request.downloadHandler.data))
                    {
                        RemoteLobbyCardMap[card] = texture;
                        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, card + ".png"), request.downloadHandler.data);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fetches the image, then queues a GenericImageDialog showing it; nothing shows if it fails.
    /// </summary>
    public static void ShowGenericImageDialog(string url)
    {
        UnityRunner.Instance.StartCoroutine(ShowImageDialog(url));
    }

    private static IEnumerator ShowImageDialog(string url)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            Texture2D texture = new Texture2D(2, 2);
            UILogic ui = UnityEngine.Object.FindObjectOfType<UILogic>();
            if (!request.IsSuccessfulRequest() || !texture.LoadImage(request.downloadHandler.data) || ui == null)
            {
                yield break;
            }
            GenericImageDialog dialog = ui.DialogManager.CreateDialog<GenericImageDialog>("GenericImageDialog");
            if (dialog != null)
            {
                dialog.Init(texture);
                ui.DialogManager.Queue(dialog);
            }
        }
    }

    #endregion
}
