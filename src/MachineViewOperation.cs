/*
 * Gives an operation the machine view and exposes that view's machine config; Config is null when
 * there is no view.
 */
using UnityEngine;
using Engine;

public abstract class MachineViewOperation : MachineOperation
{
    public MachineViewOperation(SimpleMachineView view)
    {
        View = view;
    }
    
    public SimpleMachineView View { get; private set; }

    public SlotConfig Config
    {
        get
        {
            if(View == null)
            {
                return null;
            }

            return View.Machine.Config;
        }
    }
}
