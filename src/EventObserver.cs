/*
 * Relays spin notifications from the assigned SimpleMachineRoot to whatever listens on
 * OnSpinObserver. Start subscribes a lambda to the root's spin event, so SMachineRoot must be set
 * before Start runs.
 */
using UnityEngine;
using Engine;


public class EventObserver : MonoBehaviour {

	public delegate void OnSpinSubscription();
	public OnSpinSubscription OnSpinObserver;

	public delegate void OnTransitionBaseToFreeSubscription();
	public OnTransitionBaseToFreeSubscription OnTransitionBaseToFreeObserver;

	public delegate void OnTransitionFreeToFreeSubscription();
	public OnTransitionFreeToFreeSubscription OnTransitionFreeToFreeObserver;

	public delegate void OnBaseGameStartSubscription();
	public OnBaseGameStartSubscription OnBaseGameStartObserver;

	public delegate void OnFreeSpinStartSubscription();
	public OnFreeSpinStartSubscription OnFreeSpinObserver;

	public SimpleMachineRoot SMachineRoot;

	public void Start() {
			SMachineRoot.OnSpinObserver += 
			(spin) => {
				// The null check skips the call when no listener has subscribed, and the log line
				// runs either way.
				if (OnSpinObserver != null) {
					OnSpinObserver();
				}
				Debug.Log("OnSpinObserved");
			};


		}
}
