/*
 * Stores a linked rewards account on an Engine.User as prefixed string and date entries, and reads
 * it back. MarqueeRewardsAccount owns the key scheme and the conversions. MarqueeRewardsManager is
 * a lazily created singleton that binds those reads and writes to the user it captured when it was
 * first created. Only the PlayerId entry decides whether an account exists, so other fields may be
 * missing and then read back as null, 0 or a default date.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Information about a user's linked MarqueeRewards account.
/// </summary>
public class MarqueeRewardsAccount
{
    /// <summary>
    /// Key prepends this to every field name, so PlayerId is stored under marquee_PlayerId.
    /// </summary>
    private const string KeyPrefix = "marquee_";

    public string PlayerId { get; set; }
    public string Level { get; set; }
    public int PointsBalance { get; set; }
    public int CompsBalance { get; set; }
    public DateTime EffectiveDate { get; set; }
    public DateTime ExpirationDate { get; set; }

    public static bool ExistsForUser(Engine.User user)
    {
        return user.HasString(Key("PlayerId"));
    }

    public void WriteToUser(Engine.User user)
    {
        user.SetString(Key("PlayerId"), PlayerId);
        user.SetString(Key("Level"), Level);
        // Integers are stored as text and parsed back by ReadInt.
        user.SetString(Key("PointsBalance"), PointsBalance.ToString());
        user.SetString(Key("CompsBalance"), CompsBalance.ToString());
        user.SetDate(Key("EffectiveDate"), EffectiveDate);
        user.SetDate(Key("ExpirationDate"), ExpirationDate);
    }

    public static MarqueeRewardsAccount ReadFromUser(Engine.User user)
    {
        // A missing PlayerId means no linked account, so callers get null instead of an object
        // full of defaults.
        if (!ExistsForUser(user)) return null;

        return new MarqueeRewardsAccount
        {
            PlayerId = ReadString(user, Key("PlayerId")),
            Level = ReadString(user, Key("Level")),
            PointsBalance = ReadInt(user, Key("PointsBalance"), 0),
            CompsBalance = ReadInt(user, Key("CompsBalance"), 0),
            EffectiveDate = user.GetDate(Key("EffectiveDate")).GetValueOrDefault(),
            ExpirationDate = user.GetDate(Key("ExpirationDate")).GetValueOrDefault(),
        };
    }

    private static string ReadString(Engine.User user, string key)
    {
        return user.HasString(key) ? user.GetString(key) : null;
    }

    /// <summary>
    /// A stored "250" yields 250, while a missing key or text such as "abc" yields orElse.
    /// </summary>
    private static int ReadInt(Engine.User user, string key, int orElse)
    {
        if (user.HasString(key))
        {
            int value;
            bool didParse = int.TryParse(user.GetString(key), out value);
            if (didParse) return value;
        }

        return orElse;
    }

    private static string Key(string name)
    {
        return KeyPrefix + name;
    }
}

/// <summary>
/// Manages linking a user's account between Marquee Rewards and the game.
/// </summary>
public class MarqueeRewardsManager
{
    private static MarqueeRewardsManager instance;    

    Engine.User user;

    private MarqueeRewardsManager()
    {
        // The user is captured once, so every later read and write goes to the user that was
        // current when Instance was first accessed.
        user = UserManager.Instance.User;
    }

    public MarqueeRewardsAccount LinkedAccount
    {
        get { return MarqueeRewardsAccount.ReadFromUser(user); }
        set { value.WriteToUser(user); }
    }

    public static MarqueeRewardsManager Instance
    {
        get { return instance ?? (instance = new MarqueeRewardsManager()); }
    }

    public bool IsLinked()
    {
        return MarqueeRewardsAccount.ExistsForUser(user);
    }

    public bool IsFeatureEnabled()
    {
        // Any experiment value above zero turns the feature on, and 0 or less leaves it off.
        return UserManager.Instance.GetExperiment("MarqueeRewards") > 0;
    }
}
