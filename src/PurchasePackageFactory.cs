/*
 * Builds live PurchasePackage objects from three sources: a data object registered by name in
 * PurchaseUtils.PackageDataObjects, a generated "auto_" package copied from the last purchased or
 * cancelled package, or a list of leftover resources. Each data object becomes a module through
 * BuildSwitch. The shared BuildPackage overload then adds VIP points, appends resource grants from
 * any active sale and last active special offer, and works out the undiscounted original price.
 * Amounts depend on the user's VIP tier and on the sale and offer managers at build time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

public static class PurchasePackageFactory
{
    /// <summary>
    /// Keyed on the exact runtime type of each module data object; an unlisted type, including a
    /// subclass of a listed one, is logged and skipped. Only the currency builders use the package
    /// data, to scale by its price.
    /// </summary>
    private static readonly Dictionary<Type, Func<IModuleDataObject, PurchasePackageDataObject, IPackageModule>> BuildSwitch =
        new Dictionary<Type, Func<IModuleDataObject, PurchasePackageDataObject, IPackageModule>> 
        {
            { typeof( ScalingCurrencyDataObject ), (data, packageData) => Build( (ScalingCurrencyDataObject)data, packageData ) },
            { typeof( SaleCurrencyDataObject ), (data, packageData) => Build( (SaleCurrencyDataObject)data, packageData )},
            { typeof( SpecialOfferCurrencyDataObject ), (data, packageData ) => Build( (SpecialOfferCurrencyDataObject)data, packageData )},
            { typeof( FixedCurrencyDataObject ), ( data, packageData ) => Build( (FixedCurrencyDataObject)data ) },
            { typeof( ResourceDataObject ), ( data, packageData ) => Build( (ResourceDataObject)data ) },
            { typeof( PiggyBankDataObject ), ( data, packageData ) => Build( (PiggyBankDataObject)data ) },
            { typeof( ScratcherDataObject ), ( data, packageData ) => Build( (ScratcherDataObject)data ) },
            { typeof( VIPPointDataObject ), ( data, packageData ) => Build( (VIPPointDataObject)data ) }
        };

    /// <summary>
    /// Returns null for a null or empty name and for an unregistered name; any name containing
    /// "auto_" in any case goes to GeneratePackage instead of the registry.
    /// </summary>
    public static PurchasePackage BuildPackage( string name, bool addVIPPoints = true )
    {
        if ( string.IsNullOrEmpty( name ) )
        {
            return null;
        }

        if ( name.ToLower().Contains( "auto_" ) )
        {
            return GeneratePackage( name, addVIPPoints );
        }

        return PurchaseUtils.PackageDataObjects.ContainsKey( name ) ? BuildPackage( PurchaseUtils.PackageDataObjects[ name ], addVIPPoints ) : null;
    }

    private static PurchasePackage GeneratePackage( string name, bool addVIPPoints = true )
    {
        // Only these two exact names, in any case, are generated; any other "auto_" name logs an
        // error and returns null.
        switch ( name.ToLower() )
        {
            case "auto_twiceasnice":
                return BuildTwiceAsNicePackage( name, addVIPPoints );
            case "auto_deluxeabandonment":
                return BuildDeluxeAbandonmentPackage( name, addVIPPoints );
            default:
                Debug.LogError( "Unknown generated package name: " + name );
                return null;
        }
    }

    /// <summary>
    /// Re-offers the last purchased package at its platform id and price, with credits equal to its
    /// Credits grant scaled by the last active offer: 5000 credits and a 0.25 discount give 6250.
    /// Returns null when nothing has been purchased yet.
    /// </summary>
    private static PurchasePackage BuildTwiceAsNicePackage( string name, bool addVIPPoints = true )
    {
        var lastPurchased = PlatformConstants.PurchaseManager.LastPurchasedPackage;

        if ( lastPurchased == null ) { return null; }

        string platformId = lastPurchased.PlatformId;
        int price = lastPurchased.Price;
        var creditGrant = (float)lastPurchased.GetGrantValue( "Credits" );
        var module = SpecialOfferScaling( "Credits", creditGrant, creditGrant );

        return BuildPackage( name, platformId, price, new List<IPackageModule> { module }, addVIPPoints,
                            PurchasePackage.PackageModifier.SpecialOffer );
    }

    /// <summary>
    /// Same as BuildTwiceAsNicePackage but based on the last cancelled package, so it returns null
    /// when no purchase has been cancelled.
    /// </summary>
    private static PurchasePackage BuildDeluxeAbandonmentPackage( string name, bool addVIPPoints = true )
    {
        var lastCanceled = PlatformConstants.PurchaseManager.LastCancelledPackage;

        if ( lastCanceled == null ) { return null; }

        var platformId = lastCanceled.PlatformId;
        var price = lastCanceled.Price;
        float creditGrant = (float)lastCanceled.GetGrantValue( "Credits" );
        var module = SpecialOfferScaling( "Credits", creditGrant, creditGrant );

        return BuildPackage( name, platformId, price, new List<IPackageModule> { module }, addVIPPoints,
                     PurchasePackage.PackageModifier.SpecialOffer );
    }

    /// <summary>
    /// Sorts resources into modules: Credits become a currency module with equal final and base
    /// amounts, VIPPoints a VIP module, PiggyBank a piggy bank module, and the rest one
    /// ResourceModule. Skipping the shared overload means no VIP points or sale and offer grants
    /// are added. The float price is truncated to whole cents and also used as original price.
    /// </summary>
    public static PurchasePackage BuildLeftOverPackage( string name, string platformId, float price, List<Resource> resourceGrants )
    {
        var resources = new List<Resource>();
        var modules = new List<IPackageModule>();

        foreach ( var r in resourceGrants )
        {
            switch ( r.Name )
            {
                case "Credits":
                    modules.Add( new CurrencyModule( "Credits", (float)r.Count, (float)r.Count, true ) );
                    break;
                case "VIPPoints":
                    modules.Add( new VIPModule( (int)r.Count ) );
                    break;
                case "PiggyBank":
                    modules.Add( new PiggyBankModule() );
                    break;
                default:
                    resources.Add( r );
                    break;
            }
        }

        if ( resources.Count > 0 )
        {
            modules.Add( new ResourceModule( resources ) );
        }

        return new PurchasePackage( name, platformId, (int)price, (int)price, new PackageModuleList( modules ), PurchasePackage.PackageModifier.None );
    }

    public static PurchasePackage BuildPackage( PurchasePackageDataObject data, bool addVIPPoints = true )
    {
        var modules = new List<IPackageModule>();

        // Modules are built in the data object's order, each by the builder for its exact type.
        foreach ( var module in data.Modules )
        {
            var moduleType = module.GetType();

            if ( !BuildSwitch.ContainsKey( moduleType ) )
            {
                Debug.LogError( "Unkown package module type: " + moduleType );
                continue;
            }

            modules.Add( BuildSwitch[ moduleType ]( module, data ) );
        }

        return BuildPackage( data.Name, data.PlatformId, data.Price, modules, addVIPPoints, data.Modifier );
    }

    /// <summary>
    /// Mutates the modules list it is given. Sale and offer resource grants are added whenever a
    /// sale or offer is active, regardless of modifier, and both when both are active; the modifier
    /// only decides which discount drives originalPrice.
    /// </summary>
    public static PurchasePackage BuildPackage( string name, string platformId, int price, List<IPackageModule> modules,
        bool addVIPPoints = true, PurchasePackage.PackageModifier modifier = PurchasePackage.PackageModifier.None )
    {
        if ( addVIPPoints )
        {
            // A VIP module already present, e.g. from a VIPPoints entry, is kept and no
            // price-scaled one is added.
            if ( !modules.Exists( m => m is VIPModule ) ) // Prevent duplicates
            {
                modules.Add( new VIPModule( PurchaseUtils.ScaleVIP( price ) ) );
            }
        }

        var grantModuleData = new List<IModuleDataObject>();

        // Add Sale resource grant modules if we have a sale
        if ( SaleManager.Instance.ActiveSale != null )
        {
            grantModuleData.AddRange( SaleManager.Instance.ActiveSale.ResourceGrantModules );
        }

        if ( SpecialOfferManager.Instance.LastActiveOffer != null )
        {
            grantModuleData.AddRange( SpecialOfferManager.Instance.LastActiveOffer.ResourceGrantModules );
        }

        foreach (var dataObject in grantModuleData)
        {
            // Each grant module data object is cast to ResourceDataObject.
            modules.Add( Build( dataObject as ResourceDataObject ) );    
        }
        
        var moduleList = new PackageModuleList( modules );

        // Calculate original price (price without sale/specialoffer discounts)
        var originalPrice = price;

        // For Sale with an active sale, or SpecialOffer with a last active offer, originalPrice is
        // inflated by that discount: price 999 with discount 0.5 becomes 1499. Otherwise it stays
        // equal to price.
        switch ( modifier )
        {
            case PurchasePackage.PackageModifier.Sale:
                if ( SaleManager.Instance.ActiveSale != null )
                {
                    originalPrice = PurchaseUtils.CalculateOriginalPrice( price, SaleManager.Instance.ActiveSale.PercentageDiscount );
                }
                break;
            case PurchasePackage.PackageModifier.SpecialOffer:
                if ( SpecialOfferManager.Instance.LastActiveOffer != null )
                {
                    originalPrice = PurchaseUtils.CalculateOriginalPrice( price, SpecialOfferManager.Instance.LastActiveOffer.PercentageDiscount );
                }
                break;
        }

        return new PurchasePackage( name, platformId, price, originalPrice, moduleList, modifier );
    }

    /// <summary>
    /// baseQty is the quantity without VIP scaling and finalQty the one with it when IncludeVIP is
    /// set, both derived from the package price.
    /// </summary>
    private static IPackageModule Build( ScalingCurrencyDataObject module, PurchasePackageDataObject packageData )
    {
        var baseQty = PurchaseUtils.CalculateCurrencyQuantity( module.Currency, packageData.Price, module.BaseScaleFactor, false );
        var finalQty = PurchaseUtils.CalculateCurrencyQuantity( module.Currency, packageData.Price, module.BaseScaleFactor, module.IncludeVIP );

        return new CurrencyModule( module.Currency, finalQty, baseQty, true );
    }

    private static IPackageModule Build( SaleCurrencyDataObject module, PurchasePackageDataObject packageData )
    {
        var baseQty = PurchaseUtils.CalculateCurrencyQuantity( module.Currency, packageData.Price, module.BaseScaleFactor, false );
        // VIP scaling applies if the module asks for it or the active sale adds to VIP.
        var finalQty = PurchaseUtils.CalculateCurrencyQuantity( module.Currency, packageData.Price, module.BaseScaleFactor, 
                                                                module.IncludeVIP || ( SaleManager.Instance.ActiveSale != null && SaleManager.Instance.ActiveSale.AddsToVIP ) );

        if ( SaleManager.Instance.ActiveSale != null )
        {
            // 4990 credits with a 0.2 discount give finalQty 5988; baseQty keeps the undiscounted
            // amount.
            finalQty *= 1f + SaleManager.Instance.ActiveSale.PercentageDiscount;
        }

        return new CurrencyModule( module.Currency, finalQty, baseQty, true );
    }

    private static IPackageModule Build( SpecialOfferCurrencyDataObject module, PurchasePackageDataObject packageData )
    {
        var baseQty = PurchaseUtils.CalculateCurrencyQuantity( module.Currency, packageData.Price, module.BaseScaleFactor, false );
        var finalQty = PurchaseUtils.CalculateCurrencyQuantity( module.Currency, packageData.Price, module.BaseScaleFactor, module.IncludeVIP );

        return SpecialOfferScaling( module.Currency, finalQty, baseQty );
    }

    /// <summary>
    /// Only amount is scaled; baseValue passes through, so the module keeps the pre-offer quantity
    /// as its base.
    /// </summary>
    private static IPackageModule SpecialOfferScaling( string currency, float amount, float baseValue )
    {
        if ( SpecialOfferManager.Instance.LastActiveOffer != null )
        {
            amount *= 1f + SpecialOfferManager.Instance.LastActiveOffer.PercentageDiscount;
        }

        return new CurrencyModule( currency, amount, baseValue, true );
    }

    /// <summary>
    /// Fixed amounts ignore price; with VIP the amount rises by the tier's credit bonus, e.g. 1000
    /// with a 0.1 bonus gives 1100, while the base stays 1000.
    /// </summary>
    private static IPackageModule Build( FixedCurrencyDataObject module )
    {
        var amount = module.Amount;

        if ( module.IncludeVIP )
        {
            var vipTier = VIPUserEx.GetVIPTierConfig( UserManager.Instance.User );
            amount *= 1f + vipTier.CreditBonusPercent;
        }

        return new CurrencyModule( module.Currency, amount, module.Amount, true );
    }

    private static IPackageModule Build( ResourceDataObject module )
    {
        return new ResourceModule( module.Resources );
    }

    private static IPackageModule Build( PiggyBankDataObject module )
    {
        return new PiggyBankModule();
    }

    private static IPackageModule Build( ScratcherDataObject module )
    {
        return new ScratcherModule( module );
    }

    private static IPackageModule Build( VIPPointDataObject module )
    {
        // Amount is truncated toward zero, so 2.9 becomes 2 points.
        return new VIPModule( (int)module.Amount );
    }
}
