/*
 * If the view has a VFX_Halloween_Witch component, plays its animation for the last spin and waits
 * for the time it returns before completing. Without that component it completes at once. The
 * operation can't be skipped.
 */
using Engine;
using System.Collections;
using UnityEngine;

public class WildAppearanceGraphicOperation : MachineViewOperation
{
    Spin LastSpin;

    public WildAppearanceGraphicOperation(SimpleMachineView view, Spin lastSpin)
        : base(view)
    {
        Skippable = false;
        LastSpin = lastSpin;
    }

    protected override IEnumerator Process()
    {
        VFX_Halloween_Witch halloweenWitchAnimation = View.GetComponent<VFX_Halloween_Witch>();
        if (halloweenWitchAnimation)
        {
            float numSecondsToWait = halloweenWitchAnimation.PlayAnimation(LastSpin);
            yield return new WaitForSeconds(numSecondsToWait);
        }

        Complete();
    }
}
