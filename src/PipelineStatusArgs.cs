/*
 * Event data naming the step that just finished, with counts of completed and total steps.
 */
using UnityEngine;
using System;

public class PipelineStatusArgs : EventArgs {
	public String CompletedStepName;
	public int CompletedSteps; 
	public int TotalSteps; 
}
