using UnityEngine;

/// <summary>
/// Only hides an attached GUIText on start. Without one it does nothing.
/// </summary>
public class MachineNamingTracker : MonoBehaviour {
	GUIText UIText;
	// Use this for initialization
	void Start () {
		if (!GetComponent<GUIText>()) {
			return;
		}
		UIText = GetComponent<GUIText>();
		UIText.enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
	}
}
