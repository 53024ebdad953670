using UnityEngine;

public class ZendeskAnswerDialog : DialogView
{
	public tk2dUIItem CloseButton;
	public tk2dUIItem BackButton;
	public tk2dUIItem EmailButton;
	public tk2dTextMesh TitleText;
	public tk2dTextMesh BodyText;
	public tk2dUIScrollableArea ScrollArea;

	private ZDArticle m_article;

	/// <summary>
	/// Hook up button delegates.
	/// </summary>
	private void Start()
	{
		if (CloseButton != null)
		{
			CloseButton.OnClick += Close;
		}
		if (BackButton != null)
		{
			BackButton.OnClick += Back;
		}
		if (EmailButton != null)
		{
			EmailButton.OnClick += Email;
		}
	}

	public void Init(ZDArticle article)
	{
		m_article = article;
		TitleText.text = m_article.Title;
		BodyText.text = m_article.GetBodyString();

		// The text mesh is committed before measuring so the scroll area sizes against the new
		// body, not the old one.
		BodyText.Commit();

		ScrollArea.ContentLength = ScrollArea.MeasureContentLength();

		StatsManager.Instance.QuickEvent("zendeskAnswerView", false);
		PivStatManager.Instance.LogEvent("zendesk", "answer_view", null);
	}

	/// <summary>
	/// Show the FAQ page again.
	/// </summary>
	public void Back()
	{
		// The FAQ is opened before this dialog closes; base.Close is called directly so no close
		// event is logged on top of the back event.
		ZendeskManager.Instance.ShowFaq();

		StatsManager.Instance.QuickEvent("zendeskAnswerBack", false);
		PivStatManager.Instance.LogEvent("zendesk", "answer_back", null);

		base.Close();
	}

	/// <summary>
	/// Deep link to email dialog
	/// </summary>
	public void Email()
	{
		// Closes through base.Close so only the email event is logged, not the close event as
		// well.
		ZendeskManager.Instance.ShowEmailDialog("faqAnswerDialog");

		StatsManager.Instance.QuickEvent("zendeskAnswerEmail", false);
		PivStatManager.Instance.LogEvent("zendesk", "answer_email", null);

		base.Close();
	}

	/// <summary>
	/// Close dialog via button or automatically from a parent background tap.
	/// </summary>
	public override void Close()
	{
		StatsManager.Instance.QuickEvent("zendeskAnswerClose", false);
		base.Close();
	}
}
