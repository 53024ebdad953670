/*
 * On a fresh load, renames the object to a random number from 0 to 99999.
 */
using System;
using UnityEngine;

public class RenameObject : MonoBehaviour
{
    void Start()
    {
        if (!LevelSerializer.IsDeserializing)
        {
            name = UnityEngine.Random.Range(0, 100000).ToString();
        }
    }
}
