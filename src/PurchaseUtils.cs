/*
 * Shared pricing math plus two static registries: per-currency rounding data and named package
 * data objects. Currency quantities scale with price in dollars, a base scale factor and
 * optionally the user's VIP credit bonus; original prices round to whole dollars minus one cent;
 * grants round more coarsely as they grow.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PurchaseUtils
{
    public struct RoundingData
    {
        public RoundingData( float baseCreditsPerDollar, float roundCreditsFactor ) : this()
        {
            BaseCreditsPerDollar = baseCreditsPerDollar;
            RoundCreditsFactor = roundCreditsFactor;
        }

        public float BaseCreditsPerDollar { get; private set; }
        public float RoundCreditsFactor { get; private set; }
    }

    /// <summary>
    /// Keyed by currency name; a missing currency gives 0 from CalculateCurrencyQuantity and an
    /// unchanged amount from RoundCurrencyGrant.
    /// </summary>
    public static readonly Dictionary<string, RoundingData> CurrencyRoundingData = new Dictionary<string, RoundingData>();

    public static readonly Dictionary<string, PurchasePackageDataObject> PackageDataObjects = new Dictionary<string, PurchasePackageDataObject>();

    /// <summary>
    /// Price in cents is rounded to whole dollars first, so 999 gives 10 dollars times
    /// PointsEarnedPerDollar.
    /// </summary>
    public static int ScaleVIP( int price )
    {
        VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();

        return Mathf.RoundToInt(price / 100f) * vipConfig.PointsEarnedPerDollar;
    }

    /// <summary>
    /// Throws for an unregistered currency. 5000 credits at 1000 per dollar give 5 dollars, then
    /// 4.99, then 499 cents.
    /// </summary>
    public static int CalculateOriginalPrice( string currencyName, float credits )
    {
        return (int)((Mathf.Round(credits / CurrencyRoundingData[currencyName].BaseCreditsPerDollar) - .01f) * 100);
    }

    public static int CalculateOriginalPrice( int price, float discount )
    {
        // 999 cents with discount 0.5: 14.985 rounds to 15, then 14.99, then 1499.
        return (int)((Mathf.Round(price / 100f * (1 + discount)) - .01f) * 100);
    }

    public static float CalculateCurrencyQuantity( string currency, float price, float baseScaleFactor, bool addVipScaling )
    {
        if ( !CurrencyRoundingData.ContainsKey( currency ) ) { return 0f; }

        // 1000 credits per dollar, price 499 and scale factor 0.2 give 1000 × 4.99 × 1.2 = 5988.
        float amount = CurrencyRoundingData[ currency ].BaseCreditsPerDollar * ( price / 100f ) * ( 1f + baseScaleFactor );

        if ( !addVipScaling ) { return amount; }
        
        var vipTier = VIPUserEx.GetVIPTierConfig( UserManager.Instance.User );
        return amount * ( 1f + vipTier.CreditBonusPercent );
    }

    public static float RoundCurrencyGrant( string currency, float grantAmount )
    {
        if ( !CurrencyRoundingData.ContainsKey( currency ) ) { return grantAmount; }

        var data = CurrencyRoundingData[currency];

        // With RoundCreditsFactor 10, grants above 5000 round to a multiple of 50, e.g. 7321.4
        // gives 7300; above 50 to a multiple of 10; otherwise to the nearest whole number.
        if ( grantAmount > ( 500f * data.RoundCreditsFactor ) )
        {
            return Mathf.Round( Mathf.Ceil( grantAmount ) / ( 5f * data.RoundCreditsFactor ) ) * ( 5f * data.RoundCreditsFactor );
        }

        if ( ( grantAmount > ( 5f * data.RoundCreditsFactor ) ) )
        {
            return Mathf.Round(Mathf.Ceil(grantAmount) / data.RoundCreditsFactor) * data.RoundCreditsFactor;
        }
        else
        {
            return Mathf.Round(grantAmount);
        }
    }

    /// <summary>
    /// Returns "$xx" if showCents is false, returns "$xx.00" if showCents is true
    /// </summary>
    /// <returns>The price format.</returns>
    /// <param name="packageCost">Package cost.</param>
    /// <param name="showCents">If set to <c>true</c> show cents.</param>
    public static string SimplePriceFormat( float packageCost, bool showCents = true )
    {
        if ( showCents )
        {
            // Formatting uses the current culture, so the decimal separator can be other than a
            // dot.
            return "$" + string.Format( "{0:0.00}", ( packageCost / 100f ) );
        }
        else
        {
            float priceTemp = Mathf.Round( packageCost / 100f );
            return "$" + priceTemp;
        }
    }
}
