/*
 * Shows the player's challenge badges as a scrollable grid and logs when the dialog opens and
 * closes. Init must be called after the prefab is created: it gathers the user's badges plus the
 * active challenge, creates one item per entry four to a row under the scrolling panel, and sets
 * the scroll length. Awake has already wired the close button. Clicking it raises OnClose, then
 * runs Close, which toggles the modal background by whether a challenge is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;

public class BadgeUIDialog : DialogView
{
	public tk2dUIScrollableArea ScrollingArea;
	public GameObject ScrollingPanel;
	public BadgeUIItem BadgeUIItemPrefab;
	public GameObject Backing;
	public GameObject TopMask;
	public GameObject BottomMask;
	public GameObject Title;
	public tk2dTextMesh ComingSoonText;

	public string m_source;

	public event Action OnClose;

	public tk2dUIItem CloseButton;

	System.Collections.Generic.List<Engine.ChallengeData> ChallengeDataList;

	void Awake()
	{
		CloseButton.OnClick += CloseButton_OnClick;
	}

	void Start()
	{

	}

	public void Init(string source)
	{
		ChallengeDataList = new System.Collections.Generic.List<Engine.ChallengeData>();

		System.Collections.Generic.Dictionary<string, Engine.ChallengeData> badges = ChallengeManager.Instance.GetBadges(UserManager.Instance.User.Challenges);
		foreach (var el in badges)
		{
			ChallengeDataList.Add(el.Value);
		}

		// The active challenge is appended only when its user entry is not already among the
		// badges, so it never appears twice.
		if (ChallengeManager.Instance.ActiveChallenge != null && !ChallengeDataList.Contains(UserManager.Instance.User.Challenges[ChallengeManager.Instance.ActiveChallenge.Key]))
			ChallengeDataList.Add(UserManager.Instance.User.Challenges[ChallengeManager.Instance.ActiveChallenge.Key]);

		// Reversing moves the appended active challenge to the front, so it takes the top-left
		// cell.
		ChallengeDataList.Reverse();

		float yOffset = 0;
		if (ChallengeManager.Instance.ActiveChallenge == null)
		{
			ComingSoonText.gameObject.SetActive(true);
			// With no active challenge the coming-soon text is shown and the whole grid is shifted
			// down 40 units to make room for it.
			yOffset = -40;
		}
		else
		{
			ComingSoonText.gameObject.SetActive(false);
			yOffset = 0;
		}

		int curRow = 0;
		int itemPadding = 20;
		float cellWidth = 110 + itemPadding;
		float cellHeight = 110 + itemPadding;
		int maxPerRow = 4;

		// With a 130-unit cell, startX is -195, so the four columns sit at -195, -65, 65 and 195,
		// centred on zero.
		float startX = -(cellWidth * 1.5f);

		int curCol = 0;
		foreach (Engine.ChallengeData cellData in ChallengeDataList)
		{
			BadgeUIItem tempObject = UnityEngine.Object.Instantiate<BadgeUIItem>(BadgeUIItemPrefab, Vector3.zero, Quaternion.identity);
			tempObject.transform.parent = ScrollingPanel.transform;
			// Rows grow downward, so y = yOffset - row*130, and z of -1 draws the items in front
			// of the panel.
			tempObject.transform.localPosition = new Vector3(startX + (cellWidth * curCol), yOffset + (curRow * cellHeight) * -1, -1);
			tempObject.transform.localScale = new Vector3(1, 1, 1);
			// row*4+col equals the item's position in the list, and the item uses it to pick a
			// tilt angle.
			tempObject.Init(cellData, curRow * maxPerRow + curCol);

			curCol++;
			if (curCol >= maxPerRow)
			{
				curCol = 0;
				curRow++;
			}
		}

		float rows = (float)System.Math.Ceiling(((float)ChallengeDataList.Count / (float)maxPerRow));
		// For example, 9 items give ceil(2.25) = 3 rows and a length of 2*130 + yOffset; with one
		// or two rows, Max keeps the length at one cell height plus yOffset.
		ScrollingArea.ContentLength = System.Math.Max(rows - 1, 1) * cellHeight + yOffset;
		m_source = source;

		StatsManager.Instance.LogEvent("challengeBookViewed", new Dictionary<string, object> { { "source", source } });

		// The pipeline event is sent only when the experiment value is positive, while the
		// book-viewed stat above is always sent.
		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
		{
			PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object> { { "domain", source }, { "kingdom", "badgeUi" }, { "phylum", "open" } });
		}

	}

	public override void Open()
	{
		base.Open();
	}

	public override void Close()
	{
		base.Close();

		// The modal background is hidden when no challenge is active and kept shown otherwise.
		UILogic ul = UnityEngine.Object.FindObjectOfType<UILogic>();
		if (ul != null)
		{
			if (ChallengeManager.Instance.ActiveChallenge == null)
				ul.HideModalBG();
			else
				ul.ShowModalBG();
		}

		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
		{
			PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object> { { "domain", m_source }, { "kingdom", "badgeUi" }, { "phylum", "close" } });
		}
	}

	void CloseButton_OnClick()
	{
		// Subscribers hear of the close before Close runs.
		if (OnClose != null)
			OnClose();

		Close();
	}
}
