/*
 * Holds a named cohort and its conditions, parsed from a config dictionary. A missing key yields
 * an empty name or an empty condition list.
 */
using System.Collections.Generic;

public class Cohort {
	public string Name;
	public List< Condition > Conditions;

	public void ParseCohortConfig(Dictionary< string, object > dataObject) {
		Name = dataObject.ContainsKey("CohortName") ? dataObject["CohortName"] as string : string.Empty;
		Conditions = dataObject.ContainsKey("Conditions") ? Condition.ParseConditions(dataObject["Conditions"] as List< object >) : new List< Condition >();
	}
}
