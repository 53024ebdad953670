/*
 * Valid while the local current time lies within StartDate and EndDate, with both ends inclusive.
 */
using System;

public class DateRangeCondition : Condition
{
	public DateRangeCondition(DateTime startDate, DateTime endDate)
	{
		this.StartDate = startDate;
		this.EndDate = endDate;
	}

	public DateTime StartDate { get; set; }
	public DateTime EndDate { get; set; }

	public override bool IsValid()
	{
		var now = DateTime.Now;
		return this.StartDate <= now && now <= this.EndDate;
	}
    public const string ConfigKey = "DateRange";
}
