/*
 * Shows in a GUIText which source the bundle config was loaded from, coloured by that source,
 * along with the config version stored on the current user. Start fills the text once and then
 * hides it, and ToggleVisible shows or hides it later.
 */
using UnityEngine;

public class BundleTracker : MonoBehaviour
{
	void Start()
	{
		GUIText guiText = GetComponent<GUIText>();

		if(!guiText)
		{
			enabled = false;
			return;
		}

		this.updateText();
		guiText.enabled = false;  // disable at startup by default
	}

	public void updateText()
	{
		// A source other than Web, Disk or App leaves the material colour as it was, but the text
		// below is still written.
		switch(PreLobbyLogic.CONFIG_LOADED_FROM)
		{
			case "Web":
				GetComponent<GUIText>().material.color = Color.green;
				break;
			case "Disk":
				GetComponent<GUIText>().material.color = Color.white;
				break;
			case "App":
				GetComponent<GUIText>().material.color = Color.yellow;
				break;
		}
        GetComponent<GUIText>().text = "Using Bundle " + PreLobbyLogic.CONFIG_LOADED_FROM + " version " + (UserManager.Instance.User.LastBundleConfig.ConfigVersion);
	}
	public void setText(string inStr)
	{
		GetComponent<GUIText>().text = inStr;
	}

	public void ToggleVisible(bool visible)
	{
		this.GetComponent<GUIText>().enabled = visible;

	}
}
