/*
 * Valid on any of the configured weekdays, judged by local time. It can also report the earliest
 * upcoming date for those weekdays.
 */
using System;
using System.Collections.Generic;

public class DayOfTheWeekCondition : Condition
{
	public DayOfTheWeekCondition(IEnumerable<string> days)
	{
		Days = new HashSet<DayOfWeek>();

		foreach (var day in days)
		{
			// Names are parsed case-insensitively, so "monday" works. An unknown name makes
			// Enum.Parse throw, and duplicate names collapse in the set.
			Days.Add((DayOfWeek)Enum.Parse(typeof(DayOfWeek), day, true));
		}
	}

	public HashSet<DayOfWeek> Days { get; private set; }

	public override bool IsValid()
	{
		DayOfWeek today = System.DateTime.Now.DayOfWeek;

		return this.Days.Contains(today);
	}

    /// <summary>
    /// Returns the next date where the condition could be valid
    /// </summary>
    public DateTime GetNextValidDate(DateTime startDate)
    {
        // Each configured weekday contributes one candidate date, and after the ascending sort the
        // earliest wins.
        List<DateTime> dates = new List<DateTime>();

        foreach (var day in this.Days)
        {
            dates.Add(Util.GetNextWeekday(startDate, day));
        }
        
        // sort the dates ascending
        dates.Sort(
            delegate(DateTime d1, DateTime d2)
            {
                return d1.CompareTo(d2);
            }
        );

        // With no days configured the list is empty, so indexing it throws. The time of day is
        // dropped from the result.
        return dates[0].Date;
    }
    public const string ConfigKey = "DayOfTheWeek";
}
