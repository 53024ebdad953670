/*
 * Lists FAQ articles in a scrolling area, one row per article plus a final row of contact buttons
 * for email, tickets and calling support. Init shows whatever articles ZendeskManager already
 * holds and then requests the FAQ. The OnFAQLoaded event, subscribed in Start and removed in
 * Close, rebuilds the list when data arrives. Each row keeps a reference to the dialog and closes
 * it after opening the next screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZendeskFAQDialog : DialogView 
{
	public tk2dUIItem CloseButton;
	public tk2dUIScrollableArea ScrollArea;
	public ZendeskFAQDialogCell CellPrefab;
	public ZendeskFAQDialogEmailCell EmailCellPrefab;
	public GameObject Loading;
	
	private static int CellSpaceY = 80;

	private List<GameObject> FAQCells;

	// Use this for initialization
	void Start() {
		if (CloseButton != null) {
			CloseButton.OnClick += Close;
		}

		ZendeskManager.Instance.OnFAQLoaded += OnFAQLoaded;
	}

	public void Init()
	{
		// This must run before Populate, which reads FAQCells.Count and needs a non-null list.
		FAQCells = new List<GameObject>();
		Populate();
		ZendeskManager.Instance.GetFAQ();
		StatsManager.Instance.QuickEvent("zendeskDialogView");
		DravomexStatManager.Instance.LogEvent("zendesk", "dialog_view", null);
	}

	public void OnFAQLoaded()
	{
		Populate();
	}

	public void Populate()
	{
		List<ZDArticle> articles = ZendeskManager.Instance.Articles;
		// With no articles, the loading indicator shows and existing rows are left in place.
		// Otherwise all previous rows are destroyed and the list is rebuilt, so repeated loads do
		// not stack duplicates.
		if (articles != null && articles.Count > 0)
		{
			if (FAQCells.Count > 0)
			{						
				foreach (GameObject o in FAQCells)
				{
					Destroy(o);
				}
			}
			
			FAQCells = new List<GameObject>();

			int i = 0;
			foreach (ZDArticle article in articles)
			{
				ZendeskFAQDialogCell cell = Instantiate(CellPrefab, Vector3.zero, Quaternion.identity) as ZendeskFAQDialogCell;
				if (cell == null)
				{
					continue;
				}
				
				cell.transform.parent = ScrollArea.contentContainer.transform;
				// Rows stack downward CellSpaceY apart, so the third article (i = 2) sits at y =
				// -160. i only grows for rows that were created, so a failed instantiate leaves no
				// gap.
				cell.transform.localPosition = new Vector3 (0, i * -CellSpaceY);
				cell.Populate(this, article);
				FAQCells.Add(cell.gameObject);
				i++;
			}

			ZendeskFAQDialogEmailCell emailCell = Instantiate(EmailCellPrefab, Vector3.zero, Quaternion.identity) as ZendeskFAQDialogEmailCell;
			if (emailCell != null)
			{
				emailCell.transform.parent = ScrollArea.contentContainer.transform;
				// The contact row goes right after the last article; with three articles it sits
				// at y = -240.
				emailCell.transform.localPosition = new Vector3 (0, i * -CellSpaceY);
				emailCell.Populate(this);
				FAQCells.Add(emailCell.gameObject);
			}

			if (Loading != null) 
			{
				Loading.SetActive(false);
			}
			// Measured after all rows are placed, so the scroll range also covers the contact row.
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

	public override void Close()
	{
		ZendeskManager.Instance.OnFAQLoaded -= OnFAQLoaded;
		StatsManager.Instance.QuickEvent("zendeskDialogClose");
		DravomexStatManager.Instance.LogEvent("zendesk", "dialog_close", null);
		base.Close();
	}
}

public class ZendeskFAQDialogCell : MonoBehaviour
{
	public tk2dUIItem OKButton;
	public tk2dTextMesh Text;

	private ZDArticle m_article;
	private ZendeskFAQDialog m_dialog;

	public virtual void Populate(ZendeskFAQDialog dialog, ZDArticle article)
	{
		m_article = article;
		m_dialog = dialog;

		if (Text != null)
		{
			Text.text = article.Title;
			Text.gameObject.SetActive(true);
		}

		if (OKButton != null)
		{
			OKButton.gameObject.SetActive(true);
			OKButton.OnClick += OpenAnswer;
		}
	}

	private void OpenAnswer()
	{
		// Opens this article's answer screen before closing the list.
		ZendeskManager.Instance.ShowAnswer(m_article);
		m_dialog.Close();
	}
}

public class ZendeskFAQDialogEmailCell : MonoBehaviour
{
	public tk2dUIItem EmailButton;
	public tk2dUIItem TicketsButton;
	public tk2dUIItem CallButton;
	public float xButtonOffset = 96;

	private ZendeskFAQDialog m_dialog;
	
	public virtual void Populate(ZendeskFAQDialog dialog)
	{
		m_dialog = dialog;

		if (EmailButton != null)
		{
			EmailButton.gameObject.SetActive(true);
			EmailButton.OnClick += OnEmail;
		}
		
		if (TicketsButton != null)
		{
			TicketsButton.gameObject.SetActive(true);
			TicketsButton.OnClick += OnTickets;
		}
		
		if (CallButton != null)
		{
			CallButton.gameObject.SetActive(true);
			CallButton.OnClick += OnCall;
		}

		// Without a call option, the call button is hidden and the email and tickets buttons shift
		// right by xButtonOffset (96 units by default) to fill the space.
		if (!ZendeskManager.Instance.CanCallCSAgent())
		{
			if (EmailButton != null)
			{
				Vector3 pos = EmailButton.gameObject.transform.localPosition;
				pos.x += xButtonOffset;
				EmailButton.gameObject.transform.localPosition = pos;
			}

			if (TicketsButton != null)
			{
				Vector3 pos = TicketsButton.gameObject.transform.localPosition;
				pos.x += xButtonOffset;
				TicketsButton.gameObject.transform.localPosition = pos;
			}

			if (CallButton != null)
			{
				CallButton.gameObject.SetActive(false);
			}
		}
	}
	
	private void OnEmail()
	{
		// "faqDialog" tells the email dialog that its back button should return to the FAQ.
		ZendeskManager.Instance.ShowEmailDialog("faqDialog");
		m_dialog.Close();
	}

	private void OnTickets()
	{
		ZendeskManager.Instance.ShowTicketsDialog();
		m_dialog.Close();
	}
	
	private void OnCall()
	{
		ZendeskManager.Instance.CallCSAgent();
		m_dialog.Close();
	}
}
