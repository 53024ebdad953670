/*
 * SimpleHypeEffect is the base for coroutine-driven reel hype effects. It loads VFX prefabs by a
 * machine, type and action key, places instances on reels or the machine view, and tracks them in
 * ActiveVFX so ClearVFX can destroy them together. SimpleSuperSpin builds on it: it starts machine
 * and per-reel effects, speeds up even reels, then stops each reel in turn with a landing effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public abstract class SimpleHypeEffect
{
    public SimpleMachineView View { get; set; }
    public Engine.SpinResult Result { get; set; }
    public Engine.HypeType Type { get; set; }

    protected List<GameObject> ActiveVFX = new List<GameObject>();
    protected GameObject GetVFX(string action)
    {
        // The key is "VFX_", the config name, the lowercased hype type and the action, joined by
        // underscores.
        var key = string.Format("VFX_{0}_{1}_{2}", View.Machine.Config.Name, Type.ToString().ToLower(), action);
        var vfx = View.LoadAsset<GameObject>(key);
        return vfx;
    }

    /// <summary>
    /// A null prefab yields null and nothing is tracked. The instance is parented to the reel's
    /// parent at the reel's local position, so it does not inherit the reel's own transform.
    /// </summary>
    protected GameObject AttachVFXToReel(GameObject prefab, SimpleReelView reel)
    {
        if (prefab == null) { return null;  }
        var vfx = Util.InstantiateOnParent(prefab, reel.transform.parent);
        vfx.transform.localPosition = reel.transform.localPosition;
        ActiveVFX.Add(vfx);
        return vfx;
    }

    protected GameObject AttachMachineVFX(GameObject prefab)
    {
        if (prefab == null) { return null; }
        var vfx = Util.InstantiateOnParent(prefab, View.transform);
        vfx.transform.localPosition = Vector3.zero;
        ActiveVFX.Add(vfx);
        return vfx;
    }

    public abstract IEnumerator Process();

    /// <summary>
    /// A single static generator is shared by every hype effect instance.
    /// </summary>
    protected static System.Random Rand = new System.Random();

    public Engine.SlotConfig SlotConfig { get { return View.Machine.Config; } }

    protected void ClearVFX()
    {
        foreach (GameObject vfx in ActiveVFX)
        {
            GameObject.Destroy(vfx);
        }

        ActiveVFX.Clear();
    }
}


public class SimpleSuperSpin : SimpleHypeEffect
{
    public override IEnumerator Process()
    {
        View.ShowHypeObjects(false);
        GameObject startEffect = GetVFX("onstart");
        GameObject reelStartEffect = GetVFX("reelonstart");
        GameObject landReelEffect = GetVFX("reelland");

        AttachMachineVFX(startEffect);
        var runningStartEffects = new List<GameObject>();
        for (var reelIndex = 0; reelIndex < SlotConfig.ReelCount; reelIndex++)
        {
            // Only reels 0, 2, 4 and so on are sped up by 1.2.
            if (reelIndex % 2 == 0)
            {
                View.Reels[reelIndex].ScaleSpeed(1.2f, false);
            }

            // Entries line up with reel indices, so the later loop can destroy each reel's start
            // effect once that reel has stopped.
            runningStartEffects.Add(AttachVFXToReel(reelStartEffect, View.Reels[reelIndex]));
        }

        yield return new WaitForSeconds(3f);

        for (var reelIndex = 0; reelIndex < SlotConfig.ReelCount; reelIndex++)
        {
            View.Reels[reelIndex].StopAt(Result.FinalPositions[reelIndex]);
            AttachVFXToReel(landReelEffect, View.Reels[reelIndex]);

            yield return new WaitForSeconds(SlotConfig.SpinTimeBetweenEachStop);
            GameObject.Destroy(runningStartEffects[reelIndex]);
        }

        yield return new WaitForSeconds(0.5f);

        ClearVFX();
        View.ShowHypeObjects(true);
    }
}
