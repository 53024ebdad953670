/*
 * Holds a GameObject and a CreateTexture reference in public fields, with no behaviour.
 */
using UnityEngine;

[AddComponentMenu("Storage/Tests/KeepAReference")]
public class KeepAReference : MonoBehaviour
{
    public GameObject reference;
    public CreateTexture createTextureTest;
}
