/*
 * Removes this object's DeletedComponent at start, except while a saved level is being restored.
 */
using UnityEngine;

[AddComponentMenu("Storage/Tests/Delete Component")]
public class DeleteComponent : MonoBehaviour
{
    void Start()
    {
        if (!LevelSerializer.IsDeserializing)
        {
            Destroy(GetComponent<DeletedComponent>());
        }
    }
}
