/*
 * Builds an advent calendar grid with one cell per calendar entry, laid out in rows of FixColumn
 * cells, with a short last row centred by empty spacer objects. Init finds which interval the
 * server time falls in, counting from the event's next start date. It compares that interval index
 * with each cell's index and checks the user's per-day collected flags to set the cell state, and
 * it reports a missed day once by setting a flag. A coroutine loads the background and tag
 * sprites, using the local sprite collection when the name is found there and loading remotely
 * otherwise.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class AdventCalendarDialog : DialogView
{
	public GameObject CellGrids;
	public tk2dUIItem XButton;

	/// <summary>
	/// Column count forced on the grid layout and used to split entries into full rows plus a
	/// centred remainder row.
	/// </summary>
	public int FixColumn = 9;

	public tk2dTextMesh TitleText;
	public GameObject CellPrefab;
	public GameObject EmptyObjectPrefab;
	public tk2dSprite BGImage;
	public tk2dSprite TagIcon;

	/// <summary>
	/// Cell objects from GetValidCells, read by index in step with the calendar configs in
	/// InitInternal.
	/// </summary>
	private List<GameObject> calendarCellObjects;

	//day count in calendar window
	private int DayCount = 1;

	private void Start ()
	{
		XButton.OnClick += XButton_Click;
	}

	public void Init(List<CalendarItem> calendarConfigs, DateTime serverTime)
	{

		InitInternal (calendarConfigs, serverTime);
	}

	void InitInternal(List<CalendarItem> calendarConfigs, DateTime serverTime)
	{
		GameEvent ge = GameEventManager.Instance.GetEvent ("AdventCalendar");
		TitleText.text = AdventCalendarManager.Instance.CalendarTitleText;
		UnityRunner.Instance.StartCoroutine (LoadBGImage ());

		calendarCellObjects = GetValidCells (calendarConfigs);

		for (int i = 0; i < calendarConfigs.Count; i++)
		{

			CalendarItem item = calendarConfigs [i];
			GameObject obj = calendarCellObjects [i];
			CalendarCell cell = obj.GetComponent<CalendarCell> ();

			//close all active object
			foreach (Transform n in obj.transform)
			{
				n.gameObject.SetActive (false);
			}

			// Example: with a 1440-minute interval and a server time 3000 minutes after the start,
			// totalMin is 3000 and checkId is 2. Cells 0 and 1 are then past, cell 2 is today and
			// later cells are future. The cast truncates toward zero.
			DateTime startTime = ge.GetNextStartDate ();
			int totalMin = (int)(serverTime - startTime).TotalMinutes;
			int checkId = (int)(totalMin / AdventCalendarManager.Instance.TimeIntervalInMinutes);

			// Flag names are 1-based, while the loop index i is 0-based.
			string dayKey = "AdventCollectedOnDay" + (i+1).ToString ();
			//set cell state
			if (checkId > i)
			{
				//past gift
				if (!UserManager.Instance.User.HasFlag (dayKey))
				{
					//missed, gray state
					cell.CurrentState = CalendarCell.CellState.INVALID_WITH_CHECKMARK;

					//missed item record
					if (!UserManager.Instance.User.HasFlag ("AdventMissedOnDay" + (i + 1).ToString ()))
					{
						Debug.Log ("AdventMissedOnDay: " + (i + 1).ToString ());
						StatsManager.Instance.QuickEvent ("adventCalendarMissed");
						// Once this flag is set, later Inits skip the missed-day log and stats
						// event for this day.
						UserManager.Instance.User.SetFlag ("AdventMissedOnDay" + (i + 1).ToString ());
					}
				}
				else
				{
					//collected, buff state
					cell.CurrentState = CalendarCell.CellState.BUFF_ACTIVE_WITH_CHECKMARK;
				}
			}
			else if (checkId == i)
			{
				//today
				if (UserManager.Instance.User.HasFlag (dayKey))
				{
					//collced
					cell.CurrentState = CalendarCell.CellState.BUFF_ACTIVE_WITH_CHECKMARK;
				}
				else
				{
					//can collect
					cell.CurrentState = CalendarCell.CellState.BUFF_ACTIVE_WITHOUT_CHECKMARK;
				}
			}
			else
			{
				//future item
				cell.CurrentState = CalendarCell.CellState.STATIC;
			}

			//init cell render
			cell.InitCell ();



			//assigning days to cell
			GameObject displayObj = new GameObject ();
			// All children were deactivated above, so the first active child found here is one
			// that InitCell turned on, and its TextMeshDay child shows the day number.
			foreach (Transform t in obj.transform)
			{
				if (t.gameObject.activeSelf == true)
				{
					displayObj = t.gameObject;
					break;
				}
			}
			tk2dTextMesh TextMesh = displayObj.transform.Find ("TextMeshDay").gameObject.GetComponent<tk2dTextMesh> ();
			TextMesh.text = DayCount.ToString ();
			// DayCount is a field that starts at 1 and is not reset here, so it assigns 1, 2, 3
			// and so on in cell order.
			item.DayCount = DayCount++;
			cell.CalendarItem = item;
		}
	}

	List<GameObject> GetValidCells(List<CalendarItem> calendarConfigs)
	{

		//set grid layout
		UnityEngine.UI.GridLayoutGroup grid = CellGrids.GetComponent<UnityEngine.UI.GridLayoutGroup> ();
		grid.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
		grid.constraintCount = FixColumn;

		int totalItems = calendarConfigs.Count;
		// Example: 20 items with FixColumn 9 give lineIds 2 and remaining 2. Rows 0 and 1 get 9
		// cells each, and the last row gets (9-2)/2 = 3 spacers and then 2 cells. With 0 items,
		// only the last pass runs, adding 4 spacers and no cells.
		int lineIds = totalItems / FixColumn;
		int remaining = totalItems % FixColumn;

		List<GameObject> cellObjs = new List<GameObject> ();

		//setup calenar basic structure
		for (int lineIter = 0; lineIter <= lineIds; lineIter++)
		{
			// Full rows use FixColumn cells; only the final pass, where lineIter equals lineIds,
			// uses the remainder.
			int batchIter = FixColumn;
			if (lineIter == lineIds)
			{
				//last row, center the remaining cells
				int offset = (FixColumn - remaining) / 2;

				//the empty objs before product
				for (int noneIter = 0; noneIter < offset; noneIter++)
				{
					GameObject none = UnityEngine.Object.Instantiate (EmptyObjectPrefab);
					none.transform.SetParent (CellGrids.transform);
				}

				batchIter = remaining;
			}

			for (int batchId = 0; batchId < batchIter; batchId++)
			{
				GameObject cellObj = UnityEngine.Object.Instantiate (CellPrefab);
				cellObj.transform.SetParent (CellGrids.transform);
				cellObj.transform.localScale = new Vector3 (1.25f, 1.25f, 1);
				cellObjs.Add (cellObj);
			}
		}

		foreach (Transform t in CellGrids.transform)
		{
			if (t.gameObject.GetComponent<CalendarCell> () != null)
			{
				cellObjs.Add (t.gameObject);
			}
		}

		return cellObjs;
	}

	public IEnumerator LoadBGImage()
	{
		//wait for caneces creates instance
		yield return new WaitUntil(() => { bool t = true; return FindObjectOfType<AdventCalendarDialog>() != null && FindObjectOfType<AdventCalendarDialog>().gameObject.activeSelf == t;} );
		GameEvent ge = GameEventManager.Instance.GetEvent("AdventCalendar");
		
		
		//use local file
		if (ge != null && BGImage.Collection != null && BGImage.Collection.GetSpriteIdByName (ge.ImageURL) != -1)
		{
			BGImage.SetSprite (ge.ImageURL);
		}
		else 
		{
			yield return Util.LoadRemoteAsset (BGImage, ge.ImageURL, 1.45f, 1.45f);
		}
		
		string TagImageUrl = AdventCalendarManager.Instance.TagImage;
		
		// The tag icon follows the same local-first rule, with a 0.25 scale for the remote load.
		if (TagIcon.Collection != null && TagIcon.Collection.GetSpriteIdByName (TagImageUrl) != -1)
		{
			TagIcon.SetSprite (TagImageUrl);
		}
		else
		{
			yield return Util.LoadRemoteAsset (TagIcon, TagImageUrl, 0.25f, 0.25f);
		}
		
	}

	private void XButton_Click ()
	{
		Close ();
	}
}
