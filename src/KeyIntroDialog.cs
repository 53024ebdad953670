/*
 * Introduces keys to the player. Both buttons close the dialog. Init optionally replaces the
 * message, logs a view event and sets the user's "KeyIntro" flag.
 */
using UnityEngine;

public class KeyIntroDialog : DialogView
{
	public tk2dUIItem ActionButton;
	public tk2dUIItem XButton;
	public tk2dTextMesh Message;

	public KeyIntroDialog()	{}

	private void Start()
	{
		XButton.OnClick += Close;
		ActionButton.OnClick += Close;
	}
	
	public void Init (string message = null)
	{
		if (Message != null && message != null)
		{
			Message.text = message;
		}

		StatsManager.Instance.QuickEvent("KeyIntroDialogView");
		UserManager.Instance.User.SetFlag("KeyIntro");
	}
}
