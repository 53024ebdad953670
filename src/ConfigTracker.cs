/*
 * Shows in a GUIText which source the remote config came from and its version, tinted by source.
 * The text is hidden after the first update until ToggleVisible shows it.
 */
using UnityEngine;

public class ConfigTracker : MonoBehaviour
{
    void Start()
    {
        // Without a GUIText the component disables itself, so the later calls never run through
        // Start.
        if (!GetComponent<GUIText>()) { enabled = false; return; }

        updateText();
        GetComponent<GUIText>().enabled = false;

    }

    public void updateText()
    {
        // Any source not listed here keeps the current material color and still updates the text,
        // for example "Using Config Disk version 12".
        switch (RemoteConfig.CONFIG_LOADED_FROM)
        {
            case "Talvirio":
            case "CompressedWeb":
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
        GetComponent<GUIText>().text = "Using Config " + RemoteConfig.CONFIG_LOADED_FROM + " version " + RemoteConfig.LastLoadedVersion;
    }

    public void setText(string inStr)
    {
        GetComponent<GUIText>().text = inStr;
    }

    public void ToggleVisible(bool visible)
    {
        GetComponent<GUIText>().enabled = visible;
    }
}
