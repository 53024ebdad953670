/*
 * Shows the random wild multiplier feature through one of two views. One constructor takes a
 * single display mechanic and uses RandomWildMultiplierFeatureView with its Multiplier. The other
 * takes a list of per-symbol mechanics plus the spin and uses
 * RandomWildSymbolMultiplierFeatureView. Process waits the view's start delay, activates the view,
 * then waits its end delay; the skip-or-complete hook starts deactivation with the same data. Each
 * step re-checks CheckIfRandomWildMultiplier, so nothing happens when the view is missing or the
 * mechanic is inactive in the spin.
 */
using System.Collections;

using UnityEngine;

public class ShowRandomWildMultiplierOperation : MachineViewOperation
{
    public ShowRandomWildMultiplierOperation(SimpleMachineView view, Engine.RandomWildMultiplierDisplayMechanic displayMechanic)
        : base(view)
    {
        Skippable = true;
        DisplayMechanic = displayMechanic;
        // GetComponent may return null here; CheckIfRandomWildMultiplier treats a null view as
        // inactive.
        FeatureView = View.GetComponent<RandomWildMultiplierFeatureView>();
    }

    public ShowRandomWildMultiplierOperation(SimpleMachineView view, System.Collections.Generic.List<Engine.RandomWildSymbolMultiplierDisplayMechanic> displayMechanics, Engine.Spin spin)
        : base(view)
    {
        Skippable = true;
        DisplayMechanics = displayMechanics;
        // The symbol view is stored in the base-typed FeatureView property. DisplayStart and
        // OnSkippedOrCompleted cast it back whenever the list is in use.
        FeatureView = View.GetComponent<RandomWildSymbolMultiplierFeatureView>();
        LastSpin = spin;
    }

    private Engine.RandomWildMultiplierDisplayMechanic DisplayMechanic
    {
        get;
        set;
    }

    private System.Collections.Generic.List<Engine.RandomWildSymbolMultiplierDisplayMechanic> DisplayMechanics
    {
        get;
        set;
    }

    private RandomWildMultiplierFeatureView FeatureView
    {
        get;
        set;
    }

    protected override IEnumerator Process()
    {
        if (CheckIfRandomWildMultiplier())
        {
            yield return new WaitForSeconds(FeatureView.StartDelay);
            DisplayStart();
            yield return new WaitForSeconds(FeatureView.EndDelay);
        }
    }

    private void DisplayStart()
    {
        if (!CheckIfRandomWildMultiplier())
        {
            Complete();
            return;
        }
        
        // The list path is used whenever the list has entries; otherwise the single mechanic
        // supplies the multiplier.
        if (DisplayMechanics != null && DisplayMechanics.Count > 0)
        {
            RandomWildSymbolMultiplierFeatureView randomWildSymbolMultiplierFeature = (FeatureView as RandomWildSymbolMultiplierFeatureView);
            randomWildSymbolMultiplierFeature.DisplayMechanics = DisplayMechanics;
            randomWildSymbolMultiplierFeature.Activate(LastSpin);
        }
        else
        {
            FeatureView.Multiplier = DisplayMechanic.Multiplier;
            FeatureView.Activate();
        }
    }

    /// <summary>
    /// Activity comes from the single mechanic when it is set, or else from the first list entry
    /// alone. For example, a list whose first entry is inactive reports false even if later entries
    /// are active.
    /// </summary>
    private bool CheckIfRandomWildMultiplier()
    {
        if (FeatureView == null)
        {
            return false;
        }

        if (DisplayMechanic == null)
        {
            if (DisplayMechanics == null || DisplayMechanics.Count <= 0)
            {
                return false;
            }
        }

        if (DisplayMechanic != null)
        {
            return DisplayMechanic.IsActiveInSpin;
        }
        else if (DisplayMechanics.Count > 0)
        {
            return DisplayMechanics[0].IsActiveInSpin;
        }

        return false;
    }

    protected override void OnSkippedOrCompleted()
    {
        if (CheckIfRandomWildMultiplier())
        {
            if (DisplayMechanics != null && DisplayMechanics.Count > 0)
            {
                RandomWildSymbolMultiplierFeatureView randomWildSymbolMultiplierFeature = (FeatureView as RandomWildSymbolMultiplierFeatureView);
                randomWildSymbolMultiplierFeature.DisplayMechanics = DisplayMechanics;
                randomWildSymbolMultiplierFeature.StartDeactivate(true, LastSpin);
            }
            else
            {
                FeatureView.Multiplier = DisplayMechanic.Multiplier;
                FeatureView.StartDeactivate(true);
            }
        }
    }

    private Engine.Spin LastSpin;
}
