/*
 * Each time the object is enabled, moves Target through Positions with one localPosition tween per
 * point. The Duration is split equally, and every start is offset by Delay. The sequence repeats
 * without end or plays once, and the one built before is killed after the new one starts.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class VFX_TweenLineSimple : MonoBehaviour {
	public GameObject Target;

	public float Duration = 1f;
	public float Delay = 0;
	public EaseType EaseType = EaseType.Linear;
	public List<Vector3> Positions;
	public bool Loop = true;
	public bool ReplayOnActivate = true;
	private Sequence LastSequence { get; set; }
	
	// Use this for initialization
	void OnEnable () {
		var mySequence = new Sequence();
		// In HOTween, -1 loops makes the sequence repeat without end.
		if (Loop) { mySequence.loops = -1; }
		else { mySequence.loops = 1; }

		// With Duration 1 and four positions, each step lasts 0.25s and the steps start at 0,
		// 0.25, 0.5 and 0.75 plus Delay.
		var singleDuration = Duration / Positions.Count;
		var count = 0;
		foreach (var pos in Positions)
		{
			mySequence.Insert(singleDuration * count + Delay, 
			                  HOTween.To(Target.transform, singleDuration, 
			           new TweenParms().Prop("localPosition", pos).Ease(EaseType)
			           ));
			count++;
		}
		mySequence.Play();
		KillSequence();
		LastSequence = mySequence;
	}

	void KillSequence()
	{
		if (LastSequence != null)
		{
			LastSequence.Kill();
			LastSequence = null;
		}
	}

	void OnDestroy()
	{
		KillSequence();
	}
}
