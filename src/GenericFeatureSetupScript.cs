using UnityEngine;

/// <summary>
/// Sets up one feature of a secondary machine of a generic machine; listed per secondary machine
/// in SimpleMachineRoot.
/// </summary>
public class GenericFeatureSetupScript : MonoBehaviour
{
}
