/*
 * A purchasable package pairs a name, a platform id and a price in cents with a module list that
 * does the actual granting; Grant hands out the modules' rewards and saves the user. LogSuccess
 * records the purchase under a "purchased_" flag plus a UTC date, and the static helpers
 * HasPurchased, TimeSincePurchase and PurchasesSincePurchase read that same flag back to gate
 * repeat offers. Analytics events on success and failure combine package fields with per-module
 * stats. A second pipeline event is sent only while the PivDataPipeline experiment is above zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

public class PurchasePackage
{
    /// <summary>
    /// Prefix joined to the package Name to form the per-user flag key, e.g. "purchased_" +
    /// "Starter" gives "purchased_Starter"; LogSuccess writes it and the static helpers read it, so
    /// changing it hides all earlier purchases.
    /// </summary>
    public const string PurchasedFlagPrefix = "purchased_";

    /// <summary>
    /// Module types whose presence makes AppliesSale return false; matching is on the exact runtime
    /// type, so a subclass is not caught.
    /// </summary>
    public static readonly List<Type> NonSaleTypes = new List<Type> { typeof(PiggyBankModule) };

    /// <summary>
    /// Modules queried for grant values, stats and resources; replaceable through
    /// OverridePackageModuleList.
    /// </summary>
    protected PackageModuleList m_packageModules;

    public enum PackageModifier
    {
        None,
        Sale,
        SpecialOffer
    }

    /// <summary>
    /// originalPrice is the undiscounted price in cents that the factory derives from an active
    /// sale or offer; it equals price when no discount applies.
    /// </summary>
    public PurchasePackage( string name, string platformId, int price, int originalPrice, PackageModuleList modules, PackageModifier modifer )
    {
        this.Name = name;
        this.PlatformId = platformId;
        this.Price = price;
        this.OriginalPrice = originalPrice;
        this.m_packageModules = modules;
        this.Modifier = modifer;
    }

    public string Name { get; protected set; }            // The name of the package

    public string PlatformId { get; protected set; }      // The platform identifier 

    public PackageModifier Modifier { get; protected set; }  // The modifier on the package

    public int OriginalPrice { get; protected set; }      // The price that would have been paid without any discounts

    public int Price { get; protected set; }              // The price being paid in cents

    /// <summary>
    /// Divides as decimal so cents convert exactly, e.g. 499 gives 4.99.
    /// </summary>
    public decimal PriceInDollars { get { return (decimal)Price / new decimal(100); } }  // Price in dollars

    /// <summary>
    /// Returns true unless some module is one of NonSaleTypes; a package with a piggy bank module
    /// returns false, and an empty module list returns true.
    /// </summary>
    public bool AppliesSale()
    {
        var modules = m_packageModules.GetModules();

        foreach ( var module in modules )
        {
            var moduleType = module.GetType();

            if ( NonSaleTypes.Contains( moduleType ) )
            {
                return false;
            }
        }

        return true;
    }

    public double GetGrantValue( string resourceName )
    {
        return m_packageModules.GetGrantValue( resourceName );
    }

    /// <summary>
    /// Saving right after the grant persists the new resources; the module list decides what each
    /// grant does.
    /// </summary>
    public void Grant()
    {
        m_packageModules.Grant();
        UserManager.Instance.Save( true );
    }

    /// <summary>
    /// Order matters: the flag and its date are set and saved before stats are sent, and VIP status
    /// is updated from Price before TrackPurchase. Credits is the module list's grant value for
    /// "Credits".
    /// </summary>
    public void LogSuccess( string source, string detail )
    {
        Debug.Log( "Successfully purchased package: " + Name + " (" + PlatformId + ")" );

        var flag = PurchasedFlagPrefix + Name;
        UserManager.Instance.User.SetFlag( flag );
        UserManager.Instance.User.SetDate( flag, DateTime.UtcNow );

        UserManager.Instance.UpdateTrackedPurchasePackages( Name, source );

        UserManager.Instance.Save( true );

        var creditsPurchased = m_packageModules.GetGrantValue( "Credits" );
        // Must call this before we track the purchase for potential vip increase
        VIPUserEx.SetVIPStatusV3( UserManager.Instance.User, Price );
        StatsManager.Instance.TrackPurchase( creditsPurchased, Price, source, detail );

        var stats = new Dictionary<string, object>
            {
                { "packageID", PlatformId },
                { "price", Price.ToString() },
                { "source", source },
                { "detail", detail },
                { "playerLevel", UserManager.Instance.User.Level.LevelNum.ToString() }
            };

        var moduleStats = m_packageModules.SendStats();

        // Module stats are merged into the base event; on a key clash the base value is kept and
        // the clash is only logged, so a module cannot overwrite packageID, price or the other
        // base keys.
        foreach ( var moduleStat in moduleStats )
        {
            if ( !stats.ContainsKey( moduleStat.Key ) )
            {
                stats.Add( moduleStat.Key, moduleStat.Value );
            }
            else
            {
                Debug.LogError( "Attempted to replace existing stat (key: " + moduleStat.Key +
                                ", value: " + stats[moduleStat.Key] + ") with new value: " + moduleStat.Value );
            }
        }

        StatsManager.Instance.LogEvent( "buyPagePurchaseSuccess", stats );

        if ( UserManager.Instance.GetExperiment( "PivDataPipeline" ) > 0 )
        {
            string phylum = "lobby";
            // default(string) is null, so phylum stays "lobby" until a machine has been spun this
            // session.
            if ( UserManager.Instance.LastMachineSpunInSession != default( string ) )
            {
                phylum = UserManager.Instance.LastMachineSpunInSession;
            }

            PivStatManager.Instance.LogEvent( "gameplay", "buyPagePurchaseSuccess",
                new Dictionary<string, object>
                {
                    { "domain", source },
                    { "kingdom", PlatformId },
                    { "phylum", phylum },
                    { "value1", creditsPurchased },
                    { "value2", Price },
                    { "value5", UserManager.Instance.User.Credits }
                } );
        }
    }

    /// <summary>
    /// Unlike LogSuccess, sets no flag and saves nothing, so a failure never counts as a purchase
    /// for the static gating helpers.
    /// </summary>
    public void LogFailure( string source, string detail, string message )
    {
        Debug.Log( "Failed purchase of package: " + Name + " (" + PlatformId + ") because: " + message );

        StatsManager.Instance.LogEvent( "buyPagePurchaseFailure", new Dictionary<string, object>
            {
                {"packageID", PlatformId },
                {"message", message },
                {"price", Price.ToString() },
                { "source", source },
                { "detail", detail },
                { "playerLevel", UserManager.Instance.User.Level.LevelNum.ToString() }
            } );

        var creditsPurchased = m_packageModules.GetGrantValue( "Credits" );

        // phylum falls back to "lobby" the same way as in LogSuccess, but here it is computed even
        // when the experiment is off.
        string phylum = "lobby";
        if ( UserManager.Instance.LastMachineSpunInSession != default( string ) )
        {
            phylum = UserManager.Instance.LastMachineSpunInSession;
        }

        if ( UserManager.Instance.GetExperiment( "PivDataPipeline" ) > 0 )
        {
            PivStatManager.Instance.LogEvent( "gameplay", "buyPagePurchaseFailure",
                new Dictionary<string, object>
                {
                    { "domain", source },
                    { "kingdom", PlatformId },
                    { "phylum", phylum },
                    { "value1", creditsPurchased },
                    { "value2", Price },
                    { "value5", UserManager.Instance.User.Credits }
                } );
        }
    }

    /// <summary>
    /// True once LogSuccess has run for a package of this name, whatever its platform id.
    /// </summary>
    public static bool HasPurchased( string packageName )
    {
        var flags = PurchasedFlagPrefix + packageName;
        return UserManager.Instance.User.HasFlag( flags );
    }

    /// <summary>
    /// Returns true when the package may be offered again: never bought, bought with no stored
    /// date, or at least cooldownInHours since the stored UTC date. With a cooldown of 24, a
    /// purchase 30 hours ago gives true and one 10 hours ago gives false.
    /// </summary>
    public static bool TimeSincePurchase( string packageName, float cooldownInHours )
    {
        var flag = PurchasedFlagPrefix + packageName;
        if ( !UserManager.Instance.User.HasFlag( flag ) )
        {
            return true;
        }

        var lastPurchaseDate = UserManager.Instance.User.GetDate( flag );
        if ( !lastPurchaseDate.HasValue )
        {
            return true;
        }

        return ( DateTime.UtcNow - lastPurchaseDate.Value ).TotalHours >= cooldownInHours;
    }

    /// <summary>
    /// With a prior purchase, true once the tracked count since that purchase reaches
    /// purchasesToDelay, e.g. 3 purchases against a delay of 3 gives true; without one it returns
    /// true immediately.
    /// </summary>
    public static bool PurchasesSincePurchase( string packageName, int purchasesToDelay )
    {
        var hasPurchased = UserManager.Instance.User.HasFlag( PurchasedFlagPrefix + packageName );

        if ( hasPurchased )
        {
            return UserManager.Instance.PurchasesSincePurchase( packageName ) >= purchasesToDelay;
        }
        
        // Pre-emptively register the first trackable purchase attempt - normally this would only happen
        // after a user completes a purchase of the package in the grant; however we need an item in the list,
        // even if it is zero, so that PurchasesSincePurchase can determine if that item has existed or not
        UserManager.Instance.RegisterTrackedPurchase( packageName );

        return true;
    }

    public List<Resource> CalculateAllResourcesGranted()
    {
        return m_packageModules.CalculateResourceGrants();
    }

    /// <summary>
    /// Replaces the modules used by every later grant, grant-value, stats and resource query; name,
    /// prices and modifier stay as constructed.
    /// </summary>
    public void OverridePackageModuleList( PackageModuleList packageModules )
    {
        m_packageModules = packageModules;
    }
}
