using System;
using UnityEngine;

public class ChangeColor : MonoBehaviour
{
    // This can be used to serialize a variety of things but all you need to 
    // know is whether your given type can be deserialized. This makes the list
    // of support types slightly shorter!
    [SerializeThis]
    private Color color;

    /// <summary>
    /// The private color is marked to be saved, so a restore brings it back.
    /// </summary>
    void Start()
    {
        // pick a random initial color
        color.r = UnityEngine.Random.value;
        color.g = UnityEngine.Random.value;
        color.b = UnityEngine.Random.value;
        color.a = 1.0f;
    }

    void Update()
    {
        // Each channel grows by up to 0.01 per frame; nothing here caps it at 1.
        color.r += UnityEngine.Random.value / 100.0f;
        color.g += UnityEngine.Random.value / 100.0f;
        color.b += UnityEngine.Random.value / 100.0f;

        GetComponent<Renderer>().material.color = color;
    }
}
