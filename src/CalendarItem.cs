/*
 * Builds a calendar entry from a config dictionary. Its title, description and big icon come from
 * the AdventCalendarManager award config whose Type matches the entry's Type.
 */
using System.Collections.Generic;

public class CalendarItem
{
	//type
	public string Type;
	public string Title = null;
	public string Description = null;
	public string BigIcon;
	public Dictionary<string, object> AwardConfig;
	private List<object> CalendarAwardConfigs;
	
	public CalendarItem (Dictionary<string, object> value)
	{
		Type = value ["Type"] as string;

		CalendarAwardConfigs = AdventCalendarManager.Instance.AwardsConfigs;
		// The first award config with an equal Type is kept in AwardConfig, and subclasses fall
		// back to it for their own values.
		AwardConfig = CalendarAwardConfigs.Find (delegate(object x) {
			return (x as Dictionary<string, object>) ["Type"].Equals(Type);
		}) as Dictionary<string, object>;
		Title = AwardConfig ["Title"] as string;

		Description = AwardConfig ["Description"] as string;

		BigIcon = AwardConfig["BigIconImage"] as string;
	}

	public int DayCount { get; set; }
}
