using System.Collections;
using Engine;

/// <summary>
/// After a simple machine's spin, gives the spin's win its chance at the hot seat; completes at
/// once.
/// </summary>
public class CheckHotSeatOperation : MachineViewOperation
{
    private readonly SimpleMachineRoot Root;
    private readonly Spin Spin;

    public CheckHotSeatOperation(SimpleMachineView view, SimpleMachineRoot root, Spin spin) : base(view)
    {
        Skippable = false;
        AutoComplete = false;
        Root = root;
        Spin = spin;
    }

    protected override IEnumerator Process()
    {
        HotSeatManager.Instance.CheckHotSeat(Root.MachineName, Spin.GetCreditsAwarded(), Root.UI);
        Complete();
        yield break;
    }
}
