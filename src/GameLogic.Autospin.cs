/*
 * Exposes the autospin flag held by the current screen's slots state machine. Reading it is
 * defensive. Setting it also switches the spin button between its autospin and default states,
 * unless the machine is an AutoSpinSlotsStateMachine.
 */
using UnityEngine;
using Engine;

/*
 * This file just implements autospin behavior. This turns on or 
 * off whether or not the game should autospin.
 */
public partial class GameLogic : MonoBehaviour {
    public bool Autospinning {
        get {
            // Returns false whenever there is no current screen, no SlotMachineView on it, or no
            // SlotsStateMachine behind that view.
            if (CurrentScreen != null) {
                SlotMachineView view = CurrentScreen.GetComponent<SlotMachineView>();
                if (view != null) {
                    SlotsStateMachine ssm = view.GetStateMachine() as SlotsStateMachine;
                    if (ssm != null) {
                        return ssm.Autospinning;
                    }
                }
            }
            return false;
        }
        set {
			// Machines of the AutoSpinSlotsStateMachine type keep their spin button as it is, and
			// only the flag below is written.
			if (!(CurrentScreen.GetComponent<SlotMachineView>().GetStateMachine() is AutoSpinSlotsStateMachine)) {
                if (value) {
                    UI.CurrentSlotMachineUI.SetSpinButtonState("autospin", string.Empty);
                }
                else {
                    UI.CurrentSlotMachineUI.SetSpinButtonState("default", string.Empty);
                }
            }
            (CurrentScreen.GetComponent<SlotMachineView>().GetStateMachine() as SlotsStateMachine).Autospinning = value;
        }
    }
}
