/*
 * Flashes a set of arc sprites: each time, an arc takes a random frame from a pool of sprite ids
 * and a random flip, turns fully opaque, then fades out over 0.3 s before flashing again. The
 * arcs' first fades are staggered by 0.1 s each.
 */
using System.Collections.Generic;
using UnityEngine;

public class VFX_ElectricArcs : MonoBehaviour {
    public List<GameObject> Arcs;
    /// <summary>
    /// Any entries set in the inspector stay in this pool alongside the arc ids added in Awake.
    /// </summary>
    public List<int> IDs;
    float flashLength = .1f;
	void Awake ()
    {
        int arcNum = 0;
        foreach (GameObject go in Arcs)
        {
            // Each arc's id is added just before that arc's first DisplayArc call, so at that
            // moment an arc can only pick from the ids added so far.
            tk2dSprite thissprite = go.GetComponent<tk2dSprite>();
            IDs.Add(thissprite.spriteId);
            Color colb = new Color(thissprite.color.r, thissprite.color.g, thissprite.color.b, 0f);
            thissprite.color = colb;
            // Arc N waits N times 0.1 s before its first fade, so the arc at index 2 waits 0.2 s.
            DisplayArc(Arcs[arcNum], (flashLength * arcNum));
            arcNum++;
        }
	}

    void DisplayArc(GameObject arc, float initDelay)
    {
        tk2dSprite thissprite = arc.GetComponent<tk2dSprite>();
        int spriteIndex = UnityEngine.Random.Range(0, IDs.Count);
        

        thissprite.spriteId = IDs[spriteIndex];
        int xRot = 0;
        if (UnityEngine.Random.value < .5f)
        {
            xRot = 0;
        }
        else
        {
            xRot = 180;
        }
        int zRot = 0;
        if (UnityEngine.Random.value < .5f)
        {
            zRot = 0;
        }
        else
        {
            zRot = 180;
        }

        // Independent 0 or 180 degree turns about the x and y axes mirror the frame in four
        // possible ways.
        arc.transform.localRotation = Quaternion.Euler(xRot, zRot, 0);
        Color colb = new Color(thissprite.color.r, thissprite.color.g, thissprite.color.b, 0f);
        Color colf = new Color(thissprite.color.r, thissprite.color.g, thissprite.color.b, 1f);
        thissprite.color = colf;
        // Finishes any tween still running on this sprite before the new fade begins.
        Holoville.HOTween.HOTween.Complete(thissprite);
        
        Holoville.HOTween.HOTween.To(thissprite, (flashLength * 3), new Holoville.HOTween.TweenParms().Prop("color", colb).Delay(initDelay).OnComplete(delegate ()
        {
            // Range(0,10) gives 0 to 9, so the next flash waits 0 to 0.09 s after the fade ends.
            float nextTime = UnityEngine.Random.Range(0,10) *.01f;
            DisplayArc(arc, nextTime);
        }));
    }
}
