/*
 * Lists the user's support tickets and, when ZendeskManager reports a wrong password, asks for one
 * and retries. Init shows any cached tickets and then requests the list. Results arrive through
 * the OnTicketsLoaded and OnTicketsLoadError events, which are subscribed in Start and removed in
 * Close. Submitting a password saves it on the user and requests the tickets again, so the same
 * load event decides between the list, the password prompt and a "no tickets" message. Each row
 * opens the reply dialog for its ticket.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZendeskTicketsDialog : DialogView 
{
	public tk2dUIItem CloseButton;
	public tk2dUIScrollableArea ScrollArea;
	public ZendeskTicketsDialogCell CellPrefab;
	public GameObject Loading;
	public tk2dTextMesh LoadingText;
	public GameObject PasswordArea;
	public tk2dUITextInput PasswordInputBox;
	public tk2dUIItem PasswordSubmit;
	public tk2dTextMesh IncorrectPasswordText;

	private List<ZendeskTicketsDialogCell> TicketCells;
	private static int CellSpaceY = 80;
	private int PasswordTry;

	// Use this for initialization
	void Start() {
		if (CloseButton != null) {
			CloseButton.OnClick += Close;
		}

		ZendeskManager.Instance.OnTicketsLoaded += OnTicketsLoaded;
		ZendeskManager.Instance.OnTicketsLoadError += OnTicketsLoadError;

		PasswordInputBox.enabled = true;
		PasswordInputBox.Text = string.Empty;
		// The password prompt stays hidden until a load reports an incorrect password.
		PasswordArea.SetActive(false);
		IncorrectPasswordText.gameObject.SetActive(false);
		PasswordSubmit.OnClick += SubmitButtonClick;

		ToggleSubmitButtonEnabled(false);
	}

	public void Init()
	{
		Populate();
		ZendeskManager.Instance.GetTickets();
		StatsManager.Instance.QuickEvent("zendeskTicketsDialogView");
	}

	public void OnTicketsLoadError()
	{
		LoadingText.text = "No tickets were found.  Please submit a new ticket.";
	}

	public void OnTicketsLoaded()
	{
		Populate();

		List<ZDTicket> tickets = ZendeskManager.Instance.Tickets;

		// Hidden first, so the prompt reappears only when this load still reports a wrong
		// password.
		PasswordArea.SetActive(false);
		if (ZendeskManager.Instance.IncorrectPassword)
		{
			LoadingText.text = "Check your email for a verification email if you have not verified. Enter your password below.";
			// PasswordTry is 0 at the first prompt, so the error text appears only after a
			// submitted password was rejected.
			if (PasswordTry > 0)
			{
				IncorrectPasswordText.gameObject.SetActive(true);
			}
			PasswordArea.SetActive(true);
		}
		else if (tickets.Count == 0)
		{
			LoadingText.text = "No tickets were found.";
		}
	}

	public void Populate()
	{
		List<ZDTicket> tickets = ZendeskManager.Instance.Tickets;
		if (tickets != null && tickets.Count > 0)
		{
			// TicketCells is null until the first non-empty load. With no tickets, existing rows
			// stay and the loading indicator shows.
			if (TicketCells != null)
			{
				foreach (ZendeskTicketsDialogCell oldCell in TicketCells)
				{
					if (oldCell != null)
					{
						Destroy(oldCell.gameObject);
					}
				}
			}

			TicketCells = new List<ZendeskTicketsDialogCell>();

			int i = 0;
			foreach (ZDTicket ticket in tickets)
			{
				ZendeskTicketsDialogCell cell = Instantiate(CellPrefab, Vector3.zero, Quaternion.identity) as ZendeskTicketsDialogCell;
				if (cell == null)
				{
					continue;
				}
				
				cell.transform.parent = ScrollArea.contentContainer.transform;
				// Each row sits CellSpaceY below the previous one, so the second ticket (i = 1) is
				// at y = -80.
				cell.transform.localPosition = new Vector3 (0, i * -CellSpaceY);
				cell.Populate(this, ticket);
				TicketCells.Add(cell);
				i++;
			}

			if (Loading != null) 
			{
				Loading.SetActive(false);
			}
			ScrollArea.ContentLength = ScrollArea.MeasureContentLength();
		}
		else
		{
			if (Loading != null) 
			{
				Loading.SetActive(true);
			}
			ScrollArea.ContentLength = 0;
		}
	}
	
	private void SubmitButtonClick()
	{
		if (IsValid())
		{
			string password = PasswordInputBox.Text;
			// The password is saved on the user under "ZendeskPassword" and the tickets are
			// requested again. The outcome comes back through OnTicketsLoaded.
			UserManager.Instance.User.SetString("ZendeskPassword", password);

			ZendeskManager.Instance.GetTickets();

			PasswordArea.SetActive(false);
			IncorrectPasswordText.gameObject.SetActive(false);
			LoadingText.text = "Loading...";
			// Counted on each submit, so a later incorrect-password result shows the error text.
			PasswordTry++;
		}
		else
		{
			ToggleSubmitButtonEnabled(false);
		}
	}

	public void OnPasswordInput()
	{
		ToggleSubmitButtonEnabled(IsValid());
	}
	
	private bool IsValid()
	{
		return !string.IsNullOrEmpty(PasswordInputBox.Text);
	}
	
	private void ToggleSubmitButtonEnabled(bool enable)
	{
		string spriteName = enable ? "ui_button_chrome_green" : "ui_button_chrome_gray";
		// Disabling the collider blocks taps; the appearance change below is separate.
		PasswordSubmit.GetComponent<Collider> ().enabled = enable;
		EnableDisableButton enableDisableButton = PasswordSubmit.GetComponentInChildren<EnableDisableButton> ();
		if (enableDisableButton != null)
		{
			enableDisableButton.ToggleButtonState(enable);
		}
		else
		{
			tk2dSlicedSprite sprite = PasswordSubmit.GetComponentInChildren<tk2dSlicedSprite> ();
			if (sprite)
			{
				sprite.SetSprite (spriteName);
			}
		}
	}

	public override void Close()
	{
		ZendeskManager.Instance.OnTicketsLoaded -= OnTicketsLoaded;
		ZendeskManager.Instance.OnTicketsLoadError -= OnTicketsLoadError;
		StatsManager.Instance.QuickEvent("zendeskTicketsDialogClose");
		base.Close();
	}
}

public class ZendeskTicketsDialogCell : MonoBehaviour
{
	public tk2dUIItem OKButton;
	public tk2dTextMesh Text;

	private ZDTicket m_ticket;
	private ZendeskTicketsDialog m_dialog;
	
	public virtual void Populate(ZendeskTicketsDialog dialog, ZDTicket ticket)
	{
		m_ticket = ticket;
		m_dialog = dialog;
		if (Text != null)
		{
			Text.text = m_ticket.Subject;
			Text.gameObject.SetActive(true);
		}
		
		if (OKButton != null)
		{
			OKButton.gameObject.SetActive(true);
			OKButton.OnClick += OpenTicket;
		}
	}
	
	private void OpenTicket()
	{
		// Opens the reply dialog for this row's ticket, then closes the list.
		ZendeskManager.Instance.ShowTicketReplyDialog(m_ticket);
		m_dialog.Close();
	}
}
