/*
 * Builds a page of mission and stage shortcuts that act through MissionManager and StageManager.
 * Stage jumps complete each earlier stage that is not yet completed and then reload the
 * LobbyLoader scene; when no target stage is found, nothing is completed or reloaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdminMissionPage : AdminPage {
	private const string MISSION_TITLE = "Missions";

	private List<List<AdminElement>> Rows;
	
	private string StageTarget = string.Empty;
	
	public AdminMissionPage(AdminController controller) : base(controller) {
		Rows = new List<List<AdminElement>>();
		
		Rows.Add(
			new List<AdminElement> {
				new AdminElement(AdminElementType.BUTTON, 
					text: "Complete Active Mission", 
					handler: (AdminElement element) => 
					{
						// Does nothing when no mission is active.
						if (MissionManager.Instance.ActiveMission != null)
						{
							MissionManager.Instance.CompleteActiveMission();
						}
					}
				)
			}
		);
		
		Rows.Add(
			new List<AdminElement> {
				new AdminElement(AdminElementType.BUTTON, 
					text: "Unlock All Machines (reloads Lobby)", 
					handler: (AdminElement element) =>
					{
						// Keeps the ID of the last locked machine-unlock stage in enumeration
						// order. If none is found, it stays 0 and the handler does nothing.
						int unlockStageID = 0;
						foreach (Stage stage in StageManager.Instance.Stages)
						{
							Stage.StageState currentState = StageManager.Instance.GetCurrentState( stage );
							
							if (currentState == Stage.StageState.Locked && stage.Type == Stage.StageType.MachineUnlock)
							{
								unlockStageID = stage.ID;
							}
						}
						
						if (unlockStageID > 0)
						{
							foreach (Stage stage in StageManager.Instance.Stages)
							{
								Stage.StageState currentState = StageManager.Instance.GetCurrentState( stage );
								
								// Completes every stage up to and including the chosen unlock
								// stage.
								if (currentState != Stage.StageState.Completed && stage.ID <= unlockStageID)
								{
									StageManager.Instance.CompleteStage(stage, true);
								}
							}
							
							Application.LoadLevel("LobbyLoader");
						}
					}
				)
			}
		);
		
		AdminElement stageField = new AdminElement(AdminElementType.TEXT_FIELD, text: StageTarget);

		Rows.Add(
			new List<AdminElement> {
				stageField,
				new AdminElement(AdminElementType.BUTTON, 
					text: "Skip to Stage (reloads Lobby)", 
					handler: (AdminElement element) =>
					{
						StageTarget = stageField.Text;

						int stageID;
						// Text that does not parse leaves stageID at 0, so nothing happens.
						// Example: "5" completes each uncompleted stage with an ID from 1 to 4 and
						// leaves stage 5 open.
						int.TryParse(StageTarget, out stageID);
						
						if (stageID > 0)
						{
							foreach (Stage stage in StageManager.Instance.Stages)
							{
								Stage.StageState currentState = StageManager.Instance.GetCurrentState( stage );
								
								if (currentState != Stage.StageState.Completed && stage.ID < stageID)
								{
									StageManager.Instance.CompleteStage(stage, true);
								}
							}
							
							Application.LoadLevel("LobbyLoader");
						}
					}
				)
			}
		);
	}
	
	#region AdminPage Implementation

	protected override string GetTitle() 
	{
		return MISSION_TITLE;
	}
	
	protected override void Draw() 
	{
		DrawElements(Rows, isScrollable: false);
	}

	#endregion
}
