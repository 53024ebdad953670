using System;
using System.Collections.Generic;
using Engine;

/// <summary>
/// A special offer from the purchase config: a package with extra credits, offered when its
/// trigger fires and its conditions hold, at most once per CoolDown after it was last seen.
/// </summary>
public class SpecialOffer
{
    public SpecialOffer(string key, string imageURL, float percentageDiscount, List<IModuleDataObject> resourceGrantModules, List<Condition> conditions, Trigger trigger, string packageName, string prefabOverride, string oldPriceFormat, string newPriceFormat, bool ignoreVIPLogic, TimeSpan coolDown, int duration, int offerVersion)
    {
        Key = key;
        ImageURL = imageURL;
        PercentageDiscount = percentageDiscount;
        ResourceGrantModules = resourceGrantModules;
        Conditions = conditions;
        Trigger = trigger;
        PackageName = packageName;
        PrefabName = string.IsNullOrEmpty(prefabOverride) ? "SpecialOfferDialog" : prefabOverride;
        OldPriceFormat = oldPriceFormat;
        NewPriceFormat = newPriceFormat;
        IgnoreVIPLogic = ignoreVIPLogic;
        CoolDown = coolDown;
        Duration = duration;
        OfferVersion = offerVersion;
    }

    public string Key { get; private set; }
    public string ImageURL { get; private set; }

    /// <summary>
    /// The extra credits as a fraction: 0.35 adds 35 percent.
    /// </summary>
    public float PercentageDiscount { get; private set; }
    public List<IModuleDataObject> ResourceGrantModules { get; private set; }
    public List<Condition> Conditions { get; private set; }
    public Trigger Trigger { get; private set; }
    public string PackageName { get; private set; }
    public string PrefabName { get; private set; }
    public string OldPriceFormat { get; private set; }
    public string NewPriceFormat { get; private set; }
    public bool IgnoreVIPLogic { get; private set; }
    public TimeSpan CoolDown { get; private set; }

    /// <summary>
    /// Minutes that a special deal runs once shown.
    /// </summary>
    public int Duration { get; private set; }
    public int OfferVersion { get; private set; }

    /// <summary>
    /// When the offer's dialog last closed, kept on the user; MinValue when never seen.
    /// </summary>
    public DateTime LastViewed
    {
        get { return UserManager.Instance.User.GetDate("SpecialOfferLastViewed_" + Key) ?? DateTime.MinValue; }
        set { UserManager.Instance.User.SetDate("SpecialOfferLastViewed_" + Key, value); }
    }
}
