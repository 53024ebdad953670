/*
 * Destroys its GameObject KillTime seconds after Start, timed by a HOTween sequence interval.
 */
using UnityEngine;
using Holoville.HOTween;

public class GenericSyncHiddenAnimation : MonoBehaviour
{
	public float KillTime;

	private void Start()
	{	
		Sequence durationSequence = new Sequence();

		durationSequence.AppendInterval(KillTime);

		durationSequence.AppendCallback(delegate {
			Destroy(gameObject);
		});

		durationSequence.Play();
	}
}
