/*
 * Shows or hides the current slot machine UI object. The work is done in OnSkippedOrCompleted, so
 * a skip applies the visibility just as completion does. With no UILogic or no current machine UI,
 * nothing changes.
 */
using UnityEngine;

public class ShowMachineUIOperation : MachineOperation
{   
    public ShowMachineUIOperation(bool visible)
    {
        Skippable = true;
        Visible = visible;
    }

    private bool Visible { get; set; }

    protected override void OnSkippedOrCompleted()
    {
        //Find UILogic
        UILogic ui_logic = UnityEngine.Object.FindObjectOfType<UILogic>();
        if (ui_logic == null)
            return;

        //Find SlotMachineUI
        if (ui_logic.CurrentSlotMachineUI == null)
            return;

        //toggle SlotMachineUI
        ui_logic.CurrentSlotMachineUI.gameObject.SetActive(Visible);
    }
    
}
