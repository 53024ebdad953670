/*
 * Empty virtual hooks for feature UI: refresh, anticipation coroutine, reset.
 */
using UnityEngine;
using System.Collections;

public class BasicFeatureUI : MonoBehaviour
{
	public virtual void UpdateUI() { }

	public virtual IEnumerator CoShowAnticipation(int index) { yield break; }

	public virtual void Reset() { }
}
