using UnityEngine;

/// <summary>
/// Builds a generic machine from its MachineData.
/// </summary>
public class GenericMachineBuilder : MonoBehaviour
{
    public GenericMachineData MachineData;
}
