/*
 * Transition dialog carrying the picked multiplier value and the values left unpicked.
 */
using System.Collections.Generic;

public class PickRewardTransitionDialog : TransitionDialog
{
	public string PickedValue { get; set; }
	public List<string> UnpickedValue { get; set; }
}
