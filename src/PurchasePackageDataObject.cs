/*
 * Turns one raw config dictionary into a package description: name, prefixed platform id, price in
 * cents, a modifier and a list of module data objects that PurchasePackageFactory later turns into
 * live modules. Two config shapes are read. A "module" Type hands the build to ParseModularConfig,
 * which reads a Modules list of typed entries; every other Type is a legacy shape that gets one
 * Credits currency module chosen by the modifier, plus an optional piggy bank and resource grant.
 * Problems with Type are logged, not thrown, and leave the modifier at None.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class PurchasePackageDataObject
{
    /// <summary>
    /// Name, PlatformId and Price are read by indexer and are expected in every config.
    /// </summary>
    public PurchasePackageDataObject( IDictionary<string, object> config )
    {
        Name = config["Name"] as string;
        var platformId = config["PlatformId"] as string;
        // Ids lacking APP_PREFIX at the start get it plus an underscore, so with a prefix P an id
        // "gold" becomes "P_gold" while "P_gold" is kept as is.
        if ( !platformId.StartsWith( PlatformConstants.APP_PREFIX ) )
        {
            PlatformId = PlatformConstants.APP_PREFIX + "_" + platformId;
        }
        else
        {
            PlatformId = platformId;
        }

        // Price is in cents, like PurchasePackage.Price.
        Price = Convert.ToInt32( config["Price"] );

        // Created before the Type switch because the modular branch fills it and returns early.
        Modules = new List<IModuleDataObject>();

        var type = config["Type"] as string;

        if ( type != null )
        {
            // Matching ignores case, so "Sale" and "SALE" both select Sale; "credit" and
            // "resource" both mean no modifier.
            switch ( type.ToLower() )
            {
                case "credit":
                    Modifier = PurchasePackage.PackageModifier.None;
                    break;
                case "sale":
                    Modifier = PurchasePackage.PackageModifier.Sale;
                    break;
                case "specialoffer":
                    Modifier = PurchasePackage.PackageModifier.SpecialOffer;
                    break;
                case "resource":
                    Modifier = PurchasePackage.PackageModifier.None;
                    break;
                case "module":
                    ParseModularConfig( config );
                    // Skips every legacy step below, including the Credits module and the
                    // IncludePiggyBank and ResourceGrant keys.
                    return; // Standard modules have self contained config
                default:
                    // An unknown or missing Type leaves Modifier at its default, None, and the
                    // package is still built as a plain credit package.
                    Debug.LogError( "Unrecognized purchase package type: " + type );
                    break;
            }
        }
        else
        {
            Debug.LogError( "Package " + Name + " does not contain a type specifier!" );
        }

        ICurrencyDataObject currencyDo;

        // Plain packages get VIP credit scaling; Sale and SpecialOffer currency modules are built
        // without it, and their extra credits come from the active sale or offer at build time.
        switch ( Modifier )
        {
            case PurchasePackage.PackageModifier.None:
                currencyDo = new ScalingCurrencyDataObject { Currency = "Credits", IncludeVIP = true };
                break;
            case PurchasePackage.PackageModifier.Sale:
                currencyDo = new SaleCurrencyDataObject { Currency = "Credits", IncludeVIP = false };
                break;
            case PurchasePackage.PackageModifier.SpecialOffer:
                currencyDo = new SpecialOfferCurrencyDataObject { Currency = "Credits", IncludeVIP = false };
                break;
            default:
                // Unreachable with the three enum members that can be set above.
                throw new ArgumentOutOfRangeException();
        }

        // A missing BaseScaleFactor means 0, i.e. no extra over the base credits per dollar.
        currencyDo.BaseScaleFactor = config.ContainsKey( "BaseScaleFactor" ) ? Convert.ToSingle( config["BaseScaleFactor"] ) : 0f;
        Modules.Add( (IModuleDataObject)currencyDo );

        if ( config.ContainsKey( "IncludePiggyBank" ) && Convert.ToBoolean( config["IncludePiggyBank"] ) )
        {
            // A piggy bank here later makes PurchasePackage.AppliesSale return false.
            Modules.Add( new PiggyBankDataObject() );
        }

        // General resource grant
        if ( config.ContainsKey( "ResourceGrant" ) )
        {
            var resourceGrants = new List<Resource>();
            // Expected as a list of dictionaries each with Name and Count; entries of another
            // shape are skipped.
            var resources = config["ResourceGrant"] as List<object>;

            foreach ( var resourceConfig in resources )
            {
                var r = resourceConfig as Dictionary<string, object>;
                if( r == null ) { continue; }

                var resource = new Resource
                    {
                        Name = r["Name"] as string,
                        Count = Convert.ToInt64( r["Count"] ) // default value in mission template files is int64
                    };

                resourceGrants.Add( resource );
            }

            // An empty or fully skipped list adds no module.
            if ( resourceGrants.Count > 0 )
            {
                Modules.Add( new ResourceDataObject { Resources = resourceGrants } );
            }
        }
    }

    public PurchasePackage.PackageModifier Modifier { get; private set; }

    public string Name { get; private set; }

    public string PlatformId { get; private set; }

    public int Price { get; private set; }

    public List<IModuleDataObject> Modules { get; private set; }

    /// <summary>
    /// Entry types match case-sensitively, and entries lacking Type, of another shape or with an
    /// unknown Type are dropped without a log. Modifier changes only for Sale and SpecialOffer
    /// entries and the last such entry wins, so a modular package with only Currency entries stays
    /// None.
    /// </summary>
    private void ParseModularConfig( IDictionary<string, object> config )
    {
        var moduleConfigs = config.ContainsKey( "Modules" ) ? config["Modules"] as List<object> : null;

        if( moduleConfigs == null ) { return; }

        foreach ( var c in moduleConfigs )
        {
            var moduleConfig = c as Dictionary<string,object>;

            if( moduleConfig == null || !moduleConfig.ContainsKey( "Type" ) ){ continue; }

            switch ( moduleConfig["Type"] as string )
            {
                case "Currency":
                    var currency = moduleConfig["Currency"] as string;
                    var baseScaleFactor = moduleConfig.ContainsKey("BaseScaleFactor") ? Convert.ToSingle(moduleConfig["BaseScaleFactor"]) : 0f;
                    // IncludeVIP defaults to true for Currency entries but to false for Sale,
                    // SpecialOffer and FixedCurrency entries below.
                    bool addVip = !moduleConfig.ContainsKey( "IncludeVIP" ) || Convert.ToBoolean( moduleConfig["IncludeVIP"] );
                    Modules.Add( new ScalingCurrencyDataObject{ Currency = currency, BaseScaleFactor = baseScaleFactor, IncludeVIP = addVip} );
                    break;
                case "Sale":
                    Modifier = PurchasePackage.PackageModifier.Sale;
                    // currency, baseScaleFactor, addVip and amount share one switch scope, so
                    // later cases assign variables declared in earlier cases.
                    currency = moduleConfig["Currency"] as string;
                    baseScaleFactor = moduleConfig.ContainsKey("BaseScaleFactor") ? Convert.ToSingle(moduleConfig["BaseScaleFactor"]) : 0f;
                    addVip = moduleConfig.ContainsKey( "IncludeVIP" ) && Convert.ToBoolean( moduleConfig["IncludeVIP"] );
                    var discountOverride = moduleConfig.ContainsKey( "DiscountOverride" ) ? Convert.ToSingle( moduleConfig["DiscountOverride"] ) : 0f;
                    Modules.Add( new SaleCurrencyDataObject { Currency = currency, BaseScaleFactor = baseScaleFactor, IncludeVIP = addVip, DiscountOverride = discountOverride } );
                    break;
                case "SpecialOffer":
                    Modifier = PurchasePackage.PackageModifier.SpecialOffer;
                    currency = moduleConfig["Currency"] as string;
                    baseScaleFactor = moduleConfig.ContainsKey("BaseScaleFactor") ? Convert.ToSingle(moduleConfig["BaseScaleFactor"]) : 0f;
                    addVip = moduleConfig.ContainsKey( "IncludeVIP" ) && Convert.ToBoolean( moduleConfig["IncludeVIP"] );
                    discountOverride = moduleConfig.ContainsKey( "DiscountOverride" ) ? Convert.ToSingle( moduleConfig["DiscountOverride"] ) : 0f;
                    Modules.Add( new SpecialOfferCurrencyDataObject { Currency = currency, BaseScaleFactor = baseScaleFactor, IncludeVIP = addVip, DiscountOverride = discountOverride } );
                    break;
                case "FixedCurrency":
                    currency = moduleConfig["Currency"] as string;
                    // Amount is an absolute quantity, not scaled by price; missing means 0.
                    var amount = moduleConfig.ContainsKey("Amount") ? Convert.ToSingle(moduleConfig["Amount"]) : 0f;
                    addVip = moduleConfig.ContainsKey( "IncludeVIP" ) && Convert.ToBoolean( moduleConfig["IncludeVIP"] );
                    Modules.Add( new FixedCurrencyDataObject { Currency = currency, Amount = amount, IncludeVIP = addVip } );
                    break;
                case "Resource":
                    var resources = new List<Resource>();
                    // A Resource entry must carry a Resources list; non-dictionary records are
                    // skipped and an empty result adds no module.
                    var resourceRecords = moduleConfig["Resources"] as List<object>;

                    foreach ( var resourceConfig in resourceRecords )
                    {
                        var r = resourceConfig as Dictionary<string, object>;
                        if ( r == null )
                        {
                            continue;
                        }

                        var resource = new Resource
                            {
                                Name = r["Name"] as string,
                                Count = Convert.ToInt64( r["Count"] ) // default value in mission template files is int64
                            };

                        resources.Add(resource);
                    }

                    if ( resources.Count > 0 )
                    {
                        Modules.Add( new ResourceDataObject { Resources = resources } );
                    }
                    break;
                case "PiggyBank":
                    Modules.Add( new PiggyBankDataObject() );
                    break;
                case "Scratcher":
                    // Quantity is required for Scratcher entries.
                    Modules.Add( new ScratcherDataObject { Quantity = Convert.ToInt32( moduleConfig["Quantity"] ) } );
                    break;
                case "VIPPoints":
                    // Read as a float here and truncated to whole points when the factory builds
                    // the VIP module.
                    amount = moduleConfig.ContainsKey( "Amount" ) ? Convert.ToSingle( moduleConfig["Amount"] ) : 0f;
                    Modules.Add( new VIPPointDataObject { Amount = amount } );
                    break;
            }
        }
    }
}
