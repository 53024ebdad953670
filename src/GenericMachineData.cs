using System;
using UnityEngine;

/// <summary>
/// The data a generic machine is built from; UISpriteCollectionData holds the art of its bottom
/// UI.
/// </summary>
public class GenericMachineData : MonoBehaviour
{
    public tk2dSpriteCollectionData UISpriteCollectionData;

    /// <summary>
    /// The data of a secondary machine of a generic machine.
    /// </summary>
    [Serializable]
    public class MachineDataObj
    {
    }
}
