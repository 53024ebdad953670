/*
 * On a classic machine UI with a bottom override, puts the payline text back to the override's
 * default description. On any other UI it does nothing. It finishes through the default
 * AutoComplete.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine;

public class ResetPaylineInfoText : MachineViewOperation
{
    public ResetPaylineInfoText(SimpleMachineView view) : base(view)
    {
        Skippable = false;
    }

    protected override IEnumerator Process()
    {
        if (View.Root.UI.CurrentSlotMachineUI is ClassicMachineSpecificUI)
        {
            ClassicMachineSpecificUI UISpecific = (ClassicMachineSpecificUI)View.Root.UI.CurrentSlotMachineUI;
            if (UISpecific.BottomUIOverride != null)
            {
                View.UpdatePaylineText(UISpecific.BottomUIOverride.m_defaultInfoDesc);
            }
        }

        yield break;
    }
}
