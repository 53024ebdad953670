/*
 * Scrolls a container sideways so one page at a time comes into view. Start records, for each
 * page, the container x that shows it, along with the container's starting position. TurnLeft and
 * TurnRight step PageIndexPointer and start LerpTowards. Both ignore input while a turn is running
 * or when already at either end of the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PageTurner : MonoBehaviour
{
    public List<GameObject> Pages;
    public GameObject ScrollContainer;
    public float TurnTime;

    private Coroutine LerpTowardsCoroutine;
    private Vector3 OriginalPos;
    private Dictionary<GameObject, float> Locations = new Dictionary<GameObject, float>();
    private int PageMaxIndex;
    /// <summary>
    /// Index of the page being shown or moved to, starting at 0, the first page.
    /// </summary>
    private int PageIndexPointer;
    public void Start () {
        PageMaxIndex = Pages.Count - 1;
        foreach (var page in Pages)
        {
            // The stored value is the page's negated x. With the container starting at x 0, a page
            // at x 20 lands at x 0 once the container reaches -20. A page listed twice makes
            // Dictionary.Add throw.
            Locations.Add(page, -page.transform.position.x);
        }
        OriginalPos = ScrollContainer.transform.position;
    }

    public void TurnLeft()
    {
        // A non-null LerpTowardsCoroutine means a turn is under way. Only the end of LerpTowards
        // clears it.
        if(PageIndexPointer <= 0 || LerpTowardsCoroutine != null)
        {
            return;
        }
        PageIndexPointer--;
        LerpTowardsCoroutine = StartCoroutine(LerpTowards(Pages[PageIndexPointer]));
    }

    public void TurnRight()
    {
        if(PageIndexPointer >= PageMaxIndex || LerpTowardsCoroutine != null)
        {
            return;
        }
        PageIndexPointer++;
        LerpTowardsCoroutine = StartCoroutine(LerpTowards(Pages[PageIndexPointer]));
    }
    
    IEnumerator LerpTowards(GameObject target)
    {
        Vector3 startingPos = ScrollContainer.transform.position;
        Vector3 endingPos = new Vector3(Locations[target], OriginalPos.y, startingPos.z);

        float timer = 0;

        // The lerp fraction stays below 1 inside the loop, so the exact end position is set
        // afterwards. y returns to OriginalPos.y while z stays where it was.
        while (timer < TurnTime)
        {
            Vector3 targetPos = Vector3.Lerp(startingPos, endingPos, timer / TurnTime);
            ScrollContainer.transform.position = targetPos;

            timer += Time.deltaTime;
            yield return null;
        }

        ScrollContainer.transform.position = endingPos;
        LerpTowardsCoroutine = null;
    }
    
    
}
