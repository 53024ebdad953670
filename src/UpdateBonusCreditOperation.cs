/*
 * Writes the scatter value, rounded to a whole number, into a bonus text mesh and finishes after
 * one frame. It is skippable, and a null text mesh is ignored.
 */
using System;
using System.Collections;
using UnityEngine;

public class UpdateBonusCreditOperation : MachineViewOperation
{
    public UpdateBonusCreditOperation(SimpleMachineView view, double scatterValue, tk2dTextMesh bonusText)
        : base(view)
    {
        Skippable = true;
        BonusText = bonusText;
        ScatterValue = scatterValue;
    }

    private tk2dTextMesh BonusText { get; set; }
    private double ScatterValue { get; set; }

    protected override IEnumerator Process()
    {
        if (BonusText != null)
        {
            // Math.Round defaults to rounding halves to even, so 2.5 shows "2" and 3.5 shows "4".
            BonusText.text = Math.Round(ScatterValue).ToString();
        }

        yield return null;
    }
}
