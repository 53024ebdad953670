/*
 * Pressing B gives a forward impulse of 10, applied 0.3 world units along X from the object's
 * position, so it also turns.
 */
using UnityEngine;

public class OpenDoor : MonoBehaviour
{
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.B))
            GetComponent<Rigidbody>().AddForceAtPosition(Vector3.forward * 10, transform.position + new Vector3(0.3f, 0, 0.0f), ForceMode.Impulse);
    }
}
