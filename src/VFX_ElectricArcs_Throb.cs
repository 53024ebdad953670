/*
 * Keeps two arc sprites flickering: the ArcGraphics objects are hidden and serve only as a pool of
 * frame ids, and every 0.09 s both sprites take a random frame and random flips.
 */
using System.Collections.Generic;
using UnityEngine;

public class VFX_ElectricArcs_Throb : MonoBehaviour {

    public tk2dSprite ArcSprite1;
    public tk2dSprite ArcSprite2;

    public List<GameObject> ArcGraphics;

    public List<int> IDs;

    // Use this for initialization
    void Awake () {
        foreach(GameObject go in ArcGraphics)
        {
            go.SetActive(false);
            IDs.Add(go.GetComponent<tk2dSprite>().spriteId);
        }
        DisplayArc();
        
    }

    void DisplayArc()
    {
        // The two sprites pick independently, so both can show the same frame.
        int spriteIndex = UnityEngine.Random.Range(0, IDs.Count);

        int spriteIndexB = UnityEngine.Random.Range(0, IDs.Count);

        ArcSprite1.spriteId = IDs[spriteIndex];
        ArcSprite2.spriteId = IDs[spriteIndexB];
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

        ArcSprite1.transform.localRotation = Quaternion.Euler(xRot, zRot, 0);
        // The second sprite gets the negated angles, so it turns -180 degrees wherever the first
        // turns 180.
        ArcSprite2.transform.localRotation = Quaternion.Euler(-1 * xRot, -1 * zRot, 0);


        // Rescheduling itself by name repeats the flicker every 0.09 s; renaming the method would
        // break the loop.
        Invoke("DisplayArc", .09f);
    }
}
