/*
 * Stays open until IncrementCount has been called TargetCount times; it neither completes by
 * itself nor can be skipped. With a target of zero or less, the first call completes it.
 */
using UnityEngine;
using System.Collections;

public class WaitForCountOperation : MachineOperation
{
    public WaitForCountOperation(int targetCount)
    {
        AutoComplete = false;
        Skippable = false;

        TargetCount = targetCount;
    }

    public int TargetCount { get; private set; }
    public int Count { get; private set; }

    protected override IEnumerator Process()
    {
        yield return null;
    }

    public void IncrementCount()
    {
        Count++;

        if (Count >= TargetCount)
        {
            Complete();
        }
    }
}
