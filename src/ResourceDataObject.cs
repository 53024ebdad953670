/*
 * Holds the resource list the factory wraps in a ResourceModule.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class ResourceDataObject : IModuleDataObject
{
    public const string Type = "Resource";

    public List<Resource> Resources { get; set; }
}
