using UnityEngine;

/// <summary>
/// This requires a reference to be serializable.
/// This is serializable, but requires a separate KeepAReference
/// component used to prevent being stripped out of a build.
/// </summary>
public class ArrayOfPrefabs : MonoBehaviour
{
    public GUIStyle style;

    /// <summary>
    /// both of these are defined in an external recovery scene
    /// </summary>
    public Transform[] prefabs;
    public TextAsset aTextAsset;

    void Start()
    {
        // Skipped on restore so the saved style is not overwritten.
        if (LevelSerializer.IsDeserializing)
        {
            return;
        }
        style.normal.textColor = Color.red;
    }

    void OnGUI()
    {
        // A flexible space expands to fill the avaialbe space
        GUILayout.FlexibleSpace();

        // The flexible spaces on both sides centre the label in the available area.
        GUILayout.Label("Hello", style);

        GUILayout.FlexibleSpace();
    }
}
