/*
 * WaitSeconds after start, deactivates the GameObject of Root's main machine view and of every
 * secondary machine's view.
 */
using UnityEngine;
using System.Collections;

public class SetAllMachinesInactiveScript : MonoBehaviour {
	public SimpleMachineRoot Root;
    public float WaitSeconds;
	
	private SimpleTransition TransitionToUse;
	
	IEnumerator Start () {
		yield return new WaitForSeconds(WaitSeconds);
	
		var MainMachine = Root.MainMachineView.gameObject;
		MainMachine.SetActive(false);
		
		foreach (SimpleMachineRoot.SecondaryMachine m in Root.SecondaryMachines) {
			var View = m.View;
			var ViewGameObject = View.gameObject;
			ViewGameObject.SetActive(false);
		}
	}
}
