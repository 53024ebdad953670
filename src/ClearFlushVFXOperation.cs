/*
 * Empties the caller's final flush spawn data list and destroys every flush VFX GameObject in the
 * instance list. It then clears the instance list so it holds no dead references.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class ClearFlushVFXOperation : MachineViewOperation
{
    private List<GameObject> FlushVFXInstances { get; set; }
    private List<FlushSpawnDatum> FinalFlushSpawnData { get; set; }

    public ClearFlushVFXOperation(SimpleMachineView view, List<GameObject> flushVFXInstances, List<FlushSpawnDatum> finalFlushSpawnData) : base(view)
    {
        Skippable = false;
        FlushVFXInstances = flushVFXInstances;
        FinalFlushSpawnData = finalFlushSpawnData;
    }

    protected override IEnumerator Process()
    {
        // This list has no null check, so the caller must pass one; the instance list may be null.
        FinalFlushSpawnData.Clear();

        if (FlushVFXInstances != null)
        {
            for (int i = 0; i < FlushVFXInstances.Count; ++i)
            {
                var flushVFXInstance = FlushVFXInstances[i];
                // Entries that are already destroyed compare equal to null under Unity's overload
                // and are skipped.
                if (flushVFXInstance != null)
                {
                    Object.Destroy(flushVFXInstance);
                }
            }

            FlushVFXInstances.Clear();
        }

        Complete();

        yield break;
    }
}
