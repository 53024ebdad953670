/*
 * Lists one widget for each machine-unlock stage, laid out left to right in a scroll area, so the
 * player can pick a machine to play freely. Widgets for stages whose current state is Unknown are
 * shown locked. A widget click raises OnMissionSelect and closes the dialog. Close logs the cancel
 * event every time, including after a selection.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;

public class MissionFreePlayDialog : DialogView
{
	public event Action OnMissionSelect;

	public tk2dUIScrollableArea ScrollArea;
	public Transform MissionSelectWidgetRoot;
	public GameObject MissionSelectWidgetPrefab;
	public tk2dUIItem CloseButton;

	public float WidgetMargin;

	void Start()
	{
		if (CloseButton != null)
			CloseButton.OnClick += CloseButton_OnClick;

		// The dialog pops in from zero scale to its authored scale over half a second.
		Vector3 goalScale = transform.localScale;
		transform.localScale = Vector3.zero;
		HOTween.To(transform, 0.5f, new TweenParms().Prop("localScale", goalScale));
	}

	public void Init()
	{
		// Each widget is placed at the running X, then its collider width plus a margin is added.
		// With margin 10 and widgets 100 wide, the X positions are 10 and 120, and the final width
		// is 230.
		float holderWidth = WidgetMargin;

		foreach (var stage in StageManager.Instance.Stages)
		{
			var state = StageManager.Instance.GetCurrentState(stage);
			if (stage.Type == Stage.StageType.MachineUnlock)
			{
				// The first eligible mission's machine stands for the whole stage.
				string machineType = stage.GetEligibleMissions()[0].Machine;
				var widgetGO = Util.InstantiateOnParent(MissionSelectWidgetPrefab, MissionSelectWidgetRoot);
				var widget = widgetGO.GetComponent<MissionSelectWidget>();
				float widgetWidth = widget.SelectButton.GetComponent<BoxCollider>().size.x;
				widgetGO.transform.localPosition += new Vector3(holderWidth, 0, 0);
				holderWidth += widgetWidth + WidgetMargin;
				// No mission is passed, so the widget hides its mission icon.
				widget.Init(machineType, "FreePlay", null, (state == Stage.StageState.Unknown));
				widget.OnClick += () => {
					if (OnMissionSelect != null)
						OnMissionSelect();
					Close();
				};
			}
		}

		// The total width is scaled by 0.05 before use as the content length: 230 becomes 11.5.
		ScrollArea.ContentLength = holderWidth * 0.05f;

		LogOpenStats();
	}

	protected virtual void LogOpenStats()
	{
		StatsManager.Instance.LogEvent("missionFreePlayDialogView", new Dictionary<string, object>());
	}

	protected void CloseButton_OnClick()
	{
		Close();
	}

	public override void Close()
	{
		if (CloseButton != null && CloseButton.gameObject != null)
			CloseButton.OnClick -= CloseButton_OnClick;

		base.Close();

		StatsManager.Instance.LogEvent("missionFreePlayDialogCancel", new Dictionary<string, object>());
	}
}
