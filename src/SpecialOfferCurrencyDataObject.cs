using System;
/// <summary>
/// Purchase data for a special offer; Type is the tag that identifies this kind of module data.
/// </summary>
public class SpecialOfferCurrencyDataObject : ICurrencyDataObject, IModuleDataObject
{
    public const string Type = "SpecialOffer";

    // A string representing crew-coffers or ach currency. 
    public string Currency { get; set; }
    // A sale multiplier used to generate The amount of Currency you with to sell. 
    public float BaseScaleFactor { get; set; }
    //This will override any other discounts. 
    public float DiscountOverride { get; set; }
    public bool IncludeVIP { get; set; }
}
