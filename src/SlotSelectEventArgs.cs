/*
 * Event arguments carrying the name of a selected slot.
 */
using System;

public class SlotSelectEventArgs : EventArgs
{
    public SlotSelectEventArgs()
        : base()
    {
    }

	public string Name { get; set; }
}
