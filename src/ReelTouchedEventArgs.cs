/*
 * Event arguments carrying the index of the reel that was touched.
 */
using System;

public class ReelTouchedEventArgs : EventArgs
{
	public ReelTouchedEventArgs() : base()
	{}

	public int ReelIndex { get; set; }
}
