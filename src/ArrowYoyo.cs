/*
 * At Start, sets each assigned arrow bouncing along its local x axis by its own offset, one second
 * per leg, back and forth without end.
 */
using UnityEngine;

public class ArrowYoyo : MonoBehaviour
{
    public GameObject LeftArrow;
    public GameObject RightArrow;
    public float LeftArrowBounceOffset;
    public float RightArrowBounceOffset;

    private Vector3 LeftArrowStartPos;
    private Vector3 LeftArrowEndPos;
    private Vector3 RightArrowStartPos;
    private Vector3 RightArrowEndPos;

    private void Start()    {
        // Either arrow may be left unassigned, and then only the assigned one animates.
        if (LeftArrow != null)
        {
            LeftArrowStartPos = LeftArrow.transform.localPosition;
            // The end point keeps y and z and moves only x by the offset; e.g. x 10 with offset -5
            // bounces between 10 and 5.
            LeftArrowEndPos = new Vector3(LeftArrow.transform.localPosition.x + LeftArrowBounceOffset, LeftArrow.transform.localPosition.y, LeftArrow.transform.localPosition.z);
            // Loops(-1) repeats forever, and Yoyo plays every other cycle in reverse, so the arrow
            // glides back to where it started before moving out again.
            Holoville.HOTween.HOTween.To(LeftArrow.transform, 1f, new Holoville.HOTween.TweenParms().Prop("localPosition", LeftArrowEndPos).Loops(-1, Holoville.HOTween.LoopType.Yoyo));
        }

        if (RightArrow != null)
        {
            RightArrowStartPos = RightArrow.transform.localPosition;
            RightArrowEndPos = new Vector3(RightArrow.transform.localPosition.x + RightArrowBounceOffset, RightArrow.transform.localPosition.y, RightArrow.transform.localPosition.z);
            Holoville.HOTween.HOTween.To(RightArrow.transform, 1f, new Holoville.HOTween.TweenParms().Prop("localPosition", RightArrowEndPos).Loops(-1, Holoville.HOTween.LoopType.Yoyo));
        }
    }
}
