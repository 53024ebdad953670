/*
 * One parsed free-play rule: its trigger thresholds, reward size, machine exclusions and
 * conditions.
 */
using System.Collections.Generic;

public class FreePlayData
{
	public string Key;
	public int ConsecutiveLoses;
	public double Chance;
	public int FreeSpins;
	public int MaxActivationsPerDay;
	public List<string> ExcludedMachines;
	public List<Condition> Conditions;
}
