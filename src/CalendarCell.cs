using UnityEngine;

public class CalendarCell : MonoBehaviour
{
	public CalendarItem CalendarItem;
	public tk2dUIItem ClickableArea;

	public GameObject[] CellStates;

	public int CurrentState;

	/// <summary>
	/// Values of CurrentState, in the order of CellStates (as the global CellState: missed, unlocked,
	/// active, locked); 2 is the selected cell that can be collected.
	/// </summary>
	public static class CellState
	{
		public const int INVALID_WITH_CHECKMARK = 0;
		public const int BUFF_ACTIVE_WITH_CHECKMARK = 1;
		public const int BUFF_ACTIVE_WITHOUT_CHECKMARK = 2;
		public const int STATIC = 3;
	}

	private UILogic UI;

	public tk2dSprite[] CellStateIcons;

	void Start()
	{
		UI = (UILogic)FindObjectOfType(typeof(UILogic));

		this.Init();
	}

	public void InitCell()
	{
		// CurrentState indexes CellStates directly and must be within its bounds.
		CellStates[CurrentState].SetActive(true);
	}

	/// <summary>
	/// Use the ClickableArea collider, and any initializations/animations
	/// </summary>
	private void Init()
	{
		// Only a cell already in the selected state when Start runs gets a click handler; later
		// state changes do not add one.
		if (CellStates[2].activeSelf) //cellstate[2] == TimeWarpSelected
		{
			ClickableArea.OnClick += ShowCollectDialog;
		}


		for (int i = 0; i < CellStateIcons.Length; i++)
		{
			tk2dSprite sprite = CellStateIcons[i];
			// Icons are matched to the manager's names by index, so both arrays need matching
			// order and the manager's must be at least as long.
			string sriteName = AdventCalendarManager.Instance.CellStateIcons[i] as string;
			// A name found in the sprite's own collection is used locally; otherwise it is loaded
			// remotely.
			if (sprite.Collection != null && sprite.Collection.GetSpriteIdByName(sriteName) != -1 )
			{
				//local texture
				sprite.SetSprite(sriteName);
			}
			else
			{
				if( i == 2 )
					StartCoroutine(Util.LoadRemoteAsset(sprite, sriteName, 0.8f, 0.8f, 1));// CellState Selected can be sorta big..
				else
					StartCoroutine(Util.LoadRemoteAsset(sprite, sriteName, 0.5f, 0.5f, 1));
			
			}
		}
	}

	private void ShowCollectDialog()
	{
		// The calendar dialog is closed before the collect dialog is queued.
		this.CloseParent();
		if (UI != null)
		{
			CalendarCollectDialog calendarCollectDialog = UI.DialogManager.CreateAndQueueDialog<CalendarCollectDialog>(AdventCalendarManager.Instance.CollectPrefabToUse, true, "DialogPrefabs/");
			if (calendarCollectDialog != null)
			{
				calendarCollectDialog.Init(this.CalendarItem);
			}
		}
	}

	private void CloseParent()
	{
		DialogView dialog = (DialogView)FindObjectOfType(typeof(AdventCalendarDialog));
		
		if (UI != null && UI.DialogManager != null)
		{
			// Both checks are on UI, not dialog, so a missing AdventCalendarDialog throws here.
			dialog.Close();
			UI.DialogManager.OnCloseDialog(dialog, false);
		}
	}
}
