using System;
using UnityEngine;

public class CreateTexture : MonoBehaviour
{
    /// <summary>
    /// This could be useful to serialize and deserialize procedurally generated textures,
    /// but an external reference is used here.
    /// </summary>
    [SerializeThis]
    private Texture2D texture;

    /// <summary>
    /// This is serialized, but requires a separate KeepAReference
    /// component used to prevent being stripped out of a build.
    /// </summary>
    public Texture2D referenceTexture;

    void Start()
    {
        if (LevelSerializer.IsDeserializing)
        {
            return;
        }

        // A shared material would affect every object using it, so each one gets its own.
        var shader = Shader.Find("Transparent/Diffuse");
        var material = new Material(shader);
        // About 80% of objects get a generated 2x2 texture; the rest share the referenced one.
        if (UnityEngine.Random.value < 0.8f)
        {
            texture = new Texture2D(2, 2);
            var colour = new Color(UnityEngine.Random.value,
                UnityEngine.Random.value,
                UnityEngine.Random.value,
                1.0f);
            var colour2 = new Color(UnityEngine.Random.value,
                UnityEngine.Random.value,
                UnityEngine.Random.value,
                1.0f);
            // Opposite corners share a colour, giving a two-colour checker.
            texture.SetPixel(0, 0, colour);
            texture.SetPixel(0, 1, colour2);
            texture.SetPixel(1, 1, colour);
            texture.SetPixel(1, 0, colour2);
            // The pixels are not uploaded to the texture until Apply is called.
            texture.Apply();
        }
        else
        {
            texture = referenceTexture;
        }
        material.mainTexture = texture;
        GetComponent<Renderer>().material = material;
    }
}
