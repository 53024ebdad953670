/*
 * Lists the config's VIP tiers in reverse order, one VIPBenefitsLine each, and wires the close and
 * info buttons; the info button queues the VIP status dialog before closing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Holoville.HOTween;

public class VIPBenefitsDialog : DialogView 
{
	public tk2dUIItem CloseButton;
	public tk2dUIItem InfoButton;
	public VIPBenefitsLine[] Lines;

	public void Init()
	{
		CloseButton.OnClick += OnClose;
		InfoButton.OnClick += OnInfoButton;

		VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		IEnumerable<VIPTier> tiers = vipConfig.Tiers.Reverse();

		// The loop stops one short, so the last reversed tier (the config's first) gets no line;
		// Lines needs at least Tiers.Length - 1 entries.
		for (int i = 0; i < tiers.Count() - 1; i++)
		{
			Lines[i].Populate(tiers.ElementAt(i));
		}
	}

	private void OnClose()
	{
		// Both handlers are detached here, so OnInfoButton reuses this method to close.
		CloseButton.OnClick -= OnClose;
		InfoButton.OnClick -= OnInfoButton;
		this.Close();
	}

	private void OnInfoButton()
	{
		UILogic UI = UnityEngine.Object.FindObjectOfType<UILogic>();
		if (UI != null)
		{
			VIPStatusDialogV3 statusDialog = UI.DialogManager.CreateDialog<VIPStatusDialogV3>("VIPStatusDialogV3", "DialogPrefabs/");
			statusDialog.Init(false, false);
			UI.DialogManager.Queue(statusDialog, false);	
		}

		OnClose();
	}
}
