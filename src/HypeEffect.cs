/*
 * Spin-reveal effects derive from this class, and each animates the reels in BeginHype. The
 * helpers load effect prefabs by a naming pattern, place instances on reels, on the machine or
 * under a parent transform, and remove them. Every placed instance is tracked in ActiveVFX, so
 * ClearVFX can destroy them together at the end of an effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public abstract class HypeEffect
{
    public ISlotMachine Machine { get; set; }
    public SlotConfig SlotConfig { get; set; }
    public bool IsHit { get; set; }
    public SpinResult Result { get; set; }
    public HypeType Type { get; set; }

    protected List<GameObject> ActiveVFX = new List<GameObject>();

    /// <summary>
    /// The name joins VFX_, the machine name, the lowercased type and the action: config Gold, type
    /// RespinAll and action reelland give VFX_Gold_respinall_reelland. It loads from the current
    /// loader's bundle if one exists, otherwise from Resources; a missing asset yields null, which
    /// the attach helpers ignore.
    /// </summary>
    protected GameObject GetVFX(string action)
    {
        string resourceName = string.Format("VFX_{0}_{1}_{2}", SlotConfig.Name, Type.ToString().ToLower(), action);
        GameObject vfx = null;
        if (SlotLoader.LatestLoader != null)
        {
            vfx = SlotLoader.LatestLoader.Bundle.LoadAsset(resourceName) as GameObject;
        }
        else
        {
            vfx = Resources.Load<GameObject>(resourceName);
        }
        return vfx;
    }

    protected GameObject AttachVFXToReel(GameObject prefab, ReelView reel)
    {
        if (prefab == null)
        {
            return null;
        }
        GameObject vfxInstance = GameObject.Instantiate(prefab) as GameObject;
        // The instance becomes a sibling of the reel at the reel's local position, so it sits over
        // the reel.
        vfxInstance.transform.parent = reel.transform.parent;
        vfxInstance.transform.localPosition = reel.transform.localPosition;
        ActiveVFX.Add(vfxInstance);
        return vfxInstance;
    }

    protected GameObject AttachMachineVFX(GameObject prefab, SlotMachineView view)
    {
        if (prefab == null)
        {
            return null;
        }
        GameObject vfxInstance = GameObject.Instantiate(prefab) as GameObject;
        vfxInstance.transform.parent = view.Content.transform;
        vfxInstance.transform.localPosition = new Vector3(0, 0, 0);
        ActiveVFX.Add(vfxInstance);
        return vfxInstance;
    }

    protected GameObject AttachVFXToParent(GameObject prefab, Transform parent)
    {
        if (prefab == null)
        {
            return null;
        }
        GameObject vfxInstance = GameObject.Instantiate(prefab) as GameObject;
        vfxInstance.transform.parent = parent;
        vfxInstance.transform.localPosition = new Vector3(0, 0, 0);
        ActiveVFX.Add(vfxInstance);
        return vfxInstance;
    }

    protected void RemoveVFX(GameObject instance)
    {
        if (instance == null)
        {
            return;
        }
        ActiveVFX.Remove(instance);
        GameObject.Destroy(instance);
    }

    protected void ClearVFX()
    {
        foreach (GameObject instance in ActiveVFX)
        {
            GameObject.Destroy(instance);
        }
        ActiveVFX.Clear();
    }

    /// <summary>
    /// One random source is shared by all effects.
    /// </summary>
    protected static System.Random Rand = new System.Random();


    public abstract IEnumerator BeginHype(SlotMachineView view);
}
