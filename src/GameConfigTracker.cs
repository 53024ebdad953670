using Engine;
using UnityEngine;

/// <summary>
/// A hidden debug label telling which game config version is used, with notes on newer ones found.
/// </summary>
public class GameConfigTracker : MonoBehaviour
{
    private string extraInfo = string.Empty;

    void Start()
    {
        GUIText guiText = GetComponent<GUIText>();
        // Without a GUIText the tracker switches itself off.
        if (!guiText)
        {
            enabled = false;
            return;
        }
        updateText();
        guiText.enabled = false;
    }

    public void updateText()
    {
        GUIText guiText = GetComponent<GUIText>();
        if (guiText)
        {
            guiText.text = "Using Game Config version " + GameConfig.GAME_CONFIG_VERSION + extraInfo;
        }
    }

    /// <summary>
    /// Adds a line under the version.
    /// </summary>
    public void addExtraInfo(string info)
    {
        extraInfo += "\n" + info;
        updateText();
    }
}
