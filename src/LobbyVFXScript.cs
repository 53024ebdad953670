/*
 * Spawns one instance of flashVFX at a fixed world position when the scene starts, if a prefab is
 * assigned.
 */
using UnityEngine;

public class LobbyVFXScript : MonoBehaviour {

    public GameObject flashVFX;

	// Use this for initialization
	void Start () {

        Vector3 flashPosition = new Vector3(61f, 50f, 586f);
        if (flashVFX != null)
        {
            GameObject flashVFXInstance = (GameObject)Instantiate(flashVFX);
            flashVFXInstance.transform.position = flashPosition;
        }
	}
}
