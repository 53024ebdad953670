/*
 * On enable, starts a fresh Effects list and spawns one copy of VFX, parented to this transform,
 * or to its parent when World is set. On disable, destroys every tracked copy. SpawnEffectAt can
 * add more copies, which are tracked for the same cleanup.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnVFXScript : MonoBehaviour {
	public List<GameObject> Effects { get; set; }
	public GameObject VFX;
	public bool World = false;
	
	void OnEnable()
	{
		Effects = new List<GameObject>();
		if (VFX != null)
		{
			var position = VFX.transform.position;
			SpawnEffectAt(position);
		}
	}

	void OnDisable()
	{
		if(VFX != null)
		{
			CleanEffects();
		}
	}

	void CleanEffects()
	{
		int count = Effects.Count;
		for (int i = 0; i < count; i++) 
		{
			var effect = Effects[i];
			Destroy(effect);
		}
		Effects.Clear();
	}

	public void SpawnEffectAt(Vector3 position)
	{
		if (VFX != null)
		{
			var effect = Util.InstantiateOnParent(VFX, World ? transform.parent : transform);
			// The position passed in is applied as a local position under the chosen parent.
			// OnEnable passes VFX's world position.
			effect.transform.localPosition = position;
			Effects.Add(effect);
		}
	}
}
