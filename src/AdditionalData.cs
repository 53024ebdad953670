/*
 * A ScriptableObject holding one float that starts at a random value in [0, 1) for each new
 * instance.
 */
using System;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;

[AddComponentMenu("Storage/Tests/AdditionalData")]
public class AdditionalData : ScriptableObject
{
    public float value = (float)new System.Random(Guid.NewGuid().GetHashCode()).NextDouble();
}
