/*
 * On wake, shows how many free spins the last spin re-awarded, reading the count from the first
 * active secondary machine reached through the scene's UILogic.
 */
using System.Linq;
using UnityEngine;
using Engine;

public class UpdateRetriggerSpinCountText : MonoBehaviour
{
    public tk2dTextMesh retriggerText;
    
	private void Awake ()
    {
		if(retriggerText != null)
        {
            var UI = FindObjectOfType<UILogic>();
            if(UI != null)
            {
                // Only a secondary machine whose view object is itself active counts; if none is
                // active, the text is left unchanged.
                SimpleMachineRoot.SecondaryMachine machine = UI.SimpleRoot.SecondaryMachines.FirstOrDefault(delegate(SimpleMachineRoot.SecondaryMachine candidate)
                {
                    return candidate.View.gameObject.activeSelf == true;
                });
                if(machine != null)
                {
                    // Stays 0 when the view is not a SimpleMachineView, so the text then reads
                    // "+0".
                    double retriggers = 0;
                    if (machine.View is SimpleMachineView)
                    {
                        SimpleMachineView view = (SimpleMachineView)machine.View;
                        var resources = view.LastSpinResult.Spin.AllWinnings();
                        retriggers = view.GetCurrentRetriggerAmount(resources);

                        // A single retrigger on a PersistentStateMachine hides the grandparent
                        // object, though the text below is still written.
                        if (retriggers == 1 && machine.View.Machine is PersistentStateMachine)
                        {
                            gameObject.transform.parent.parent.gameObject.SetActive(false);
                        }
                    }
                    
                    // A count of 3 gives "+3", then "Free" and "Spins" on their own lines.
                    retriggerText.text = "+" + retriggers + "\nFree\nSpins";
                }
            }
        }
	}
}
