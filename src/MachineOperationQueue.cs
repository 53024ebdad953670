using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runs machine operations in priority groups: all queued operations sharing the lowest priority
/// start together, and the next group starts only after every active one completes.
/// </summary>
public class MachineOperationQueue
{

    public MachineOperationQueue()
    {
        DebugId = Guid.NewGuid().ToString("N").Substring(0, 8);

        InitQueue();
    }

    public Action OnQueueEmpty { get; set; }
    public bool DebugEnabled { get; set; }
    private string DebugId { get; set; }
    private List<MachineOperation> Queue { get; set; }
    private List<MachineOperation> Active { get; set; }
    private List<MachineOperation> Background { get; set; }
    private int NextPriority { get; set; }
    private bool IsSkipping { get; set; }

    public bool IsEmpty()
    {
        return Queue.Count == 0 && Active.Count == 0;
    }

    public void InitQueue()
    {
        if (Queue != null)
            Queue.Clear();
        if (Active != null)
            Active.Clear();
        if (Background != null)
            Background.Clear();

        Queue = new List<MachineOperation>();
        Active = new List<MachineOperation>();
        Background = new List<MachineOperation>();
    }

    /// <summary>
    /// Appends an operation to the machine operation queue. The queue runs in a FIFO order.
    /// </summary>
    public void Append(MachineOperation operation)
    {
        // Append reuses the current priority, so appended operations join the same group and keep
        // FIFO order.
        operation.Priority = NextPriority;
        Queue.Add(operation);

        if (DebugEnabled)
        {
            DebugMessage("Appending {0} to queue {1}", operation.GetType().Name, DebugId);
        }
    }

    /// <summary>
    /// Pushes an operation to the top of the machine operation queue. This new operation is executed in FIFO order.
    /// </summary>
    public void Push(MachineOperation operation)
    {
        // Raising the priority counter makes this and later appends a separate group; the counter
        // never decreases.
        NextPriority++;
        Append(operation);

        if (DebugEnabled)
        {
            DebugMessage("Pushing {0} to queue {1}", operation.GetType().Name, DebugId);
        }
    }

    /// <summary>
    /// Inserts an operation into the queue at a certain priority apart from the LIFO order of Push or FIFO of Append.
    /// </summary>
    public void Insert(MachineOperation operation, int priority)
    {
        operation.Priority = priority;

        Queue.Add(operation);
        // Sorting is only needed when the new operation is lower than the last one; List.Sort is
        // not stable, so equal priorities may change order.
        if (Queue.Count > 1 && operation.Priority < Queue[Queue.Count - 2].Priority)
        {
            Queue.Sort(PrioritySort);
        }

        if (DebugEnabled)
        {
            DebugMessage("Inserting {0} at priority {1} to queue {2}", operation.GetType().Name, priority, DebugId);
        }
    }

    /// <summary>
    /// Tries to execute the next group of operations in the queue if the queue is not empty and no operations are currently active.
    /// </summary>
    public void Execute(bool isForce = false)
    {
        if (DebugEnabled)
        {
            Debug.Log("On Execution");
            Debug.Log(this);
        }

        if (Queue.Count == 0)
            return;
        // isForce starts the next group even while operations are still active.
        if (Active.Count != 0 && !isForce)
            return;

        // Before executing anything, check to see if we are skipping.
        if (IsSkipping)
        {
            // Drains skippable operations from the front; stops at a SkipBlock or at an operation
            // whose Skip returns false, which stays queued and runs normally.
            while (Queue.Count > 0)
            {
                MachineOperation topOperation = Queue[0];

                if (topOperation.SkipBlock) // break at instances in which we don't want to skip past (ex: flow of machine while high rollers)
                    break;

                if (topOperation.Skip())
                {
                    Queue.RemoveAt(0);
                    if (DebugEnabled)
                    {
                        DebugMessage("Skipping {0} to queue {1}", topOperation.GetType().Name, DebugId);
                    }
                }
                else
                {
                    break;
                }
            }
            // next operation should be a call to execute when the skip is complete (ie, spawn payout) or a skip break (ie high roller flow)

            if (Queue.Count == 0)
                return;
        }

        // Run all the next operations that have the same priority.
        List<MachineOperation> nextOperations = new List<MachineOperation>();
        // Prefers the first foreground operation as the group anchor; a queue of only background
        // operations falls back to its first entry.
        MachineOperation firstOperation = Queue.FirstOrDefault(op => (op.RunInBackground == false)); //setting this to first non background op  because background ops are busted
        if(firstOperation == null)
            firstOperation = Queue.First();

        MachineOperation nextOperation = firstOperation;
        // Pulls from the front only, so collection stops at the first operation that doesn't
        // match, even if later ones would.
        while (nextOperation != null && (nextOperation.Priority == firstOperation.Priority//grabbing the next sequential operation that is at the same priority
            || (nextOperation.Priority <= firstOperation.Priority && nextOperation.RunInBackground))) //or a background operation that may be at a higher priority
        {

            Queue.Remove(nextOperation);
            nextOperations.Add(nextOperation);
            nextOperation = Queue.FirstOrDefault();
        }

        UnityRunner runner = UnityRunner.Instance;
        
        // All callbacks are registered before any coroutine starts, so an operation that finishes
        // synchronously still finds itself in Active or Background.
        foreach (MachineOperation operation in nextOperations)
        {
            if (operation.RunInBackground)
            {
                operation.OnCompleteCallback = OnBackgroundOperationComplete;
                Background.Add(operation);
            }
            else
            {
                operation.OnCompleteCallback = OnOperationComplete;
                Active.Add(operation);
            }

            if (DebugEnabled)
            {
                DebugMessage("Adding {0} in queue {1}", operation.GetType().Name, DebugId);
            }
        }

        foreach (MachineOperation operation in nextOperations)
        {
            runner.StartCoroutine(operation.Execute());

            if (DebugEnabled)
            {
                DebugMessage("Executing {0} in queue {1}", operation.GetType().Name, DebugId);
            }
        }
    }

