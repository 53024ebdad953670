/*
 * Destroys every live GameObject in the given VFX list and then empties the list, so the same list
 * object can be filled again. A null list is skipped and the operation still completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class ClearVFXInstanceOperation : MachineViewOperation
{
    private List<GameObject> VFXInstances { get; set; }

    public ClearVFXInstanceOperation(SimpleMachineView view, List<GameObject> VFXs) : base(view)
    {
        Skippable = false;
        VFXInstances = VFXs;
    }

    protected override IEnumerator Process()
    {
        if (VFXInstances != null)
        {
            for (int i = 0; i < VFXInstances.Count; ++i)
            {
                var vfxInstance = VFXInstances[i];
                if (vfxInstance != null)
                {
                    Object.Destroy(vfxInstance);
                }
            }

            VFXInstances.Clear();
        }

        Complete();

        yield break;
    }
}
