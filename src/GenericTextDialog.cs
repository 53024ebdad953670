/*
 * Shows a message dialog with a close button and an optional action button. Init fills the text,
 * toggles the header and the X button, and stops the sound when asked. It shows the action button
 * only when an action callback is given. Every button goes through Trigger, which closes the
 * dialog, runs the callback passed to Init, then runs the public OnClose or OnAction hook for the
 * kind of button pressed.
 */
using System;
using UnityEngine;

public class GenericTextDialog : DialogView
{
	public GameObject HeaderImage;
	public tk2dTextMesh BodyText;
	public tk2dUIItem CloseButton;
	public tk2dUIItem ActionButton;
	public tk2dUIItem XButton;
	public AudioSource AchievementSound;

	private Action ClickClose;
	private Action ClickAction;
	public Action OnClose;
	public Action OnAction;

	// Use this for initialization
	private void Start()
	{
		if (XButton != null)
		{
			XButton.OnClick += XButton_Click;
		}
		CloseButton.OnClick += CloseButton_Click;
		ActionButton.OnClick += ActionButton_Click;
	}

	public void Init(string text, Action onAction, Action onClose = null, bool showHeader = true, bool playSound = true, bool showXButton = false)
	{
		if (HeaderImage != null)
		{
			HeaderImage.SetActive(showHeader);
		}

		if (XButton != null)
		{
			XButton.gameObject.SetActive(showXButton);
		}

		if (!playSound && AchievementSound != null)
		{
			AchievementSound.Stop();
		}

		BodyText.text = text;

		bool hasAction = onAction != null;
		ActionButton.gameObject.SetActive(hasAction);

		Vector3 np = CloseButton.transform.localPosition;

		if (hasAction)
		{
			ClickAction += onAction;	
			// With the action button visible, the close button moves left to x = -87 so the two
			// sit side by side; on its own it is centred at x = 0.
			np.x = -87.0f;
		}
		else
		{
			np.x = 0.0f;
		}

		if (onClose != null)
		{
			ClickClose += onClose;			
		}

		CloseButton.transform.localPosition = np;
		BodyText.Commit();
	}

	private void XButton_Click()
	{
		// The X button passes no callback from Init but still counts as a close, so OnClose still
		// runs.
		Trigger(null, false);
	}

	private void CloseButton_Click()
	{
		Trigger(ClickClose, false);
	}

	private void ActionButton_Click()
	{
		Trigger(ClickAction, true);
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
			if (OnClose != null)
			{
				OnClose();
			}
		}
		else
		{
			if (OnAction != null)
			{
				OnAction();
			}
		}

		OnClose = null;
		ClickAction = null;
	}
}