    public void ClearBackgroundQueue()
    {
        if (Background.Count == 0)
            return;
        // Copied because Skip may fire the completion callback, which removes from Background
        // during the loop.
        List<MachineOperation> backgroundList = new List<MachineOperation>(Background);
        foreach (MachineOperation operation in backgroundList)
        {
            if (!operation.Skip())
                continue;

            if (DebugEnabled)
            {
                DebugMessage("Clearing {0} from background queue in queue {1}", operation.GetType().Name, DebugId);
            }
        }

        // Cleared whether or not each Skip succeeded.
        Background.Clear();
    }

    /// <summary>
    /// Determines if the queue is currently performing actions which block UI actions (i.e. Placing a bet)
    /// </summary>
    public bool IsBlockingUIActions()
    {
        // First check if any active operations are blocking actions.
        foreach (MachineOperation operation in Active)
        {
            if (operation.BlocksUIActions)
                return true;
        }

        // If any future operations would block UI actions, then we are blocking action.
        foreach (MachineOperation operation in Queue)
        {
            if (operation.BlocksUIActions)
                return true;
        }

        return false;
    }

    public void Skip()
    {
        if (IsSkipping)
            return;

        IsSkipping = true; // Setting this flag tells the queue to skip compatible operations the next time it processes operations.

        // Copied for the same reason: Skip can complete an operation and remove it from Active.
        List<MachineOperation> activeList = new List<MachineOperation>(Active);
        foreach (MachineOperation operation in activeList)
        {
            operation.Skip();
            if (DebugEnabled)
            {
                DebugMessage("Skipping active {0} in queue {1}", operation.GetType().Name, DebugId);
            }
        }

        // Background queue should skip immediately when ran.
        ClearBackgroundQueue();

        // Because HotTween doesn't need to call SkipTo on the callbacks, we should reset the flag here so we don't accidentally skip unexpected operations.
        IsSkipping = false;
    }

    #region Callbacks

    private void OnBackgroundOperationComplete(MachineOperation operation)
    {
        operation.OnCompleteCallback = null;
        Background.Remove(operation);
    }

    /// <summary>
    /// Only foreground completions advance the queue; background completions never trigger Execute.
    /// </summary>
    private void OnOperationComplete(MachineOperation operation)
    {
        operation.OnCompleteCallback = null;
        Active.Remove(operation);

        if (DebugEnabled)
        {
            DebugMessage("{0} completed in queue {1}", operation.GetType().Name, DebugId);
        }

        // When we complete the current operation, check if anything else is running. If not, execute the next operation.
        if (IsEmpty())
        {
            // If the queue is completely empty, fire off the OnQueueEmpty event.
            if (OnQueueEmpty != null)
                OnQueueEmpty();

            if (DebugEnabled)
            {
                DebugMessage("Queue empty in queue {0}", DebugId);
            }
        }
        else
        {
            // Otherwise, as long as something is still running no action is needed.
            Execute();
        }

        if (DebugEnabled)
        {
            Debug.Log("On Completion of " + operation.GetType());
            Debug.Log(this);
        }
    }
    #endregion

    #region Utility

    private int PrioritySort(MachineOperation x, MachineOperation y)
    {
        if (x.Priority < y.Priority)
            return -1;
        else if (x.Priority > y.Priority)
            return 1;
        else
            return 0;
    }

    private void DebugMessage(string message, params object[] args)
    {
        // With no args the message is logged, then also passed through Format, so it logs twice
        // and braces in it would throw.
        if(args == null || args.Length == 0)
        {
            Debug.Log(message);
        }

        Debug.Log(string.Format(message, args));
    }

    public override string ToString()
    {
        StringBuilder result = new StringBuilder();
        result.Append("=============" + DebugId + " Operation Queue Contents ================\n");
        result.Append("Queue: " + Queue.Count + "\n");
        Queue.ForEach(op => result.Append("In Queue: " + op.GetType() + "\n"));
        result.Append("Active: " + Active.Count + "\n");
        Active.ForEach(op => result.Append("In Active: " + op.GetType() + "\n"));
        result.Append("Background: " + Background.Count + "\n");
        Background.ForEach(op => result.Append("In Background: " + op.GetType() + "\n"));
        return result.ToString();
    }
    #endregion
}
