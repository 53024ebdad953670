/*
 * Shows a support ticket's comment thread and lets the user post a reply. Init renders the
 * comments already on the ticket, then asks ZendeskManager for fresh ones and re-renders when they
 * arrive. Reply adds the text as a local comment at once and then sends it to the server.
 */
using UnityEngine;

public class ZendeskTicketReplyDialog : DialogView 
{
	public tk2dUIItem CloseButton;
	public tk2dUIItem ReplyButton;
	public tk2dUIItem BackButton;
	public tk2dTextMesh TitleText;
	public tk2dTextMesh BodyText;
	public tk2dUIScrollableArea ScrollArea;
	public tk2dUITextInput BodyInputBox;

	private ZDTicket m_ticket;

	// Use this for initialization
	void Start() {
		if (CloseButton != null) {
			CloseButton.OnClick += Close;
		}

		if (ReplyButton != null) {
			ReplyButton.OnClick += Reply;
		}

		if (BackButton != null) {
			BackButton.OnClick += Back;
		}

		BodyInputBox.enabled = true;
		BodyInputBox.Text = string.Empty;

		// The reply button stays disabled until OnBodyInput sees non-empty text.
		ToggleSendButtonEnabled(false);
	}

	public void Init(ZDTicket ticket)
	{
		m_ticket = ticket;
		TitleText.text = m_ticket.Subject;
		BodyText.text = m_ticket.GetAllCommentsString();
		BodyText.Commit();
		// Commit updates the text mesh before measuring, so the scroll length matches the new
		// text.
		ScrollArea.ContentLength = ScrollArea.MeasureContentLength();
		StatsManager.Instance.QuickEvent("zendeskReplyView");

		ZendeskManager.Instance.GetTicketComments(m_ticket, OnTicketsLoaded);
	}

	private void OnTicketsLoaded(ZDTicket ticket)
	{
		// Re-renders from the stored m_ticket, not from the argument.
		BodyText.text = m_ticket.GetAllCommentsString();
		BodyText.Commit();
		ScrollArea.ContentLength = ScrollArea.MeasureContentLength();

		// Scrolls to the end so the newest comments are visible.
		ScrollArea.Value = 1;
	}

	public void OnBodyInput()
	{
		ToggleSendButtonEnabled(IsValid());
	}

	private bool IsValid()
	{
		return !string.IsNullOrEmpty(BodyInputBox.Text);
	}
	
	private void ToggleSendButtonEnabled(bool enable)
	{
		string spriteName = enable ? "ui_button_chrome_green" : "ui_button_chrome_gray";
		ReplyButton.GetComponent<Collider> ().enabled = enable;
		EnableDisableButton enableDisableButton = ReplyButton.GetComponentInChildren<EnableDisableButton> ();
		if (enableDisableButton != null)
		{
			enableDisableButton.ToggleButtonState(enable);
		}
		else
		{
			tk2dSlicedSprite sprite = ReplyButton.GetComponentInChildren<tk2dSlicedSprite> ();
			if (sprite)
			{
				sprite.SetSprite (spriteName);
			}
		}
	}

	public void Reply()
	{
		if (IsValid())
		{
			string body = BodyInputBox.Text;
			// The local comment is shown before CommentTicket is called below.
			m_ticket.AddTempComment(body);
			OnTicketsLoaded(m_ticket);

			ZendeskManager.Instance.CommentTicket(m_ticket.ID, body);
			StatsManager.Instance.QuickEvent("zendeskReplyComment");
			BodyInputBox.Text = string.Empty;
			// The box was just cleared, so this disables the button until new text is typed.
			ToggleSendButtonEnabled(IsValid());
		}
		else
		{
			ToggleSendButtonEnabled(false);
		}
	}

	public void Back()
	{
		ZendeskManager.Instance.ShowTicketsDialog();
		Close();
	}

	public override void Close()
	{
		StatsManager.Instance.QuickEvent("zendeskReplyClose");

		if (CloseButton != null) {
			// Removes the handlers added in Start so they do not stay attached to the buttons.
			CloseButton.OnClick -= Close;
		}
		
		if (ReplyButton != null) {
			ReplyButton.OnClick -= Reply;
		}
		
		if (BackButton != null) {
			BackButton.OnClick -= Back;
		}

		base.Close();
	}
}
