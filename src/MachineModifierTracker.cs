/*
 * Shows the MachineModifierManager config source and version in a GUIText, tinted by source: Web
 * green, Disk white, App yellow. Any other source, such as CompressedWeb, keeps the current color.
 */
using UnityEngine;

public class MachineModifierTracker : MonoBehaviour {
	// Use this for initialization
	void Start () {
		// Without a GUIText the behaviour disables itself. Otherwise the text is filled in but
		// stays hidden until ToggleVisible shows it.
		if (!GetComponent<GUIText>()) {
			enabled = false;
			return;
		}
		
		updateText();
		GetComponent<GUIText>().enabled = false;
	}
	
	public void updateText() {
		switch (MachineModifierManager.CONFIG_LOADED_FROM) {
		case "Web":
			GetComponent<GUIText>().material.color = Color.green;
			break;
		case "Disk":
			GetComponent<GUIText>().material.color = Color.white;
			break;
		case "App":
			GetComponent<GUIText>().material.color = Color.yellow;
			break;
		default:
			break;
		}
		GetComponent<GUIText>().text = "Using MachineModifiers " + MachineModifierManager.CONFIG_LOADED_FROM + " version " + MachineModifierManager.CONFIG_VERSION;
	}
	
	public void setText(string inStr) {
		GetComponent<GUIText>().text = inStr;
	}
	
	public void ToggleVisible(bool visible) {
		GetComponent<GUIText>().enabled = visible;
	}
}
