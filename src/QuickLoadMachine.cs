/*
 * Defines a MonoBehaviour component whose Awake method has an empty body.
 */
using UnityEngine;

public class QuickLoadMachine : MonoBehaviour
{
    private void Awake()
    {

    }
}
