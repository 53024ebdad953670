/*
 * Shows a network problem notice. Its OK button raises OnClose for listeners and then closes the
 * dialog.
 */
using UnityEngine;
using System;

public class NetworkIssuesDialog : DialogView
{
	public event Action OnClose;

	public tk2dUIItem OKButton;

	// Use this for initialization
	void Start()
	{
		OKButton.OnClick += OKButton_OnClick;
	}

	private void OKButton_OnClick()
	{
		if (OnClose != null)
			OnClose();
		Close();
	}
}
