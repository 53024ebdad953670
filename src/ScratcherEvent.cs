/*
 * Builds one scratcher event from a parsed config dictionary. Name and Scratchers must be present,
 * or indexing throws KeyNotFoundException. Title, Description, Conditions and FreeGrants fall back
 * to defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// A scratch-card event (ScratcherConfig.Events): the cards it offers while its conditions hold,
/// and the cards it gives once to every player.
/// </summary>
public class ScratcherEvent
{
    public ScratcherEvent(Dictionary<string, object> value)
    {
        Key = value["Name"] as string;
        // Title falls back to the event key.
        Title = value.ContainsKey("Title") ? value["Title"] as string : Key;
        Description = value.ContainsKey("Description") ? value["Description"] as string : string.Empty;
        Scratchers = (value["Scratchers"] as List<object>).Select(s => s as string).ToList();
        // Key is passed on so the parsed conditions know their event.
        Conditions = value.ContainsKey("Conditions") ? Condition.ParseConditions(value["Conditions"] as List<object>, Key) : new List<Condition>();
        FreeGrants = value.ContainsKey("FreeGrants") ? (value["FreeGrants"] as List<object>).Select(g =>
        {
            var grant = g as Dictionary<string, object>;
            // For example, a grant {"Scratcher": "Gold", "Count": 3} becomes a resource named
            // "Scratcher_Gold" with Count 3.0.
            return new Resource { Name = "Scratcher_" + grant["Scratcher"], Count = Convert.ToDouble(grant["Count"]) };
        }).ToList() : new List<Resource>();
    }

    public string Key { get; private set; }
    public string Title { get; private set; }
    public string Description { get; private set; }
    public List<string> Scratchers { get; private set; }
    public List<Condition> Conditions { get; private set; }
    public List<Resource> FreeGrants { get; private set; }
}
