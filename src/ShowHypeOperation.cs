/*
 * Wraps a hype effect chosen for the last spin. The constructor asks a new HypeManager for one and
 * sets Show when it gets it, and Process drives that effect's enumerator until it ends or the
 * operation is done.
 */
using System.Collections;

public class ShowHypeOperation : MachineViewOperation
{
    public ShowHypeOperation(SimpleMachineView view) : base(view)
    {
        HypeManager hypeManager = new HypeManager();
        Hype = hypeManager.CreateHypeForSpinResults(View.LastSpinResult.Spin.Result, View);
        if (Hype != null)
            Show = true;
    }
    
    public bool Show { get; private set; }
    private SimpleHypeEffect Hype { get; set; }

    protected override IEnumerator Process()
    {
        if (!Show)
        {
            Complete();
            yield break;
        }
        
        // Stepping the effect's enumerator by hand lets the loop stop early once IsDone turns
        // true, instead of running the effect to its end.
        IEnumerator process = Hype.Process();
        while (!IsDone && process.MoveNext())
            yield return process.Current;
    }
}
