/*
 * Promotion holding a list of modifiers, parsed from a config's Modifiers entry or left empty.
 */
using System.Collections.Generic;

public class Promotion
{
	public List<Modifier> Modifiers { get; set; }

	public Promotion(Dictionary<string, object> promoConfig, Dictionary<string, object> parentConfig)
	{
		// A missing Modifiers key yields an empty list, never null. A present entry is cast with
		// as, so a non-list value reaches ParseModifiers as null.
		List<Modifier> modifiers = ((!promoConfig.ContainsKey("Modifiers")) ? new List<Modifier>() : Modifier.ParseModifiers(promoConfig["Modifiers"] as List<object>, parentConfig));
		Modifiers = modifiers;
	}

	public Promotion()
	{
		Modifiers = new List<Modifier>();
	}
}
