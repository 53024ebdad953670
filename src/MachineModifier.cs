/*
 * Parses one modifier entry: the machine names it targets and its RTP modifier. The modifier is
 * read as a number, stored as a float, and defaults to 0 when absent.
 */
using System;
using System.Collections.Generic;

public class MachineModifier {
	public List< string > MachineNames;
	public float RTPModifier;

	public void ParseMachineModifierConfig( Dictionary< string, object > dataObject ) {
		MachineNames = new List< string >();
		if (dataObject.ContainsKey("Machines")) {
			List<object> machines = dataObject ["Machines"] as List<object>;
			foreach (object MachineName in machines) {
			    MachineNames.Add(MachineName as string);
			}
		}
		RTPModifier = dataObject.ContainsKey("RTPModifier") ? (float)Convert.ToDouble(dataObject["RTPModifier"]) : 0;
	}
}
