/*
 * Invokes a single assignable callback each time the component is enabled, if one is set.
 */
using UnityEngine;

public class OnEnabledBroadcaster : MonoBehaviour
{
	public delegate void OnEnabledBroadcast();

	public OnEnabledBroadcast OnEnabledReciever;

	public void OnEnable()
	{
		if (OnEnabledReciever != null)
		{
			OnEnabledReciever();
		}
	}}
