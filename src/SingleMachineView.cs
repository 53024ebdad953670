/*
 * Configures the reel views of a single-line slot machine from its config when the component
 * starts, and offers bulk operations over all reels. Setup must assign the machine before Start
 * runs, because Config reads Machine.
 */
using System.Collections.Generic;

using UnityEngine;

using Engine;

public class SingleMachineView : MonoBehaviour
{
	public List<ReelView> Reels;
	public tk2dSpriteCollectionData SpriteCollection;

	public SingleLineSlotMachine Machine
	{
		get;
		set;
	}

	private SingleLineSlotConfig Config
	{
		get
		{
			return Machine.Config as SingleLineSlotConfig;
		}
	}

	public void Setup(SingleLineSlotMachine machine)
	{
		Machine = machine;
	}

	private void Start ()
	{
		int[] reelPositions = null;
		// ReelStartPositions is a comma-separated list of symbol indexes, one per reel. For
		// example, "3,0,7" with a ReelCount of 3 gives the positions 3, 0 and 7.
		if (!string.IsNullOrEmpty(Config.ReelStartPositions))
		{
			string[] s = Config.ReelStartPositions.Split(',');

			// A count mismatch or an out-of-range index is only logged, and execution continues.
			if (s.Length != Config.ReelCount)
			{
				Debug.LogError("ReelStartPositions set but not matching ReelCount!");
			}

			reelPositions = new int[Config.ReelCount];

			for (int i = 0; i < Config.ReelCount; i++)
			{
				reelPositions[i] = System.Convert.ToInt32(s[i]);
				if (reelPositions[i] < 0 || reelPositions[i] >= Config.Layout[i].Count)
				{
					Debug.LogError("ReelStartPositions set but not a valid reel index: " + reelPositions[i]);
				}
			}
		}

		// Reel i takes Layout[i] and, when positions are set, reelPositions[i], so Reels must not
		// outnumber the configured reels.
		for (int i = 0; i < Reels.Count; i++)
		{
			ReelView reel = Reels[i];
			BoxCollider col = reel.GetComponent<BoxCollider>();
			Vector3 size = col.size;

			reel.ArtSet = SpriteCollection;
			reel.Size = new Vector2(size.x, size.y);
			reel.ReelIndex = i;
			reel.SlotConfig = Config;
			reel.VisibleSymbols = Config.VisibleSymbolsPerReel;
			reel.SymbolBG = Config.SymbolBG;
			reel.Symbols = Config.Layout[i];
			reel.ReelPosition = reelPositions != null ? reelPositions[i] : UnityEngine.Random.Range(0, reel.Symbols.Count - 1);
			reel.MachineName = Config.Name;
		}
	}

	public void StartSpinning()
	{
		foreach (ReelView view in Reels)
		{
			view.StartSpin(Config.SpinningSpeed, true);
		}
	}

	public void DimEverything()
	{
		for (int i = 0; i < Reels.Count; i++)
		{
			ReelView reel = Reels[i];
			if (reel != null)
			{
				reel.DimEverything();
			}
		}
	}

	public void ResetEverything()
	{
		for (int i = 0; i < Reels.Count; i++)
		{
			ReelView reel = Reels[i];
			if (reel != null)
			{
				reel.StopAllSymbolAnimations();
			}
		}
	}

	public void FocusCenterlineSymbols()
	{
		// Integer division picks the middle row. For example, 3 visible symbols gives index 1,
		// which is shown at full shader amount while the others drop to 0.30.
		int centerIndex = Config.VisibleSymbolsPerReel / 2;
		foreach (ReelView reel in Reels)
		{
			for (int i = 0; i < Config.VisibleSymbolsPerReel; i++)
			{
				SymbolView sv = reel.GetSymbolAtRelative(i);
				if (i == centerIndex)
				{
					sv.ShaderAmount =  1.0f;
				}
				else
				{
					sv.ShaderAmount =  0.30f;
				}
			}
		}
	}
}
