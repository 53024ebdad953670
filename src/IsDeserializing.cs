using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Sometimes you don't want certain behaviour to occur when deserializing - there are a few
/// methods and properties you can use to help with this.
/// </summary>
public class IsDeserializing : MonoBehaviour
{
    /// <summary>
    /// Awake is called long before the scene has been restored so bear this in mind when writing
    /// Awake functions.
    /// </summary>
    void Awake()
    {
    }

    /// <summary>
    /// Start runs after the restore, so IsDeserializing can be checked here.
    /// </summary>
    void Start()
    {
    }

    void Update()
    {
    }
}
