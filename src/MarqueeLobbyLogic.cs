using UnityEngine;

public class MarqueeLobbyLogic : MonoBehaviour
{
	public tk2dUIItem MarqueeButton;

	// stash a reference to UILogic
	private UILogic m_ui;
	// Use this for initialization
	void Start ()
	{
		m_ui = FindObjectOfType<UILogic>();
		MarqueeButton.OnClick += MarqueeButton_OnClick;
	}

	private void MarqueeButton_OnClick()
	{
		// The false argument is passed to the dialog manager for every marquee dialog.
		var dialog = m_ui.DialogManager.CreateAndQueueDialog<MarqueeDialog>("MarqueeDialog", false, "DialogPrefabs/");
		dialog.Init("main lobby");
	}
}
