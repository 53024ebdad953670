/*
 * Waits one frame after Start. It then turns on the masked-render callback for every skeleton
 * renderer that uses a mask material, and plays each symbol animation, spread out along z.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class SpineTester : MonoBehaviour
{
	// Use this for initialization
	void Start() 
    {
        StartCoroutine(SetupMasking());
	}
		
    IEnumerator SetupMasking()
    {
        // Yielding a plain value makes Unity resume the coroutine on the next frame.
        yield return 1;
        var spines = Resources.FindObjectsOfTypeAll<SkeletonRenderer>();

        foreach (var spine in spines)
        {
            if (spine.useMaskMaterial)
            {
                spine.runOnRenderMaskedObjectCallback = true;
            }
        }
		
		
        var animations = FindObjectsOfType<SymbolAnimation>();
        float newZ = 0;
        foreach (var animation in animations)
        {
            animation.transform.Translate(0, 0, newZ);
            // Each animation moves 50 further along its local z than the one before: 0, then 50,
            // then 100.
            newZ += 50;
            var playData = new SymbolAnimation.PaylineAnimationState();
            animation.Play(playData);
        }
    }
}
