/*
 * Bobs a prompt sprite up and down while its scrollable area rests on page pageNumber, and makes
 * it invisible on any other page. Start records the rest position and subscribes to page landings;
 * page 0 shows the prompt at once.
 */
using Holoville.HOTween;
using UnityEngine;

public class ScrollPrompt : MonoBehaviour
{
    public tk2dUIScrollableArea Area;
    public bool pointingRight;
    private bool activated;
    public int pageNumber;
    private Tweener tween;
    private Vector3 startPos;

    private void Start()
    {
        startPos = transform.localPosition;
        Area.OnPageLanded += Area_OnPageLanded;
        if (pageNumber == 0)
            Activate();
        else
            Deactivate();
    }

    private void Area_OnPageLanded(int page)
    {
        if (page == pageNumber)
        {
            Activate();
        }
        else
        {
            Deactivate();
        }
    }

    public void Activate()
    {
        // Landing on the same page again does not restart the bob from the start position.
        if (!activated)
        {
            if (tween != null)
                tween.Kill();

            GetComponent<tk2dSprite>().color = new Color(1, 1, 1, 1);

            transform.localPosition = startPos;

            // A relative move of 5 units down, looped without end in yoyo, so the sprite swings
            // between startPos and 5 below it.
            tween = HOTween.To(transform, 1f, new TweenParms().Prop("localPosition", new Vector3(0, -5, 0), true).Loops(-1).Ease(EaseType.EaseInOutSine));
            tween.loopType = LoopType.Yoyo;

            activated = true;
        }
    }

    public void Deactivate()
    {
        if (tween != null)
            tween.Kill();

        // Hides by setting alpha to 0; the object stays active.
        GetComponent<tk2dSprite>().color = new Color(1, 1, 1, 0);

        activated = false;
    }
}
