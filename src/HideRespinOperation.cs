/*
 * Destroys every respin effect object recorded in ShowRespinOperation's shared static per-reel
 * lists, then empties each list so the next respin display starts with no leftover effects.
 */
using System.Collections.Generic;

using UnityEngine;

public class HideRespinOperation : MachineViewOperation
{
    public HideRespinOperation(SimpleMachineView view) : base(view)
    {
        Skippable = true;
    }

    protected override void OnSkippedOrCompleted()
    {
        foreach (List<GameObject> spawned_objects in ShowRespinOperation.SpawnedObjects)
        {
            foreach (var spawned in spawned_objects)
            {
                if (spawned != null)
                {
                    // Unparenting first takes the object out of the reel's hierarchy at once,
                    // because Destroy only finishes at the end of the frame.
                    spawned.transform.parent = null;
                    Object.Destroy(spawned);
                }
            }
            spawned_objects.Clear();
        }
    }
}
