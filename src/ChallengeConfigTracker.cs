/*
 * Shows in a GUIText where the cross-version challenge config was loaded from and its version,
 * coloured by that source. An Override source gets a fixed magenta message instead. Start fills
 * the text once and hides it until ToggleVisible turns it on.
 */
using UnityEngine;

public class ChallengeConfigTracker : MonoBehaviour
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
		if(ChallengeManager.CROSS_VERSION_CONFIG_LOADED_FROM == "Override")
		{
			GetComponent<GUIText>().material.color = Color.magenta;
			GetComponent<GUIText>().text = "Using Override Challenge Config from Config.txt";
		}
		else
		{
			// Sources other than Web, Disk or App keep the previous colour.
			switch (ChallengeManager.CROSS_VERSION_CONFIG_LOADED_FROM)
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
            GetComponent<GUIText>().text = "Using Challenge Config " + ChallengeManager.CROSS_VERSION_CONFIG_LOADED_FROM + " version " + (ChallengeManager.CROSS_VERSION_CONFIG_VERSION);
		}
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
