/*
 * WaitSeconds after start, asks Root.Logic for the machine that is valid for the current user's
 * BetAmount, looks up that machine's view through Root and activates the view's GameObject.
 */
using UnityEngine;
using System.Collections;
using Engine;

public class SetCorrectMachineActiveScript : MonoBehaviour {
	public SimpleMachineRoot Root;
    public float WaitSeconds;
	
	private SimpleTransition TransitionToUse;
	
	IEnumerator Start () {
		yield return new WaitForSeconds(WaitSeconds);
	
		var user = UserManager.Instance.User;
		var ChangedMachine = Root.Logic.GetValidMachine(user.BetAmount);
		var Feature = Root.GetMachineViewForMachine(ChangedMachine);
		var FeatureGameObject = Feature.gameObject;
		FeatureGameObject.SetActive(true);
	}
}
