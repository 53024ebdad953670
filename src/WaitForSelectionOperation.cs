/*
 * Waits for the player to pick a set number of items from a group of clickable UI items. Running
 * the operation subscribes to each item's click. Each accepted click unsubscribes that item so it
 * can't be picked twice, reports it through OnItemSelected, and completes the operation once the
 * pick count reaches the total. On completion or skip, remaining handlers are removed, the item
 * list and selection listeners are dropped, and OnSelectFinished is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class WaitForSelectionOperation : MachineOperation
{
    public event Action<tk2dUIItem> OnItemSelected;

    public WaitForSelectionOperation(IEnumerable<tk2dUIItem> possible, int count)
    {
        AutoComplete = false;
        Skippable = false;

        SelectCount = 0;
        SelectTotal = count;
        SelectableItems = new List<tk2dUIItem>(possible);

        // The total is capped at the number of items, so asking for 5 picks from 3 items waits for
        // 3.
        if (SelectTotal > SelectableItems.Count)
        {
            SelectTotal = SelectableItems.Count;
        }
    }

    /// <summary>
    /// Set true from outside to ignore clicks; an ignored click doesn't use up the item.
    /// </summary>
    public bool LockSelection { get; set; }
    private int SelectCount { get; set; }
    private int SelectTotal { get; set; }
    private List<tk2dUIItem> SelectableItems { get; set; }

    public Action<MachineOperation> OnSelectFinished { get; set; }

    protected override IEnumerator Process()
    {
        foreach (tk2dUIItem item in SelectableItems)
        {
            item.OnClickUIItem += OnItemClicked;
        }
        yield return null;
    }

    protected override void OnSkippedOrCompleted()
    {
        foreach (tk2dUIItem item in SelectableItems)
        {
            item.OnClickUIItem -= OnItemClicked;
        }

        SelectableItems.Clear();
        SelectableItems = null;
        // Clearing OnItemSelected drops every subscriber, so no picks are reported after the
        // operation finishes.
        OnItemSelected = null;

        if (OnSelectFinished != null)
        {
            OnSelectFinished(this);
        }
    }

    private void OnItemClicked(tk2dUIItem item)
    {
        if (LockSelection)
        {
            return; //prevent any clicks while the machine is animating. 
        }

        item.OnClickUIItem -= OnItemClicked;
        SelectableItems.Remove(item);
        SelectCount++;

        if (OnItemSelected != null)
        {
            OnItemSelected(item);
        }

        if (SelectCount == SelectTotal)
        {
            Complete();
        }
    }
}
