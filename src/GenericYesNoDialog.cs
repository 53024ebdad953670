/*
 * Shows a yes/no question. Init sets the body text, the optional header and the button labels, and
 * adds the yes and no callbacks. Each button goes through Trigger, which closes the dialog, runs
 * the matching callback from Init, then runs the public OnYes or OnNo hook.
 */
using System;
using UnityEngine;

public class GenericYesNoDialog : DialogView
{
	public GameObject HeaderImage;
	public tk2dTextMesh BodyText;
	public tk2dUIItem NoButton;
	public tk2dUIItem YesButton;
	public tk2dTextMesh NoText;
	public tk2dTextMesh YesText;

	private Action ClickNo;
	private Action ClickYes;
	public Action OnNo;
	public Action OnYes;

	// Use this for initialization
	private void Start()
	{
		NoButton.OnClick += NoButton_Click;
		YesButton.OnClick += YesButton_Click;
	}

	public void Init(string text, Action onYes, Action onNo, bool showHeader = false, string yesText = "", string noText = "")
	{
		if (HeaderImage != null)
		{
			HeaderImage.SetActive(showHeader);
		}

		BodyText.text = text;

		if (onYes != null)
		{
			ClickYes += onYes;
		}

		if (onNo != null)
		{
			ClickNo += onNo;
		}

		// A null or empty label leaves that button's text as it is in the prefab.
		if (!String.IsNullOrEmpty(noText))
		{
			NoText.text = noText;
		}

		if (!String.IsNullOrEmpty(yesText))
		{
			YesText.text = yesText;
		}

		BodyText.Commit();
	}

	private void NoButton_Click()
	{
		Trigger(ClickNo, false);
	}

	private void YesButton_Click()
	{
		Trigger(ClickYes, true);
	}

	private void Trigger(Action action, bool actionClick)
	{
		Close();

		if (action != null)
		{
			action();
		}

		if (!actionClick)
		{
			if (OnNo != null)
			{
				OnNo();
			}
		}
		else
		{
			if (OnYes != null)
			{
				OnYes();
			}
		}

		OnNo = null;
		ClickYes = null;
	}
}
