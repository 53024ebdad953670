/*
 * Shows the progressive value with index ID for one machine in a text mesh, refreshed every
 * FixedUpdate from that machine's scaling progressive manager, with optional thousand or million
 * rounding.
 */
using System;
using UnityEngine;

public class SingleProgMeterUpdater : MonoBehaviour {

	public int ID;
	public tk2dTextMesh TextAsset;
	public bool RoundToThousand;
	public bool RoundToMillion;
	public string MachineName = "NULL";

	void Start () {
		TextAsset.text = "NULL";
	}

	void Update () {

	}

	void FixedUpdate () {
		// MachineName must be changed from its "NULL" default before physics steps run, or every
		// step throws.
		if (MachineName == "NULL") {
			throw new Exception("In ProgUpdater for the current machine:FixedUpdate() - MachineName is \" NULL\"");
		}
		if (TextAsset == null) {
			throw new Exception("In ProgUpdater for the current machine:FixedUpdate() - TextAsset is  null");
		}

		var scalingManager = PersistedLogicManager.Instance.GetScalingProgManagerForMachine(MachineName);
		// With no manager, the text keeps its last value, which is "NULL" until the first
		// successful update.
		if (scalingManager != null) {
			TextAsset.text = Util.CreditFormat(scalingManager.GetProgressiveValue(ID), this.RoundToThousand, this.RoundToMillion);
		}
	}
}
