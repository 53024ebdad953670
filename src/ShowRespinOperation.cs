/*
 * Shows respin effects on reels that are held by locked-reel buffs and clears those effects when a
 * buff runs out. A static list of per-reel lists, shared with HideRespinOperation, records each
 * spawned effect object so it persists across operations and spins. Process spawns a reel effect
 * for each reel whose buff still has turns and has no recorded effects, plus a symbol effect on
 * the middle visible symbol when one exists. Reels whose buff has no turns left are cleared after
 * a short delay.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class ShowRespinOperation : MachineViewOperation
{
    /// <summary>
    /// Indexed by reel. An entry stays non-empty while that reel's effects are showing, which
    /// prevents them from being spawned twice.
    /// </summary>
    public static List<List<GameObject>> SpawnedObjects = new List<List<GameObject>>();

    public ShowRespinOperation(SimpleMachineView view) : base(view)
    {
        BlocksUIActions = true;
        Skippable = false;
        SkipBlock = true;
        AutoComplete = true;
        // Extends the shared lists so Process can index them by reel.
        var moreLists = View.Machine.Config.Layout.Count - SpawnedObjects.Count;
        if(moreLists > 0) {
            for(int i = 0; i < View.Machine.Config.Layout.Count; i++ ) {
                SpawnedObjects.Add(new List<GameObject>());
            }
        }
    }

    protected override IEnumerator Process()
    {
        var config = View.Machine.Config;
        List<int> reelsToClear = new List<int>();
        Engine.LockedReelBuff[] bm = UserManager.Instance.User.BuffManager.GetLockedReels(config.Name);
        // Integer division picks the middle row; for example, 3 visible symbols give index 1.
        var centerLine = config.VisibleSymbolsPerReel / 2;

        for (var reelIndex = 0; reelIndex < View.Reels.Count; reelIndex++)
        {
            if (bm.Length > 0)
            {
                // Check locked reels stuff for win animation, if buff time left is over 0 we want to use update win animation
                // If all buffs are done being used, then wins should behave normally
                Engine.LockedReelBuff br = bm.FirstOrDefault(b => b.ReelIndex == reelIndex);
                if (br != null)
                {
                    // Checking the recorded count stops an effect that is already playing from
                    // being spawned again on later spins.
                    if (br.TurnsRemaining > 0 && SpawnedObjects[reelIndex].Count == 0)
                    {
                        // play reel animation
                        string vfxName = config.Name + "Animations/VFX_Respin_Reel";
                        GameObject VFX_Respin_Reel = View.LoadAsset<GameObject>(vfxName);
                        if (VFX_Respin_Reel != null)
                        {
                            GameObject reel_vfx = Util.InstantiateOnParent(VFX_Respin_Reel, View.Reels[reelIndex].transform);
                            SpawnedObjects[reelIndex].Add(reel_vfx);
                            reel_vfx.transform.localPosition = Vector3.zero;

                            // play symbol animation
                            SimpleSymbol symbol = View.Reels[reelIndex].GetSymbolAtIndex(centerLine);
                            // The symbol effect's asset name is the art asset name with the
                            // "symbol_" prefix removed, appended to the machine's VFX_Respin_
                            // path.
                            var vfx_symbol = symbol.Symbol.ArtAsset.Replace("symbol_", string.Empty);

                            string vfxSymbolName = config.Name + "Animations/VFX_Respin_" + vfx_symbol;
                            GameObject VFX_Respin_Symbol = View.LoadAsset<GameObject>(vfxSymbolName);
                            if (VFX_Respin_Symbol != null)
                            {
                                GameObject symbol_vfx = Util.InstantiateOnParent(VFX_Respin_Symbol, symbol.transform);
                                SpawnedObjects[reelIndex].Add(symbol_vfx);
                                // Fires the Respin event on the effect's audio component, if the
                                // effect has one.
                                PlayAudioOnEvent aoe = symbol_vfx.GetComponent<PlayAudioOnEvent>();
                                if (aoe != null)
                                {
                                    aoe.OnEvent("Respin");
                                }
                            }
                        }
                        else
                        {
                            Debug.LogWarning("missing Animations/VFX_Respin_Reel");
                        }
                    }

                    // A buff with zero turns left marks its reel for clearing once the delay below
                    // has passed.
                    if (br.TurnsRemaining == 0)
                    {
                        reelsToClear.Add(reelIndex);
                    }
                }
            }
        }

        // slight delay so you don't see the VFX animations all stop at once when the next spin begins
        yield return new WaitForSeconds(0.02f);

        foreach (var i in reelsToClear)
        {
            foreach (var spawn in SpawnedObjects[i])
            {
                if (spawn != null)
                {
                    // As in HideRespinOperation, the object is unparented before Destroy so it
                    // leaves the reel's hierarchy immediately.
                    spawn.transform.parent = null;
                    Object.Destroy(spawn);
                }
            }
            SpawnedObjects[i].Clear();
        }
    }
}
