/*
 * Serializable holder for the reward given for email collection.
 */
using System;

[Serializable]
public class SweepstakesConfig
{
	public SweepstakesConfig() {}
    public int EmailCollectionReward { get; set; }
}
