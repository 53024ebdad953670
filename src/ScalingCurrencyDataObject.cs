/*
 * Config for a currency grant scaled by price, optionally with VIP bonus.
 */
using System;

public class ScalingCurrencyDataObject : ICurrencyDataObject, IModuleDataObject
{
    public const string Type = "Currency";

    public string Currency { get; set; }

    public float BaseScaleFactor { get; set; }

    public bool IncludeVIP { get; set; }
}
