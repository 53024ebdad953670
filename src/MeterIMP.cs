/*
 * Meter that lights one object from meterObjects per step. Initialize restores the lit count from
 * the player's namespaced resource, and IncrementIndicator lights the next object. Complete pulses
 * the Goal image, and Reset hides all objects and restarts at zero.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;


// Experimental Meter Mark Type to create new meters easily

public class MeterIMP :  InMachineProgressMeter
{	
	// Reached Goal Image
	public GameObject Goal;
	
	// Collection Of Images
	public GameObject[] meterObjects;
	protected int m_count;


	public override void Initialize(string machineName)
	{
		base.Initialize (machineName);

		// A stored count of 3 lights objects 0 to 2; the count must not exceed the length of
		// meterObjects.
		m_count = (int) UserManager.Instance.User.GetResource(NamespacedResource).Count;
		Debug.Log(m_count);
		for(int i = 0 ;i < m_count ; i++)
		{	
			meterObjects[i].SetActive(true);

		}

	
	}

	public override void IncrementIndicator ()
	{
		// m_count is the index of the next unlit object.
		meterObjects[m_count].SetActive (true);
		m_count++;
	}
	
	public override void Complete ()
	{
		StartCoroutine(CompletionAnimation());
	}
	
	protected virtual IEnumerator CompletionAnimation()
	{
		// Loops(-1) with Yoyo scales Goal to 1.2 and back without end, until the Kill after
		// CompletionAnimationTime.
		Tweener loop = HOTween.To(Goal.transform, 1f, 
		                          new TweenParms().Prop("localScale", new Vector3(1.2f,1.2f,1.2f)).Loops(-1));
		loop.loopType = LoopType.Yoyo;
		
		yield return new WaitForSeconds(CompletionAnimationTime);
		HOTween.Kill(Goal.transform);
		yield return null;
	}


	public override void Reset ()
	{
		foreach(GameObject go in meterObjects)
		{
			go.SetActive(false);
			}
		m_count = 0;
	}

}
