/*
 * Config for a currency grant boosted by an active sale's discount at build time.
 */
using System;

public class SaleCurrencyDataObject : ICurrencyDataObject, IModuleDataObject
{
    public const string Type = "Sale";

    public string Currency { get; set; }

    public float BaseScaleFactor { get; set; }

    public float DiscountOverride { get; set; }

    public bool IncludeVIP { get; set; }
}
