/*
 * Reports a spin's bet and credits won to FreePlayManager and completes at once. Execute checks
 * IsDone before each step, so nothing after the Complete call runs. The operation cannot be
 * skipped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine;

public class FreePlayOnSpinResultOperation : MachineViewOperation
{
    private Spin Spin;
    private User User;
    private SimpleMachineView View;

    public FreePlayOnSpinResultOperation(SimpleMachineView view, Spin spin, User user) : base(view)
    {
        Skippable       = false;
        AutoComplete    = false;
        View            = view;
        Spin            = spin;
        User            = user;
    }

    protected override IEnumerator Process()
    {
        FreePlayManager.Instance.OnSpinResult(Spin.BetAmount, Spin.GetCreditsAwarded());
        Complete();
        yield break;
    }
}
