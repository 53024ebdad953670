/*
 * Animates a set of ring sprites that spin without end and repeatedly grow in and shrink away. A
 * focus object grows its rings at once and hides them after 2 seconds; any other object waits 2
 * seconds, then first appears at a random spot. From then on, DisplayRings and HideRings schedule
 * each other through Invoke, so rings stay shown for 8 seconds and hidden for 2, and a non-focus
 * object moves to a new random spot on each showing.
 */
using System.Collections.Generic;
using UnityEngine;

public class VFX_ComputerUICircle : MonoBehaviour
{
    public List<GameObject> Rings;
    public bool IsFocusObject = false;

    // Use this for initialization
    void Start ()
    {
        if (IsFocusObject)
        {
            //dump heavy vfx weight in the startup
            StartRotation();
            foreach (GameObject go in Rings)
            {
                if (go != null)
                    LoadRing(go);
            }
            // Invoke finds the method by its name string, so renaming HideRings or DisplayRings
            // silently breaks the cycle.
            Invoke("HideRings", 2);
        }
        else
        {
            StartRotation();
            Invoke("DisplayRings", 2);
        }
        
	}

    void StartRotation()
    {
        foreach (GameObject go in Rings)
        {
            if (go != null)
            {
                DoRotation(go);
            }
        }
    }

    void DisplayRings()
    {
        if(!IsFocusObject)
        {
            // Integer Range excludes the maximum, so x falls in -17 to 16 and y in -6 to 10,
            // always at z 14.
            int x = UnityEngine.Random.Range(-17, 17);
            int y = UnityEngine.Random.Range(-6, 11);
            Vector3 moveTo = new Vector3(x, y, 14.00f);
            transform.position = moveTo;
        }
        foreach (GameObject go in Rings)
        {
            if (go != null)
            {
                LoadRing(go);
            }
        }
        Invoke("HideRings", 8);
        
    }

    void LoadRing(GameObject whichRing)
    {

        // Scale is reset to zero before the relative tween adds 1, so each ring ends at scale 1
        // whatever its previous size.
        whichRing.gameObject.transform.localScale = new Vector3(0, 0, 0);
        float duration = UnityEngine.Random.Range(50, 100) * 0.01f;
        
        Holoville.HOTween.HOTween.To(whichRing.GetComponent<tk2dSprite>().transform, duration, new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(1, 1, 1), true).Ease(Holoville.HOTween.EaseType.EaseInOutCubic));
        
    }
    void DoRotation(GameObject whichRing)
    {
        // A relative turn of -360 to 359 degrees around z is added on each pass.
        int rotation = UnityEngine.Random.Range(-360, 360);
        // The division is integer, so Range(20, 70)/10 gives 2 to 6 and durations are 2.25 to 6.25
        // seconds in whole steps.
        float duration = 0.25f + (UnityEngine.Random.Range(20, 70))/10;
        // The completion callback starts the next turn, which keeps each ring rotating.
        Holoville.HOTween.HOTween.To(whichRing.GetComponent<tk2dSprite>().transform, duration, new Holoville.HOTween.TweenParms().Prop("localRotation", new Vector3(0, 0, rotation), true).Ease(Holoville.HOTween.EaseType.EaseInOutCubic).OnComplete(delegate ()
        {
            DoRotation(whichRing);
        }));
    }

    void HideRings()
    {
        foreach (GameObject go in Rings)
        {
            if (go != null)
            {
                float duration = UnityEngine.Random.Range(50, 100) * 0.01f;
                // The relative tween subtracts 1 on each axis, taking a ring shown at scale 1 down
                // to 0.
                Holoville.HOTween.HOTween.To(go.GetComponent<tk2dSprite>().transform, duration, new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(-1, -1, -1), true).Ease(Holoville.HOTween.EaseType.EaseInOutCubic));
            }
        }

        // Scheduling DisplayRings here closes the show and hide loop.
        Invoke("DisplayRings", 2);
    }
}
