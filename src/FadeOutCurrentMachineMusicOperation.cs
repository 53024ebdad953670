/*
 * Starts fading out the current machine music through the view's root, then returns at once
 * without waiting for the fade.
 */
using System.Collections;
using UnityEngine;
using Engine;

public class FadeOutCurrentMachineMusicOperation : MachineViewOperation
{
    public FadeOutCurrentMachineMusicOperation(SimpleMachineView view) : base(view)
    {
        Skippable = false;
    }

    protected override IEnumerator Process()
	{
       View.Root.StartFadeMusic();

        yield break;
    }
}
