/*
 * Presents one selection widget for each eligible mission of a stage, side by side in a scroll
 * area, along with the stage description and reward amounts. Init stores the stage that
 * LogOpenStats and Close read later. It also passes m_statsType, which a subclass may set before
 * Init, to each widget to name its select event. A widget click raises OnMissionSelect, marks a
 * selection and closes the dialog. Close logs a cancel event only when nothing was selected.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;

public class MissionSelectDialog : DialogView
{
	public event Action OnMissionSelect;

	public tk2dTextMesh CreditReward;
	public tk2dTextMesh UpgradeTokenReward;
	public tk2dTextMesh EnergyReward;

	public tk2dSprite CreditRewardSprite;
	public tk2dSprite UpgradeTokenRewardSprite;
	public tk2dSprite EnergyRewardSprite;

	public tk2dUIScrollableArea ScrollArea;
	public Transform MissionSelectWidgetRoot;
	public GameObject MissionSelectWidgetPrefab;
	public tk2dTextMesh Description;
	public tk2dUIItem CloseButton;

	public float WidgetMargin;

	protected Stage m_stage;
	/// <summary>
	/// The default stats prefix; MissionCompleteDialog replaces it with "Complete".
	/// </summary>
	protected string m_statsType = "Select";
	/// <summary>
	/// Set by a widget click before Close, so Close can skip the cancel event.
	/// </summary>
	protected bool m_missionSelected;

	void Start()
	{
		if (CloseButton != null)
			CloseButton.OnClick += CloseButton_OnClick;

		// The authored scale is captured, the dialog is set to zero scale, and it tweens back over
		// 0.5 seconds.
		Vector3 goalScale = transform.localScale;
		transform.localScale = Vector3.zero;
		HOTween.To(transform, 0.5f, new TweenParms().Prop("localScale", goalScale));
	}

	public void Init(Stage stage)
	{
		m_stage = stage;

		if (Description != null && Description.gameObject != null)
		{
			Description.text = stage.Description;
		}

		// This is the same running layout as the free-play list. With margin 10 and two widgets
		// 100 wide, the widgets sit at X = 10 and 120, and the content length is 230.
		float holderWidth = WidgetMargin;
		foreach (var mission in m_stage.GetEligibleMissions())
		{
			var widgetGO = Util.InstantiateOnParent(MissionSelectWidgetPrefab, MissionSelectWidgetRoot);
			var widget = widgetGO.GetComponent<MissionSelectWidget>();
			float widgetWidth = widget.SelectButton.GetComponent<BoxCollider>().size.x;
			widgetGO.transform.localPosition += new Vector3(holderWidth, 0, 0);
			holderWidth += widgetWidth + WidgetMargin;
			// No locked flag is passed, so every eligible mission's widget can be clicked.
			widget.Init(mission.Machine, m_statsType, mission);
			widget.OnClick += () => {
				if (OnMissionSelect != null)
					OnMissionSelect();
				m_missionSelected = true;
				Close();
			};
		}

		// Reward labels are handled only when CreditReward is assigned. All six objects are hidden
		// first, so only the types present in the stage rewards appear. A repeated reward name
		// overwrites the label instead of adding to it.
		if (CreditReward != null && CreditReward.gameObject != null)
		{
			CreditReward.gameObject.SetActive(false);
			CreditRewardSprite.gameObject.SetActive(false);
			EnergyReward.gameObject.SetActive(false);
			EnergyRewardSprite.gameObject.SetActive(false);
			UpgradeTokenReward.gameObject.SetActive(false);
			UpgradeTokenRewardSprite.gameObject.SetActive(false);

			foreach (var reward in stage.Rewards)
			{
				switch (reward.Name)
				{
					case "Energy":
						EnergyReward.gameObject.SetActive(true);
						EnergyRewardSprite.gameObject.SetActive(true);
						EnergyReward.text = "+" + Util.CreditFormat(reward.Count, false, false, Util.DecimalFormat.NoDecimals, false);
						break;
					case "UpgradeTokens":
						UpgradeTokenReward.gameObject.SetActive(true);
						UpgradeTokenRewardSprite.gameObject.SetActive(true);
						UpgradeTokenReward.text = "+" + Util.CreditFormat(reward.Count, false, false, Util.DecimalFormat.NoDecimals, false);
						break;
					case "Credits":
						CreditReward.gameObject.SetActive(true);
						CreditRewardSprite.gameObject.SetActive(true);
						CreditReward.text = "+" + Util.CreditFormat(reward.Count, false, false, Util.DecimalFormat.NoDecimals, false);
						break;
				}
			}
		}

		// The raw total width is used here, with no scaling.
		ScrollArea.ContentLength = holderWidth;

		// This runs last so overriding LogOpenStats methods see m_stage and the finished layout.
		LogOpenStats();
	}

	protected virtual void LogOpenStats()
	{
		StatsManager.Instance.LogEvent("missionSelectDialogView", new Dictionary<string, object>() {
			{"stage", m_stage.ID}
		});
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

		if (!m_missionSelected)
		StatsManager.Instance.LogEvent("missionSelectDialogCancel", new Dictionary<string, object>() {
			{"stage", m_stage.ID}
		});
	}
}
