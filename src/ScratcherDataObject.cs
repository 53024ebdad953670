/*
 * Config whose Quantity goes, with this object, to a ScratcherModule.
 */
using System;

public class ScratcherDataObject : IModuleDataObject
{
    public const string Type = "Scratcher";

    public int Quantity { get; set; }
}
