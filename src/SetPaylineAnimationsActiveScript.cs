/*
 * WaitSeconds after start, sets the GameObject of every FastLineRenderer under Root to IsActive.
 */
using UnityEngine;
using System.Collections;
using DigitalRuby.FastLineRenderer; 

public class SetPaylineAnimationsActiveScript : MonoBehaviour {
	public bool IsActive;
	public SimpleMachineRoot Root;
    public float WaitSeconds;
	
	private SimpleTransition TransitionToUse;
	
	IEnumerator Start () {
		yield return new WaitForSeconds(WaitSeconds);
	
		// Passing true includes inactive children, so hidden renderers can be turned back on.
		var LineRenderers = Root.GetComponentsInChildren<FastLineRenderer>(true);
		foreach (var LineRenderer in LineRenderers) {
			var Game = LineRenderer.gameObject;
			Game.SetActive(IsActive);
		}
	}
}
