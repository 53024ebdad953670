/*
 * Spins the attached Rigidbody once, on the first physics step, with a random angular velocity of
 * magnitude up to 10.
 */
using System;
using UnityEngine;

public class AddSomeForce : MonoBehaviour
{
    bool done = false;
    public Transform aChild;

    void Awake()
    {
        // Index 0 is this object's own Transform, so at least one child Transform must exist or
        // this throws.
        aChild = GetComponentsInChildren<Transform>()[1];
    }

    void FixedUpdate()
    {
        if (done)
        {
            return;
        }

        done = true;

        GetComponent<Rigidbody>().angularVelocity = UnityEngine.Random.insideUnitSphere * 10.0f;
    }
}
