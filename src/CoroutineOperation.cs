using System.Collections;

/// <summary>
/// Operation which waits for another IEnumerator to complete. Generally used with other operations
/// where the main logic is implemented in the IEnumerator but with one or more static, preprogrammed actions.
/// </summary>
public class CoroutineOperation : MachineOperation
{
    private readonly IEnumerator Enumerator;

    public CoroutineOperation(IEnumerator enumerator)
    {
        Enumerator = enumerator;
        AutoComplete = false;
        Skippable = false;
    }

    protected override IEnumerator Process()
    {
        // Steps the wrapped enumerator by hand, passing through every yielded value, and completes
        // only after it is exhausted. The enumerator can be consumed once.
        while (Enumerator.MoveNext())
        {
            yield return Enumerator.Current;
        }
        Complete();
    }
}
