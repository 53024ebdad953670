/*
 * Drives the watermark bonus overlay on a slot machine. Init stores the reward data and machine
 * root, then calls UpdateUI. UpdateUI fills each container with a reward of multiplier times the
 * current bet and a match-count sprite, then aligns the overlay with the main machine view. When
 * the machine's active bonus event is a watermark modifier, it also loads that event's remote icon
 * and watermark image. EnableDisableWatermark toggles the watermark object on every symbol of
 * every reel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Engine;

public class WatermarkFeatureUI : BasicFeatureUI {

	private List<object> Data { get; set; }
	public SimpleMachineRoot Root { get; set; }
	public List<WatermarkContainer> WatermarkContainers;
	public List<tk2dSprite> WaterMarkIcon;


	public tk2dSprite FeatureSprite { get; set; }
	public RemoteTexture RemoteFeatureTexture { get; set; }

	private const int TOURNAMENT_OFFSET_X = 50;

	public void Init(List<object> data, SimpleMachineRoot root){


		Root = root;
		Data = data;

		UpdateUI ();
	}



	public override void UpdateUI() {

		int index = 0;
		if (Data != null) {
			foreach (Dictionary<string, object> data in Data) {

				// Entries map in order onto WatermarkContainers, so entry n fills container n. For
				// example, Multiplier 5 with a bet of 100 shows a reward of 500, and Matches 3
				// picks sprite "number_3".
				int multiplier = Convert.ToInt32 (data ["Multiplier"]);
				int matchCount = Convert.ToInt32 (data ["Matches"]);


				WatermarkContainers [index].RewardText.text = Util.CreditFormat (multiplier * UserManager.Instance.User.BetAmount);
				WatermarkContainers [index].MatchCount.SetSprite ("number_" + matchCount);
				index++;
			}
		}

		if (Root != null) {
			int eventOffset = 0;

			// With the TournamentsV2 experiment at 1, the overlay sits 50 units right of the
			// machine view; otherwise it matches the view's x exactly.
			if (UserManager.Instance.GetExperiment ("TournamentsV2") == 1 ) {
				eventOffset = TOURNAMENT_OFFSET_X;
			}
			gameObject.transform.localPosition = new Vector3 (Root.MainMachineView.gameObject.transform.localPosition.x + eventOffset, Root.MainMachineView.gameObject.transform.localPosition.y, Root.MainMachineView.gameObject.transform.localPosition.z);
			gameObject.transform.localScale = Root.MainMachineView.gameObject.transform.localScale;
		}

		if (Root == null) {
			return;
		}

		BaseBonusFeatureModifier activeBonus = GameEventManager.Instance.GetActiveBonusMachineEvent(Root.MachineName, true);
		if (activeBonus != null && activeBonus is WatermarkBonusFeatureModifier) {

			//load feature icons
			if(!String.IsNullOrEmpty(activeBonus.FeatureIcon)){
				foreach(tk2dSprite sprite in WaterMarkIcon){
					StartCoroutine (Util.LoadRemoteAsset(sprite, activeBonus.FeatureIcon, 1.0f, 1.0f));
				}
			}

			//load watermark
			if(!String.IsNullOrEmpty(activeBonus.FeatureImage)){
				RemoteFeatureTexture = null;
				RemoteFeatureTexture = Util.LoadAndCacheImage (FeatureSprite, activeBonus.FeatureImage);

				// The feature sprite is handed to the machine view so that the view can show the
				// loaded watermark image.
				activeBonus.View = Root.MainMachineView;
				Root.MainMachineView.FeatureSprite = FeatureSprite;
			}


		}
	}

	public void EnableDisableWatermark(bool visible){
		foreach (SimpleReelView reel in Root.MainMachineView.Reels) {
			foreach (SimpleSymbol symbol in reel.GetSymbolViews ()) {
				if (symbol.Watermark != null) {
					symbol.Watermark.SetActive (visible);
				}
			}
		}
	}

}
