using System;
/// <summary>
/// Module data tagged "VIPPoints"; Amount is a float, while VIPModule takes an int.
/// </summary>
public class VIPPointDataObject : IModuleDataObject
{
    public const string Type = "VIPPoints";

    // Float representing the VIP points carried by this object.
    public float Amount { get; set; }
}
