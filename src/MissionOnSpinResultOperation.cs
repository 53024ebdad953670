/*
 * Passes each spin result to MissionManager with the machine's config, the machine itself, and
 * whether the logic is in free spins, then completes at once. The local View field and the base
 * View are given the same view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.SlotMachineLogic;
using Engine;

public class MissionOnSpinResultOperation : MachineViewOperation
{
    private Spin Spin;
    private User User;
    private DialogView ChallengeDialog;
    private SimpleMachineView View;
    private SlotLogic Logic;

    public MissionOnSpinResultOperation(SimpleMachineView view, SlotLogic logic, Spin spin, User user) : base(view)
    {
        Skippable       = false;
        AutoComplete    = false;
        View            = view;
        Logic           = logic;
        Spin            = spin;
        User            = user;
    }

    protected override IEnumerator Process()
    {
        // Config comes from the base class, so it is null if the view is null.
        MissionManager.Instance.OnSpinResult(Spin, Config, View.Machine, Logic.IsInFreeSpin());
        Complete();
        yield break;
    }
}
