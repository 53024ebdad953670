using UnityEngine;

/// <summary>
/// A reel machine of the deluxe kind: a SimpleMachineView that shows itself through View (a
/// secondary machine hides it while another plays), turns through its reel spin sounds one spin
/// after another, and plays SymbolSlidingInstance on the symbol that slides when a reel shifts.
/// </summary>
public class DeluxeMachine : SimpleMachineView
{
    public GameObject View;
    public GameObject SymbolSlidingInstance;

    /// <summary>
    /// Which of ReelSpinSound the next spin plays.
    /// </summary>
    protected int SpinSoundIndex { get; set; }
}
