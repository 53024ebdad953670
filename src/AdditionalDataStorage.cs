/*
 * Gives the component a fresh AdditionalData instance at start when none is assigned, unless a
 * level is being restored.
 */
using UnityEngine;

[AddComponentMenu("Storage/Tests/Additional Data Storage")]
public class AdditionalDataStorage : MonoBehaviour
{
    public AdditionalData data;

    // Use this for initialization
    void Start()
    {
        // Returning here leaves a restored reference untouched.
        if (LevelSerializer.IsDeserializing)
        {
            return;
        }

        if (data == null)
        {
            data = ScriptableObject.CreateInstance<AdditionalData>();
        }
    }
}
