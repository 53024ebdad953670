/*
 * Animates a scrolling readout effect: each row slides right from a fixed x, then the object steps
 * down one row and repeats. After minLines rows it may jump back to the top row at random, and at
 * maxLines it always does.
 */
using UnityEngine;

public class VFX_ComputerText: MonoBehaviour {

    Vector3 initLoc;
    /// <summary>
    /// Counts rows drawn since the last return to the starting row.
    /// </summary>
    int lineCount = 0;
    
    public int minLines;
    public int maxLines;
    public float spacing;


	// Use this for initialization
	void Start () {
                
        initLoc = transform.localPosition;
        DrawLine();
	}
	

	// Update is called once per frame
	void Update () {
		
	}

    void DrawLine()
    {
        // Each row sits spacing/10 below the current one, so a spacing of 5 steps down 0.5 units.
        float y = (this.transform.localPosition.y - spacing/10);
        // Once more than minLines rows are drawn, Range(1, 5) returns 1 to 4, giving a one-in-four
        // chance to return to the top.
        if ((lineCount > minLines) && (UnityEngine.Random.Range(1, 5) == 1))
        {
            y = initLoc.y;
            lineCount = 0;
        }
        if (lineCount >= maxLines)
        {
            y = initLoc.y;
            lineCount = 0;
        }
        float x = initLoc.x;
        float z = initLoc.z;

        Vector3 moveTo = new Vector3(x, y, z);
        transform.localPosition = moveTo;

        float duration = GetRandomDuration();
        // Travel is always 6 units per second, so longer durations slide further.
        float endloc = duration * 6;

        // The relative tween adds endloc to x, and its completion callback draws the next row, so
        // the loop repeats on its own.
        Holoville.HOTween.HOTween.To(transform, duration, new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(endloc, 0, 0), true).Ease(Holoville.HOTween.EaseType.Linear).OnComplete(delegate ()
        {
            DrawLine();
        }));
        lineCount++;
    }

    float GetRandomDuration()
    {
        float duration = 0;
        // Integer Range excludes 25, so durations run from 0.5 to 2.4 seconds.
        int nextDur = UnityEngine.Random.Range(5, 25);
        duration = nextDur * 0.1f;
        return duration;
    }

    bool DoReturn()
    {
        if (UnityEngine.Random.Range(1, 10) == 1)
            return true;
        return false;
    }
}
