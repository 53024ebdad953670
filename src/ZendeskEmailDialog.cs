/*
 * Collects an email address, subject and body for a support request and sends them through
 * ZendeskManager with the user's debug data appended. Init records where the dialog was opened
 * from, which sets the back button's label and destination, and starts with the send button
 * disabled. OnEmailInput re-runs the full check on each edit to enable or disable sending, and
 * SubmitButtonClick logs stats, shows a confirmation and closes the dialog.
 */
using UnityEngine;
using System;
using System.Net.Mail;

public class ZendeskEmailDialog : DialogView 
{
	public tk2dUITextInput EmailInputBox;
	public tk2dUITextInput SubjectInputBox;
	public tk2dUITextInput BodyInputBox;
	public tk2dUIItem SubmitButton;
	public tk2dUIItem BackButton;
	public tk2dUIItem CloseButton;

	public string Name = "zendesk_email_dialog";
	public string Source = string.Empty;
	private string m_source;

	// Use this for initialization
	void Start() 
	{
		EmailInputBox.enabled = true;
		EmailInputBox.Text = string.Empty;
		if (EmailRequestManager.Instance.HasAlreadyRegisteredEmail())
		{
			EmailInputBox.Text = UserManager.Instance.User.Stats.RegisteredEmail;
		}

		SubjectInputBox.enabled = true;
		SubjectInputBox.Text = string.Empty;

		BodyInputBox.enabled = true;
		BodyInputBox.Text = string.Empty;
	}

	public void Init(string source)
	{
		m_source = source;
		Source = source;

		// From the "csButton" source the back button leads to the FAQ (see BackButtonClick), so
		// its label is changed to match. Other sources keep the prefab label.
		if (m_source == "csButton")
		{
			GenericButton genericButton = BackButton.GetComponent<GenericButton>();
			if (genericButton != null)
			{
				genericButton.SetText("FAQ");
			}
			else
			{
				tk2dTextMesh text = BackButton.GetComponentInChildren<tk2dTextMesh>();
				text.text = "FAQ";
			}
		}

		ToggleSendButtonEnabled(false);

		StatsManager.Instance.QuickEvent("zendeskEmailDialogView");
		DravomexStatManager.Instance.LogEvent("zendesk", "email_view", null);
	}
	
	private void SubmitButtonClick()
	{
		// Only the address is re-checked here, because subject and body were checked by
		// IsValidRequest when the button was enabled. An invalid address disables the button
		// instead of sending.
		if (IsValidEmail())
		{
			string email = EmailInputBox.Text;
			string subject = SubjectInputBox.Text;
			// A dashed separator line and then the user's debug data, one item per line, follow
			// the typed text, so both reach support in one body.
			string body = BodyInputBox.Text + "\n-------------------\n" + UserManager.Instance.GenerateLessDebugData("\n");
			EmailRequestManager.Instance.SetEmail(email, "zendesk");
			ZendeskManager.Instance.SendRequest(email, subject, body);
			StatsManager.Instance.QuickEvent("zendeskEmailDialogSubmit");
			DravomexStatManager.Instance.LogEvent("zendesk", "email_send", null);

			UILogic uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();
			if (uiLogic != null)
			{
				uiLogic.ShowGenericDialog("Email Sent", "Your email has been submitted successfully.", null, false, true);
			}

			Close ();
		}
		else
		{
			ToggleSendButtonEnabled(false);
		}
	}

	private void BackButtonClick()
	{
		switch (m_source) 
		{
			case "faqDialog":
				ZendeskManager.Instance.ShowFaq();
				Close();
				break;
			case "faqAnswerDialog":
				ZendeskManager.Instance.ShowFaq();
				Close();
				break;
			case "csButton":
				ZendeskManager.Instance.ShowFaq();
				Close();
				break;
			default:
				Close();
				break;
		}
	}

	private void CloseButtonClick()
	{
		Close();
		StatsManager.Instance.QuickEvent("zendeskEmailDialogClose");
	}

	public void OnEmailInput()
	{
		ToggleSendButtonEnabled(IsValidRequest());
	}

	private bool IsValidRequest()
	{
		return IsValidEmail() && !string.IsNullOrEmpty(SubjectInputBox.Text) && !string.IsNullOrEmpty(BodyInputBox.Text);
	}

	private bool IsValidEmail()
	{
		try 
		{
			MailAddress result = new MailAddress(EmailInputBox.Text);
			// The host must contain a dot, and its first dot must be more than two characters from
			// the end. For example, host "b.com" gives index 1 < 3 and is accepted, while "bc.d"
			// gives index 2, which is not < 2, and is rejected. Any MailAddress parse failure,
			// such as an empty box, returns false.
			return !string.IsNullOrEmpty(result.Host) && result.Host.Contains(".") && result.Host.IndexOf(".") < (result.Host.Length - 2);
		} 
		catch (Exception)
		{
			return false;
		}
	}

	private void ToggleSendButtonEnabled(bool enable)
	{
		string spriteName = enable ? "ui_button_chrome_green" : "ui_button_chrome_gray";
		// Turning off the collider is what stops taps. The EnableDisableButton component is used
		// if present, and otherwise the sliced sprite is swapped between green and gray.
		SubmitButton.GetComponent<Collider> ().enabled = enable;
		EnableDisableButton enableDisableButton = SubmitButton.GetComponentInChildren<EnableDisableButton> ();
		if (enableDisableButton != null)
		{
			enableDisableButton.ToggleButtonState(enable);
		}
		else
		{
			tk2dSlicedSprite sprite = SubmitButton.GetComponentInChildren<tk2dSlicedSprite> ();
			if (sprite)
			{
				sprite.SetSprite (spriteName);
			}
		}
	}
}
