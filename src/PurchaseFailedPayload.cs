using System;

/// <summary>
/// The failed purchase that a support e-mail reports.
/// </summary>
public class PurchaseFailedPayload
{
    public string PackageName { get; set; }
    public DateTime PurchaseTime { get; set; }
    public string TimeZone { get; set; }
}
