/*
 * Runs a slot-machine watermark bonus: decorative watermarks appear on spinning symbols, and on a
 * hit a weighted result fixes how many cells end watermarked and the credit multiplier.
 * StartBonusFeature hooks the reels and records grid size. PrespinBonusFeature rolls the outcome
 * and fills FinalWatermarks, and PrestopBonusFeature switches rotations from random to final
 * watermarks. Each reel stop plays a numbered hit sound, then PlayBonusFeature or LoseBonusFeature
 * finishes. Per-spin fields are shared and reset in PrespinBonusFeature, which must run first each
 * spin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

public class WatermarkBonusFeatureModifier : BaseBonusFeatureModifier
{
	public string CollectionName { get; set; }
	
	public GameObject Watermark { get; set; }
	public GameObject WatermarkWinAnim { get; set; }
	public GameObject WatermarkLoseAnim { get; set; }
	public Dictionary<string, GameObject> WatermarkWinCelebration { get; set; }
	public float WatermarkX { get; set; }
	public float WatermarkY { get; set; }
	public double WatermarkPercent { get; set; }
	public double TeaseRate { get; set; }
	public List<object> Results { get; set; }

	public const string ConfigKey = "Watermark";

	private bool Hit;

	private bool Tease;

	private int TotalWeight;

	private int Matches;

	private int Multiplier;

	private const float WinAnimationTime = 4f;

	private const float LoseAnimationTime = 1f;

	private int Direction;

	private int VisibleSymbolCount;

	private int ReelCount;

	/// <summary>
	/// Starts high so the first result always lowers it; with no results it stays 99999 and bounds
	/// the tease count.
	/// </summary>
	private int LowestMatchCount = 99999;

	/// <summary>
	/// Counts hit sounds across reel stops within one spin and picks the numbered clip.
	/// </summary>
	private int MatchCounter;

	/// <summary>
	/// True while reels spin freely; PrestopBonusFeature clears it so rotations place only final
	/// watermarks.
	/// </summary>
	private bool SpinningReel = true;

	private string Assets;

	/// <summary>
	/// Each entry's x is a reel index and y an index into that reel's ReelSymbols strip, not a
	/// visible row.
	/// </summary>
	private List<Vector2> FinalWatermarks = new List<Vector2>();

	public WatermarkBonusFeatureModifier(List<string> machines, string lobbyCard, string banner, string dialogBGImage, string prefabToLoadOnClick, string featureImage, string featureIcon, List<object> subMachines, List<object> offset, string featureName, List<object> sfx, double anticipationRate, double hitRate, double teaseRate, double watermarkPercent, string collectionName, List<object> results)
		: base(machines, featureName, anticipationRate, hitRate, featureImage, featureIcon)
	{
		WatermarkFeature watermarkFeature = new WatermarkFeature();
		watermarkFeature.FeatureName = featureName;
		watermarkFeature.AnticipationRate = anticipationRate;
		watermarkFeature.HitRate = hitRate;
		Feature = watermarkFeature;
		Watermark = Resources.Load<GameObject>("BonusFeatureEvents/Watermark/Watermark");
		WatermarkWinAnim = Resources.Load<GameObject>("BonusFeatureEvents/Watermark/WatermarkWinAnim");
		WatermarkLoseAnim = Resources.Load<GameObject>("BonusFeatureEvents/Watermark/WatermarkLoseAnim");
		WatermarkWinCelebration = new Dictionary<string, GameObject>();
		// offset needs at least two numeric entries, x then y, used as every watermark's local
		// position on its symbol.
		WatermarkX = Convert.ToSingle(offset[0]);
		WatermarkY = Convert.ToSingle(offset[1]);
		WatermarkPercent = watermarkPercent;
		TeaseRate = teaseRate;
		Results = results;
		SetSubMachines(subMachines);
		DialogBGImage = dialogBGImage;
		LobbyCard = lobbyCard;
		Banner = banner;
		PrefabToLoadOnClick = prefabToLoadOnClick;
		// Each result must be a dictionary, or the foreach cast throws. It needs Weight, Matches
		// and Asset here, and Multiplier when picked. Weights 70, 25, 5 give TotalWeight 100;
		// Matches 3, 4, 5 give LowestMatchCount 3.
		foreach (Dictionary<string, object> result in Results)
		{
			TotalWeight += Convert.ToInt32(result["Weight"]);
			int matches = Convert.ToInt32(result["Matches"]);
			string text = result["Asset"] as string;
			if (matches < LowestMatchCount)
			{
				LowestMatchCount = matches;
			}
			// One celebration prefab per asset name; a repeated Asset overwrites the earlier
			// entry.
			WatermarkWinCelebration[text] = Resources.Load<GameObject>("BonusFeatureEvents/Watermark/WatermarkWinCelebration_" + text);
		}
	}

	public override string GetBonusType()
	{
		return "Watermark";
	}

	public override IEnumerator PlayBonusFeature(SimpleMachineView view, Spin spin)
	{
		yield return new WaitForSeconds(0.5f);
		View = view;
		double winCount = 0.0;
		// The win is Multiplier times the bet, e.g. 5 × 200 = 1000 credits, saved before the UI
		// refresh. With Multiplier 0 nothing is credited and winCount stays 0.
		if (Multiplier > 0)
		{
			User user = UserManager.Instance.User;
			winCount = (double)Multiplier * user.BetAmount;
			Resource resource = new Resource();
			resource.Name = "Credits";
			resource.Count = winCount;
			Resource resource2 = resource;
			user.UpdateResource(resource2);
			UserManager.Instance.Save(true);
			view.Root.UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
			StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "watermark", winCount);
		}
		foreach (Vector2 wo in FinalWatermarks)
		{
			// The symbol view is found by matching its WeightedSymbol to the strip entry at (x,
			// y). Its static watermark is then swapped for the win animation.
			WeightedSymbol wsymbol = view.Reels[(int)wo.x].ReelSymbols[(int)wo.y];
			SimpleSymbol symbol = view.Reels[(int)wo.x].GetSymbolViews().First((SimpleSymbol w) => w.WeightedSymbol == wsymbol);
			if (symbol.Watermark != null)
			{
				UnityEngine.Object.Destroy(symbol.Watermark);
				symbol.Watermark = null;
			}
			GameObject watermarkWin = Util.InstantiateOnParent(WatermarkWinAnim, symbol.gameObject.transform);
			watermarkWin.transform.localPosition = new Vector3(WatermarkX, WatermarkY, -1f);
			watermarkWin.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
			if (view.FeatureSprite != null)
			{
				tk2dSprite sprite = watermarkWin.GetComponent<tk2dSprite>();
				sprite = view.FeatureSprite;
			}
			symbol.Watermark = watermarkWin;
		}
		// Relies on a hit in PrespinBonusFeature having set Assets to one of the asset names
		// loaded in the constructor.
		GameObject winAnimation = Util.InstantiateOnParent(WatermarkWinCelebration[Assets], view.gameObject.transform);
		winAnimation.transform.localPosition = new Vector3(0f, 0f, 0f);
		winAnimation.transform.localScale = new Vector3(1f, 1f, 1f);
		CreditAmountTarget winAnim = winAnimation.GetComponent<CreditAmountTarget>();
		if (winAnim != null)
		{
			winAnim.Increment(winCount, delta: false, 3f);
		}
		yield return new WaitForSeconds(WinAnimationTime);
	}

	public override IEnumerator LoseBonusFeature(SimpleMachineView view, Spin spin)
	{
		View = view;
		// With no final watermarks, i.e. a miss without tease, it returns at once without waiting.
		// Otherwise teased cells get the lose animation and it waits one second.
		if (FinalWatermarks.Count > 0)
		{
			foreach (Vector2 wo in FinalWatermarks)
			{
				WeightedSymbol wsymbol = view.Reels[(int)wo.x].ReelSymbols[(int)wo.y];
				SimpleSymbol symbol = view.Reels[(int)wo.x].GetSymbolViews().First((SimpleSymbol w) => w.WeightedSymbol == wsymbol);
				if (symbol.Watermark != null)
				{
					UnityEngine.Object.Destroy(symbol.Watermark);
					symbol.Watermark = null;
				}
				GameObject watermarkLose = Util.InstantiateOnParent(WatermarkLoseAnim, symbol.gameObject.transform);
				watermarkLose.transform.localPosition = new Vector3(WatermarkX, WatermarkY, -1f);
				watermarkLose.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
				if (view.FeatureSprite != null)
				{
					tk2dSprite sprite = watermarkLose.GetComponent<tk2dSprite>();
					sprite = view.FeatureSprite;
				}
				symbol.Watermark = watermarkLose;
			}
			yield return new WaitForSeconds(LoseAnimationTime);
		}
	}

	public override void InitUI(SimpleMachineRoot root)
	{
		GameObject watermarkEvent = Resources.Load("BonusFeatureEvents/Watermark/WatermarkBonusEventUI") as GameObject;
		GameObject watermarkEventUI = Util.InstantiateOnParent(watermarkEvent, root.UI.CurrentSlotMachineUI.BasicFeatureUILayer.transform);
		WatermarkFeatureUI eventUI = watermarkEventUI.GetComponent<WatermarkFeatureUI>();
		// The UI component receives the same Results list and becomes the machine UI's
		// BasicFeatureUI.
		eventUI.Init(Results, root);
		root.UI.CurrentSlotMachineUI.BasicFeatureUI = eventUI;
	}

	public override void StartBonusFeature(SimpleMachineView view)
	{
		SpinningReel = true;
		View = view;
		foreach (SimpleReelView reel in view.Reels)
		{
			// From here every symbol rotation rerolls its watermark and every reel stop plays hit
			// sounds; the inner loop covers symbols already showing.
			reel.OnSymbolRotation = (Action<SimpleReelView, SimpleSymbol>)Delegate.Combine(reel.OnSymbolRotation, new Action<SimpleReelView, SimpleSymbol>(AddWatermarkToSymbol));
			reel.OnReelStopped += PlayWatermarkSound;
			List<SimpleSymbol> symbolViews = reel.GetSymbolViews();
			foreach (SimpleSymbol symbol in symbolViews)
			{
				AddWatermarkToSymbol(reel, symbol);
			}
		}
		Direction = 1;
		if (view.SpinReelsSpeed < 0f)
		{
			Direction = -1;
		}
		// Grid size comes from reel 0's visible height. PrespinBonusFeature numbers cells with it
		// for every reel, so these must be set before any prespin.
		VisibleSymbolCount = view.Reels[0].VisibleSymbolHeight;
		ReelCount = view.Reels.Count;
	}

	public override IEnumerator PrespinBonusFeature(SimpleMachineView view, Spin spin)
	{
		SpinningReel = true;
		Hit = false;
		Tease = false;
		Matches = 0;
		Multiplier = 0;
		Assets = string.Empty;
		MatchCounter = 0;
		FinalWatermarks = new List<Vector2>();
		View = view;
		// A hit in any basic feature result triggers a weighted pick over 0..TotalWeight-1. With
		// weights 70, 25, 5, a roll of 80 skips the first (80 - 70 = 10) and picks the second.
		if (spin.Result.BasicFeatureResults.Any((BasicFeatureResult f) => f.IsHit))
		{
			Hit = true;
			int roll = UnityEngine.Random.Range(0, TotalWeight);
			foreach (Dictionary<string, object> result in Results)
			{
				int weight = Convert.ToInt32(result["Weight"]);
				if (roll < weight)
				{
					Matches = Convert.ToInt32(result["Matches"]);
					Multiplier = Convert.ToInt32(result["Multiplier"]);
					Assets = result["Asset"] as string;
					break;
				}
				roll -= weight;
			}
		}
		else
		{
			// Range(0, 10001) / 10000 yields 0.0 to 1.0 in steps of 0.0001. TeaseRate 0.05 teases
			// about 5% of misses, and 1.0 teases all.
			double roll = (double)UnityEngine.Random.Range(0, 10001) / 10000.0;
			if (roll <= TeaseRate)
			{
				Tease = true;
			}
		}
		List<int> symbolPositions = new List<int>();
		if (Hit)
		{
			// Picks Matches distinct cells in 0..ReelCount*VisibleSymbolCount-1, probing forward
			// with wraparound past taken cells. Matches must not exceed the cell count, or the
			// probe never ends.
			for (int k = 0; k < Matches; k++)
			{
				int position = UnityEngine.Random.Range(0, ReelCount * VisibleSymbolCount);
				while (symbolPositions.Contains(position))
				{
					position++;
					if (position >= ReelCount * VisibleSymbolCount)
					{
						position = 0;
					}
				}
				symbolPositions.Add(position);
			}
		}
		else if (Tease)
		{
			// The upper bound is excluded, so a tease shows 1 to LowestMatchCount-1 watermarks,
			// fewer than any winning result's Matches. LowestMatchCount 3 gives 1 or 2.
			int teaseCount = UnityEngine.Random.Range(1, LowestMatchCount);
			for (int l = 0; l < teaseCount; l++)
			{
				int position = UnityEngine.Random.Range(0, ReelCount * VisibleSymbolCount);
				while (symbolPositions.Contains(position))
				{
					position++;
					if (position >= ReelCount * VisibleSymbolCount)
					{
						position = 0;
					}
				}
				symbolPositions.Add(position);
			}
		}
		foreach (int pos in symbolPositions)
		{
			// Cells are numbered reel by reel: with 3 rows, cell 7 is reel 2, row 1. The row is
			// added to the reel's final stop and wrapped, so stop 19 on a 20-symbol strip, row 1,
			// gives strip index 0.
			int reelIndex = Convert.ToInt32(Math.Floor((double)pos / (double)VisibleSymbolCount));
			int row = pos % VisibleSymbolCount;
			int finalPosition = spin.Result.FinalPositions[reelIndex];
			SimpleReelView simpleReelView = view.Reels[reelIndex];
			FinalWatermarks.Add(new Vector2(reelIndex, (finalPosition + row) % simpleReelView.ReelSymbols.Count));
		}
		yield break;
	}

	public override IEnumerator PrestopBonusFeature(SimpleMachineView view, Spin spin)
	{
		// After this, AddWatermarkToSymbol draws only FinalWatermarks as symbols rotate into
		// place.
		SpinningReel = false;
		View = view;
		yield break;
	}

	public void AddWatermarkToSymbol(SimpleReelView reel, SimpleSymbol symbol)
	{
		int reelIndex = reel.ReelIndex;
		// Symbol views are reused as they rotate, so any old watermark is removed before a new one
		// is chosen.
		if (symbol.Watermark != null)
		{
			UnityEngine.Object.Destroy(symbol.Watermark);
			symbol.Watermark = null;
		}
		if (SpinningReel)
		{
			// While spinning, each symbol gets a decorative watermark with probability
			// WatermarkPercent, using the same 0..1 roll as the tease check.
			double roll = (double)UnityEngine.Random.Range(0, 10001) / 10000.0;
			if (roll <= WatermarkPercent)
			{
				GameObject gameObject = Util.InstantiateOnParent(Watermark, symbol.gameObject.transform);
				gameObject.transform.localPosition = new Vector3(WatermarkX, WatermarkY, -1f);
				gameObject.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
				symbol.Watermark = gameObject;
			}
			return;
		}
		foreach (Vector2 finalWatermark in FinalWatermarks)
		{
			// After prestop, a watermark goes only where the reel index and the symbol's strip
			// index match a FinalWatermarks entry.
			if ((float)reelIndex != finalWatermark.x || (float)reel.ReelSymbols.IndexOf(symbol.WeightedSymbol) != finalWatermark.y)
			{
				continue;
			}
			GameObject gameObject2 = Util.InstantiateOnParent(Watermark, symbol.gameObject.transform);
			gameObject2.transform.localPosition = new Vector3(WatermarkX, WatermarkY, -1f);
			gameObject2.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
			if (View.FeatureSprite != null)
			{
				tk2dSprite sprite = gameObject2.GetComponent<tk2dSprite>();
				sprite = View.FeatureSprite;
			}
			symbol.Watermark = gameObject2;
		}
	}

	public void PlayWatermarkSound(SimpleReelView reelView)
	{
		int reelIndex = reelView.ReelIndex;
		foreach (Vector2 finalWatermark in FinalWatermarks)
		{
			if ((float)reelIndex != finalWatermark.x)
			{
				continue;
			}
			// Numbers climb across reels within a spin: three final watermarks play _hit_1,
			// _hit_2, _hit_3. When the next clip is missing, the counter steps back and the last
			// existing clip repeats.
			MatchCounter++;
			AudioClip audioClip = Resources.Load<AudioClip>("BonusFeatureEvents/Watermark/WatermarkSounds/WatermarkProgressiveJackpot_hit_" + MatchCounter);
			if (audioClip == null)
			{
				MatchCounter--;
				audioClip = Resources.Load<AudioClip>("BonusFeatureEvents/Watermark/WatermarkSounds/WatermarkProgressiveJackpot_hit_" + MatchCounter);
			}
			if (audioClip != null)
			{
				SlotsAudioManager.Instance.Play(audioClip, 1f, 0f, audioClip.length, null);
			}
		}
	}
}
