/*
 * Shown after a stage is completed: it stores the completed stage and mission, then reuses the
 * mission-select dialog for the next stage. Init stores these before calling base.Init, because
 * base.Init ends by calling LogOpenStats, which reads them. The overrides add completion
 * analytics: a view event with the previous stage's reward totals, and pipeline open and close
 * events when the experiment value is above zero.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using System.Linq;

public class MissionCompleteDialog : MissionSelectDialog
{
	protected Stage m_previousStage;
	protected Mission m_previousMission;

	public void Init(Stage previousStage, Mission previousMission, Stage newStage)
	{
		m_previousStage = previousStage;
		m_previousMission = previousMission;
		// This is set before base.Init so that every widget created there logs its selection as
		// "missionCompleteDialogSelect".
		m_statsType = "Complete";
		base.Init(newStage);
	}

	protected override void LogOpenStats()
	{
		// With no completed mission this override logs nothing at all, not even the base view
		// event, because it replaces the base LogOpenStats.
		if (m_previousMission == null)
			return;
		var missionData = MissionManager.Instance.GetMissionData(UserManager.Instance.User, m_previousMission);
		// Each reward total sums every resource of that name in the previous stage's rewards.
		// Repeated entries add up, and a missing type logs 0.
		var logData = new Dictionary<string, object>() {
			{"completed_stage", m_previousStage.ID},
			{"next_stage", m_stage.ID},
			{"completed_machine", m_previousMission.Machine},
			{"completed_mission_type", m_previousMission.Type},
			{"completed_goal_value", missionData.Goal},
			{"reward_credits", m_previousStage.Rewards.Where(resource => resource.Name == "Credits").Sum(resource => resource.Count)},
			{"reward_energy", m_previousStage.Rewards.Where(resource => resource.Name == "Energy").Sum(resource => resource.Count)},
			{"reward_upgradeTokens", m_previousStage.Rewards.Where(resource => resource.Name == "UpgradeTokens").Sum(resource => resource.Count)}
		};
		// The symbol fields are added only for collect-symbol missions.
		if (m_previousMission is CollectSymbolsMission) {
			var symbolMission = (CollectSymbolsMission)m_previousMission;
			logData["completed_symbol"] = symbolMission.Symbol;
			logData["completed_is_payline_only"] = symbolMission.OnlyOnWin;
		}

		// The pipeline event is sent only when the experiment value is above zero.
		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
		{
			PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>()
			{
				{"domain", m_previousMission.Machine},
				{"kingdom", "missionComplete"},
				{"phylum", "open"},
			});
		}

		StatsManager.Instance.LogEvent("missionCompleteDialogView", logData);
	}

	public override void Close()
	{
		// The close handler subscribed in the base Start is removed before base.Close runs.
		if (CloseButton != null && CloseButton.gameObject != null)
			CloseButton.OnClick -= CloseButton_OnClick;

		base.Close();

		// This uses the same null check on the previous mission as LogOpenStats, so the open and
		// close pipeline events pair up.
		if (m_previousMission != null && UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
		{
			PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>()
			{
				{"domain", m_previousMission.Machine},
				{"kingdom", "missionComplete"},
				{"phylum", "close"},
			});
		}

		// The cancel event fires only if no widget click set m_missionSelected before closing.
		if (!m_missionSelected)
		StatsManager.Instance.LogEvent("missionCompleteDialogCancel", new Dictionary<string, object>() {
			{"completedStage", m_previousStage.ID},
			{"nextStage", m_stage.ID}
		});
	}
}
