/*
 * Waits the given number of seconds; it can be skipped unless false is passed for skippable.
 */
using UnityEngine;
using System.Collections;

public class WaitOperation : MachineOperation
{
    public WaitOperation(float seconds, bool skippable = true)
    {
        Seconds = seconds;
        Skippable = skippable;
    }

    private float Seconds { get; set; }

    protected override IEnumerator Process()
    {
        yield return new WaitForSeconds(Seconds);
    }
}
