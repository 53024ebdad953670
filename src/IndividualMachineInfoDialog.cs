/*
 * Shows one machine's payout info. Init builds a prefab name from the slot config and takes the
 * given prefab, or loads it from the latest asset bundle or from Resources. It instantiates the
 * prefab under this dialog, wires its first button to Close and fills its payout panel. Showing
 * and closing both log a stats event with the source and machine name that Init stores, so Init
 * must run before Close. Close also raises OnPlayClicked after closing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IndividualMachineInfoDialog : DialogView
{
	public static string INFO_BUTTON = "infoButton";
	public static string AUTO_POP = "autoPop";
	public static string ACHIEVEMENT_BUTTON = "achievementButton";

	public tk2dUIItem PlayButton;

	public event Action OnPlayClicked;

	private string Source;
	private Engine.SlotConfig Config;

	private void Start()
	{

	}

	public void Init(Engine.SlotConfig config, string source, GameObject prefab = null)
	{
		// Worked example: a config named "Slot" that is not single-line and has experiment variant
		// 2 gives "Slot_reward_physical2". A variant of 0 or less adds nothing.
		string slotName = config.Name + "_reward";

		Source = source;
		Config = config;

		if (!(config is Engine.SingleLineSlotConfig))
		{
			slotName += "_physical";
		}
	
		if (config.MachineVariants > 1)
		{
			int variant = UserManager.Instance.GetExperiment("Machine" + config.Name);
			if (variant > 0)
			{
				slotName += variant.ToString();
			}
		}
		
		GameObject slotPrefab = prefab;

		// A prefab passed in skips loading. Without a SlotLoader, the prefab comes from Resources
		// instead.
		if (slotPrefab == null)
		{
			// First try to reach the dialog via the slotloader.
			if (SlotLoader.LatestLoader != null)
			{
				slotPrefab = SlotLoader.LatestLoader.Bundle.LoadAsset<GameObject>(slotName);
			}
			else
			{
				slotPrefab = Resources.Load(slotName) as GameObject;
			}
		}

		if (slotPrefab == null)
		{
			throw new NullReferenceException("Could not load prefab: " + slotName + ".prefab to show the machine info dialog");
		}

		slotPrefab = (GameObject)Instantiate(slotPrefab, Vector3.zero, Quaternion.identity);
		slotPrefab.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
		Radical.SetParent(slotPrefab, gameObject);

		// Make the Stoplight able to Play and Close the dialog
		tk2dUIItem[] buttons = slotPrefab.GetComponentsInChildren<tk2dUIItem>();
		// The first tk2dUIItem found in the instantiated hierarchy is taken as the play button.
		PlayButton = buttons[0];
		PlayButton.OnClick += Close;

		// Adjust the children positions of all tk2dUIMasks, as tk2dUIMask.Build() is buggy if it is 0 in z (symptom: the masked content isn't shown always)
		tk2dUIMask[] masks = slotPrefab.GetComponentsInChildren<tk2dUIMask>();
		foreach (tk2dUIMask mask in masks)
		{
			if (mask != null && mask.gameObject != null && mask.gameObject.transform != null)
			{
				Vector3 position = mask.gameObject.transform.localPosition;
				position.z = -10;
				mask.gameObject.transform.localPosition = position;
				mask.depth = 35.0f;
				mask.Build();
			}
		}

		// Init the RewardPanel to show the machines' payout
		IndividualMachineInfoPanel[] panels = slotPrefab.GetComponents<IndividualMachineInfoPanel>();
		// Only a panel on the prefab's root object is initialised, and only when one exists.
		if (panels != null && panels.Length > 0)
		{
			panels[0].Init(config);
		}

		StatsManager.Instance.LogEvent("individualMachineInfoDialogView", new Dictionary<string, object>
		{
			{ "source", Source }, 
			{ "machine", Config.Name }
		});
	}	

	public override void Close()
	{
		StatsManager.Instance.LogEvent("individualMachineInfoDialogClose", new Dictionary<string, object> 
		{ 
			{ "source", Source }, 
			{ "machine", Config.Name }
		});

		base.Close();

		if (OnPlayClicked != null)
		{
			OnPlayClicked();
		}	
	}
}
