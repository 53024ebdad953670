/*
 * Adds display conditions to a lobby item, parsed from "Conditions", or empty when that key is
 * absent.
 */
using System.Collections.Generic;
using Engine;

public class LobbyItemConfig : LobbyItem
{
	public List<Condition> Conditions;

	public void ParseLobbyItemConfig(Dictionary<string, object> dataObject)
	{
		Conditions = dataObject.ContainsKey("Conditions") ? Condition.ParseConditions(dataObject ["Conditions"] as List<object>, string.Empty) : new List<Condition>();
	}
}
