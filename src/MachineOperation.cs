/*
 * Base unit of queued machine work. A caller steps Execute as a coroutine, and Execute passes on
 * whatever the overridden Process yields. Every way of finishing goes through Complete: Process
 * itself, an outside callback, Skip, or AutoComplete when Process runs out. Complete fires
 * OnSkippedOrCompleted and OnCompleteCallback only once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MachineOperation 
{
	public bool BlocksUIActions;

	public MachineOperation()
    {
        // By default an operation finishes when Process runs out; subclasses that wait on dialogs
        // or tweens turn this off and call Complete themselves.
        AutoComplete = true;
    }

    public int Priority { get; set; }
    public bool Skippable { get; set; }
    public bool SkipBlock { get; set; }
    public bool RunInBackground { get; set; }
    public bool IsDone { get; private set; }
    public Action<MachineOperation> OnCompleteCallback { get; set; }

    protected bool AutoComplete { get; set; }
    protected bool WasSkipped { get; set; }

    public IEnumerator Execute()
    {
        if (IsDone) yield break;

        // IsDone is checked before each MoveNext, so a Skip or Complete during a yield stops
        // Process at that point. With AutoComplete off, a Process that ends without calling
        // Complete leaves the operation pending.
        IEnumerator processor = Process();
        while (!IsDone && processor.MoveNext()) yield return processor.Current;

        if (!IsDone && AutoComplete)
        {
            Complete();
        }
    }

    public virtual bool Skip()
    {
        if (IsDone)
        {
            return false;
        }

        // RunInBackground operations can be skipped even when Skippable is false.
        if (!Skippable && !RunInBackground)
        {
            return false;
        }

        OnSkipped();
        Complete();

        return true;
    }

    protected virtual IEnumerator Process()
    {
        Complete();
        yield break;
    }

    protected void Complete()
    {
        if (IsDone)
        {
            return;
        }

        // IsDone is set before the hook and callback run, so a Complete reached again from inside
        // them returns early.
        IsDone = true;
        OnSkippedOrCompleted();

        if (OnCompleteCallback != null)
        {
            OnCompleteCallback(this);
        }
    }

    protected virtual void OnSkipped()
    {
        WasSkipped = true;
    }

    protected virtual void OnSkippedOrCompleted()
    {
        
    }
}
