/*
 * Holds the bonus machine view given to Init; closing hides that view's object and destroys the
 * view component.
 */
using UnityEngine;

internal class MachineEventGameDialog : MachineEventsBaseDialog
{
    private MainMachineEventBonusMachine View;

    public MachineEventGameDialog()
    {
    }

    public void Init(MainMachineEventBonusMachine view)
    {
        View = view;
    }

    public override void Close()
    {
        View.gameObject.SetActive(false);

        GameObject.Destroy(View);
    }
}
