/*
 * A single selectable machine tile. Init sets the machine art, the lock state and an icon for the
 * mission type. A click runs a coroutine on a shared runner: it raises OnClick, starts the
 * mission, logs selection stats, waits half a second, closes all dialogs and loads the machine.
 * The coroutine runs on the runner, not on this widget, so it is not tied to the widget's
 * lifetime, and OnClick closes the parent dialog before the wait.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MissionSelectWidget : MonoBehaviour
{
	public event Action OnClick;

	public tk2dSprite MachineImage;
	public tk2dSprite LockIcon;
	public tk2dSprite MissionIcon;
	public tk2dUIItem SelectButton;
	public GameObject SelectButtonContainer;

	protected string m_machine;
	protected string m_statsType;
	protected Mission m_mission;
	protected bool m_locked = false;

	void Start()
	{
		if (SelectButton != null)
			SelectButton.OnClick += () => { UnityRunner.Instance.StartCoroutine(SelectButton_OnClick()); };
	}

	public void Init(string machine, string statsType, Mission mission = null, bool locked = false)
	{
		m_machine = machine;
		m_statsType = statsType;
		m_mission = mission;
		m_locked = locked;

		if (MachineImage != null && MachineImage.gameObject != null)
		{
			MachineImage.SetSprite(m_machine + "_Framed");
		}
		if (LockIcon != null && LockIcon.gameObject != null)
		{
			// When LockIcon is assigned, a locked tile shows it and hides the select button
			// container.
			LockIcon.gameObject.SetActive(locked);
			if (SelectButtonContainer != null)
			{
				SelectButtonContainer.SetActive(!locked);
			}
		}
		if (m_locked)
		{
			// Locked tiles are greyed by halving the RGB of the tint.
			MachineImage.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		}
		if (m_mission == null)
		{
			MissionIcon.gameObject.SetActive(false);
		}
		else if (MissionIcon != null && MissionIcon.gameObject != null)
		{
			// Payline-only collect missions use the "WinSymbols" sprite. WinCredits missions
			// during FreeSpin or Bonus use "FreespinWin" or "BonusWin". Every other case uses the
			// mission type string as the sprite name.
			if (m_mission.Type == "CollectSymbols")
			{
				if (((CollectSymbolsMission)m_mission).OnlyOnWin)
				{
					MissionIcon.SetSprite("WinSymbols");
				}
				else
				{
					MissionIcon.SetSprite(m_mission.Type);
				}
			}
			else
			{
				string missionName = m_mission.Type;
				if (m_mission.Type == "WinCredits")
				{
					var winCreditsMission = m_mission as WinCreditsMission;
					switch (winCreditsMission.During)
					{
						case WinCreditsMission.DuringType.FreeSpin:
							missionName = "FreespinWin";
							break;
						case WinCreditsMission.DuringType.Bonus:
							missionName = "BonusWin";
							break;
					}
				}
				MissionIcon.SetSprite(missionName);
			}
		}
	}

	IEnumerator SelectButton_OnClick()
	{
		// A locked tile ignores clicks completely: no event, no mission start and no stats.
		if (m_locked)
			yield break;
		if (OnClick != null)
			OnClick();

		var selectStats = new Dictionary<string, object>() {
			{"machine", m_machine}
		};
		if (m_mission != null)
		{
			MissionManager.Instance.StartMission(m_mission);
			selectStats["stage"] = m_mission.Stage.ID;

			var missionData = MissionManager.Instance.GetMissionData(UserManager.Instance.User, m_mission);
			selectStats["mission_type"] = m_mission.Type;
			selectStats["current_value"] = missionData.Progress;
			selectStats["goal_value"] = missionData.Goal;
			if (m_mission is CollectSymbolsMission)
			{
				var symbolMission = (CollectSymbolsMission)m_mission;
				selectStats["symbol"] = symbolMission.Symbol;
				selectStats["is_payline_only"] = symbolMission.OnlyOnWin;
			}
		}

		// The event name comes from the stats type: "Select" gives "missionSelectDialogSelect" and
		// "FreePlay" gives "missionFreePlayDialogSelect".
		StatsManager.Instance.LogEvent(string.Format("mission{0}DialogSelect", m_statsType), selectStats);

		yield return new WaitForSeconds(0.5f);

		// The machine's bundle is looked up by name so that its load type can be passed to
		// LoadSlotLevel.
		var bundle = ConfigManager.Instance.Bundles.Find(b => (b.Name == m_machine));

		// Find and close the AMT
		UILogic ui = FindObjectOfType<UILogic>();
		// Open dialogs and the modal background are cleared before the slot level loads.
		if (ui != null)
		{
			ui.DialogManager.CloseAllDialogs();
			ui.HideModalBG();
		}

		Util.LoadSlotLevel(m_machine, bundle.LoadType);
	}
}
