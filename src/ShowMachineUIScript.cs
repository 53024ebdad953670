/*
 * After an optional delay, shows or hides the current slot machine UI and the tournament window's
 * parent, following Visible. It stops quietly if UILogic or the current machine UI is missing.
 */
using UnityEngine;
using System.Collections;

public class ShowMachineUIScript : MonoBehaviour {
	public bool Visible;
    public float DelaySeconds;
	
	IEnumerator Start () {
        if (DelaySeconds > 0)
            yield return new WaitForSeconds(DelaySeconds);

		var UI = FindObjectOfType<UILogic>();
		
		if (UI == null)
			yield break;
		
		if (UI.CurrentSlotMachineUI == null)
			yield break;
				
		UI.CurrentSlotMachineUI.gameObject.SetActive(Visible);
		
		if(UI.TournamentWindow != null)
		{
			// The tournament window's parent is toggled rather than the window itself.
			var Parent = UI.TournamentWindow.transform.parent;
			if (Parent != null)
			{
				Parent.gameObject.SetActive(Visible);
			}
		}
	}

}
