/*
 * Stops a slot machine's reels one after another once a spin result is known, then runs the sound
 * and VFX that follow each stop. The coroutine Process calls StopAt on each reel, in index order
 * or in a custom order from the spin's display mechanics. It waits on the NextStopTime deadline
 * before the next reel, and anticipation, custom timings, super symbols and instant stops all move
 * that deadline. Each reel reports back through OnReelStopped, which SetupReelListeners must
 * subscribe before the first StopAt. That handler plays stop and hit sounds, optionally follows
 * the stop curve, spawns post-stop VFX and counts stopped reels; the last one triggers
 * OnAllReelsStopped and Complete. Skip sets QuickStop, which ends every pending wait, and spawned
 * objects are kept in lists so the clear methods can destroy them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Causes all reels to spin to a stop
/// </summary>
public class StopAllReelsOperation : MachineViewOperation
{
	/// <summary>
	/// The single reel-wide anticipation VFX on the upcoming reel. Process clears it before
	/// spawning a new one, so this class keeps at most one instance at a time.
	/// </summary>
	protected GameObject AnticipationReelInstance;
	/// <summary>
	/// Set after the first anticipation hit spawn. Later reels then spawn prefabs only for their
	/// own anticipated positions instead of repeating every earlier one.
	/// </summary>
	protected bool HasSpawnedAnticipationVFX;

	/// <summary>
	/// Local Z given to mission collect and bonus win VFX spawned over a symbol.
	/// </summary>
	protected const float SPAWN_Z = -5f;
	/// <summary>
	/// Multiplied by a symbol's highest payout to give its local Z. For example, a payout of 500
	/// gives -0.05 and a payout of 50 gives -0.005.
	/// </summary>
	protected const float Z_PRIORITY_AMOUNT = -0.0001f;

	/// <summary>
	/// Minimum number of free symbols visible on the reels stopped so far for reel anticipation to
	/// stay active. It is compared only when FreeSymbolNames is non-empty.
	/// </summary>
	protected int MinimumNumberFreeToAnticipate;
	protected string[] FreeSymbolNames;
	/// <summary>
	/// Set once the second-to-last reel has stopped; a later Skip then also turns on the auto spin
	/// hint.
	/// </summary>
	protected bool ReadyForNextSpinOnSkip;

	/// <summary>
	/// Per-symbol and per-reel anticipation hit instances, destroyed together by
	/// ClearAnticipationDelayed.
	/// </summary>
	protected List<GameObject> AnticipationInstances = new List<GameObject>();
	/// <summary>
	/// Animated replacements made in DoPostStopAnimations, each paired with the symbol it hides so
	/// that the symbol can be shown again.
	/// </summary>
	protected List<HighlightedBonusSymbol> HighlightedBonusSymbols = new List<HighlightedBonusSymbol>();
	protected List<GameObject> MissionCollectVFXs = new List<GameObject>();

	/// <summary>
	/// Optional bounce curve. When set, a stopped reel follows it before its post-stop work runs,
	/// unless the reel is locked.
	/// </summary>
	public AnimationCurve StopCurve { get; set; }

	protected bool HighlightBonusSymbols { get; set; }
	/// <summary>
	/// Invoked once from OnSkippedOrCompleted, then set to null.
	/// </summary>
	public System.Action OnReelsStopped { get; set; }

	/// <summary>
	/// Delay between consecutive reel stops; in turbo mode it is a third of the constructor
	/// argument.
	/// </summary>
	protected float StopTimeSeconds { get; set; }
	protected bool QuickStop { get; set; }
	/// <summary>
	/// Absolute Time.time deadline that Process waits for before issuing the next StopAt.
	/// </summary>
	protected float NextStopTime { get; set; }
	/// <summary>
	/// Makes the quick stop sound play only for the first reel that stops after a skip.
	/// </summary>
	protected bool PlayedQuickStopSoundOnce { get; set; }
	protected FlushVFXComponent FlushVFXHelper { get; set; }

	/// <summary>
	/// Counts reels whose post-stop step has run; reaching View.Reels.Count triggers
	/// OnAllReelsStopped.
	/// </summary>
	protected int ReelStopCount { get; set; }

	/// <summary>
	/// Example: the default 0.5 seconds between stops becomes about 0.167 seconds in turbo mode.
	/// AutoComplete is off, and Complete is called from OnAllReelsStopped once every reel has
	/// reported.
	/// </summary>
	public StopAllReelsOperation(SimpleMachineView view, float secondsBetweenStops = 0.5f, int minimumNumberFreeToAnticipate = 0, string[] freeSymbolNames = null) : base(view)
	{
		BlocksUIActions = true;
		HighlightBonusSymbols = true;
		AutoComplete = false;
		Skippable = false;
		StopTimeSeconds = secondsBetweenStops;
		MinimumNumberFreeToAnticipate = minimumNumberFreeToAnticipate;
		FreeSymbolNames = freeSymbolNames;

		if (view.Root.IsTurboModeEnabled())
		{
			StopTimeSeconds = secondsBetweenStops / 3f;
		}

		FlushVFXHelper = new FlushVFXComponent();
	}

	/// <summary>
	/// Process all reels stopping individually
	/// </summary>
	protected override IEnumerator Process()
	{
		// Reset so a skip in this run plays the quick stop sound again. Each loop iteration issues
		// StopAt first and waits afterwards, so every wait delays the next reel, not the current
		// one.
		PlayedQuickStopSoundOnce = false;
		Spin spin = View.LastSpinResult.Spin;

		// With no spin or no reels, the method logs an error and ends before any listener is
		// subscribed.
		if (spin == null || View.Reels.Count == 0)
		{
			Debug.LogError("Unable to stop reels. Unknown reel or stop position");
			yield break;
		}

		// Subscribed before the first StopAt call, so every reel's stop event reaches
		// OnReelStopped.
		SetupReelListeners();


		// The initial deadline. The first reel's StopAt is issued without waiting, and in the
		// plain case this deadline spaces out the second reel.
		NextStopTime = Time.time + StopTimeSeconds;

		AnticipationResults anticipation = spin.Result.AnticipationResults;

		// These defaults are used unless the UX data gives a positive value. A positive value from
		// the view's GetAnticipationTime overrides both.
		float anticipationSpeed = 1.4f;
		float anticipationTime = 1f;

		if (View.UXData != null)
		{
			if (View.UXData.AnticipationSpeed > 0)
			{
				anticipationSpeed = View.UXData.AnticipationSpeed;
			}

			if (View.UXData.AnticipationTime > 0)
			{
				anticipationTime = View.UXData.AnticipationTime;
			}
		}

		if (View.GetAnticipationTime() > 0)
			anticipationTime = View.GetAnticipationTime();

		// True when any reel is locked partway through a respin; it suppresses reel anticipation
		// for the whole stop sequence.
		bool lockedReelEvent = IsLockedReelEvent();
		
		LockedReelsFeatureView lockedReelsView = View.gameObject.GetComponent<LockedReelsFeatureView>();
		bool disableAnticipation = false;
		
		// A separate check: any locked-reel buff that still has turns remaining also disables reel
		// anticipation.
		if (lockedReelsView != null && lockedReelsView.DisableAnticipationDuringRespin)
		{
			List<LockedReelBuff> lockedReelBuffs = (View.gameObject.GetComponent<LockedReelsFeatureView>()).MachineFeature.GetLockedReelBuffs(UserManager.Instance.User); 
			foreach (LockedReelBuff buff in lockedReelBuffs)
			{
				if (buff.TurnsRemaining > 0)
				{
					disableAnticipation = true;
					break;
				}
			}
		}

		// Optional mechanics read from the spin result: a custom stop order and a set of reels to
		// hold.
		ReelCustomStopOrderDisplayMechanic customStopOrderMechanic = View.LastSpinResult.Spin.Result.DisplayMechanics.FirstOrDefault(
			d => d is ReelCustomStopOrderDisplayMechanic) as ReelCustomStopOrderDisplayMechanic;
		
		HoldReelsDisplayMechanic holdReelsMechanic = View.LastSpinResult.Spin.Result.DisplayMechanics.FirstOrDefault(
			d => d is HoldReelsDisplayMechanic) as HoldReelsDisplayMechanic;

		// Filled only when there is a custom order. It tracks reels not yet stopped, so that reels
		// missing from the order are stopped afterwards in ascending index order.
		List<int> remainingReels = new List<int>();
		
		if (customStopOrderMechanic != null)
		{
			for (int reelIndex = 0; reelIndex < View.Reels.Count; reelIndex++)
			{
				remainingReels.Add(reelIndex);
			}
		}

		for (int reelNum = 0; reelNum < View.Reels.Count; reelNum++)
		{
			// Example with 5 reels and ReelStopOrder {4, 0}: the iterations stop reels 4 and 0,
			// then 1, 2 and 3 taken from remainingReels, and those last three are flagged instant.
			int reelIndex = reelNum;
			bool isInstantStop = false;
			if (customStopOrderMechanic != null)
			{
				int[] reelStopOrder = customStopOrderMechanic.ReelStopOrder;
				if (reelNum < reelStopOrder.Length)
				{
					reelIndex = reelStopOrder[reelNum];
					remainingReels.Remove(reelIndex);
				}
				else
				{
					reelIndex = remainingReels[0];
					remainingReels.RemoveAt(0);
					isInstantStop = true;
				}	
			}
			
			SimpleReelView reel = View.Reels[reelIndex];
			
			// Held reels stop immediately. Without a hold mechanic, the reel's StopImmediately
			// flag is left as it was.
			if (holdReelsMechanic != null)
			{
				if (holdReelsMechanic.ReelsToHold.Contains(reelIndex))
				{
					reel.StopImmediately = true;
				}
				else
				{
					reel.StopImmediately = false;
				}
			}
			
			// Issued before any waiting, so this reel starts stopping at once.
			reel.StopAt(spin.Result.FinalPositions[reelIndex]);
			
			// Wild burst points use a 1-based reel X. When this reel has as many points as visible
			// rows, the rest of the iteration is skipped, including anticipation, custom timing
			// and the wait.
			if (View.GetComponent<WildBurstFeatureView>() != null)
			{
				List<Point> wildBurstSpawnPoints = View.GetComponent<WildBurstFeatureView>().WildBurstVFXPoints;
				int offAxis = 0;
				for (int i = 0; i < wildBurstSpawnPoints.Count; i++)
				{
					if (reelIndex + 1 == wildBurstSpawnPoints[i].X)
					{
						offAxis++;
					}
				}

				if (offAxis >= View.Machine.Config.VisibleSymbolsPerReel)
				{
					continue;
				}
			}

			// Reel anticipation needs anticipated reels in the spin result and no locked-reel
			// condition.
			if (anticipation != null && anticipation.Reels.Count > 0 && !lockedReelEvent && !disableAnticipation)
			{
				bool playAudio = false;
				int nextReelIndex = reelIndex + 1;

				// When the next reel is anticipated, the normal delay is waited here first; the
				// next reel is then sped up and gets the reel anticipation VFX.
				if (anticipation.Reels.Contains(nextReelIndex) && nextReelIndex < View.Reels.Count)
				{
					SimpleReelView nextReel = View.Reels[nextReelIndex];

					NextStopTime = Time.time + StopTimeSeconds;
					while (!QuickStop && Time.time < NextStopTime)
					{
						yield return null;
					}

					// Speeds up the next reel even during a quick stop; only the VFX and the
					// longer delay are skipped then.
					nextReel.ScaleSpeed(anticipationSpeed, false);

					if (!QuickStop)
					{
						GameObject anticipationPrefab = View.ReelAnticipationPrefab;

						// Falls back to a loaded asset when the view has no prefab assigned.
						if (anticipationPrefab == null)
						{
							anticipationPrefab = View.LoadAsset<GameObject>("VFX_Reel_Anticipation");
						}

						// The IsDone check stops VFX from being spawned if the operation finished
						// during the wait above.
						if (anticipationPrefab != null && !IsDone)
						{
							ClearReelAnticipation();
							AnticipationReelInstance = Util.InstantiateOnParent(anticipationPrefab, nextReel.transform);
							
							if (View.Root.AnticipationColorOverride != null && AnticipationReelInstance != null)
							{
								tk2dSlicedSprite anticipationBoxSprite = AnticipationReelInstance.GetComponentInChildren<tk2dSlicedSprite>();
								
								if (anticipationBoxSprite != null)
								{
									anticipationBoxSprite.color = (Color)View.Root.AnticipationColorOverride;
								}
							}
						}

						// With anticipation spin enabled, the next reel's deadline becomes
						// anticipationTime from now instead of StopTimeSeconds, and the default
						// sound is requested through playAudio.
						if (!View.Machine.Config.AnticipationSpinDisabled)
						{
							if (!View.Root.DisableDefaultAnticipationSound)
							{
								playAudio = true;
							}

							NextStopTime = Time.time + anticipationTime;
						}
					}
				}
				else if (reelIndex < View.Reels.Count - 1)
				{
					// The next reel is not anticipated, so the previous reel VFX is removed; after
					// the last reel it is left for the delayed clear.
					ClearReelAnticipation();
				}

				// Counts free symbols in the visible rows of reels 0 through reelIndex from their
				// final positions, wrapping past the end of the strip. For example, a strip of 30
				// with final position 28 and 3 rows reads indices 28, 29 and 0. Each cell counts
				// at most once. playAudio is read only inside this block, so the buildup sound
				// needs FreeSymbolNames.
				if (FreeSymbolNames != null && FreeSymbolNames.Length > 0)
				{
					int symbolCount = 0;
					for (int i = 0; i <= reelIndex; i++)
					{
						SimpleReelView curReel = View.Reels[i];
						int reelSymbolSize = curReel.ReelSymbols.Count;
						int finalPosition = View.LastSpinResult.Spin.Result.FinalPositions[i];

						string symbolNames = string.Empty;

						for (int j = 0; j < curReel.VisibleSymbolHeight; j++)
						{
							int index = finalPosition + j;
							index = reelSymbolSize > index ? index : index - reelSymbolSize;

							foreach (string name in FreeSymbolNames)
							{
								if (curReel.ReelSymbols[index].Symbol.Name == name)
								{
									symbolCount++;
									break;
								}
							}
						}
					}

					// Too few free symbols so far: anticipation is cleared, no sound plays, and
					// the normal delay is restored.
					if (symbolCount < MinimumNumberFreeToAnticipate)
					{
						ClearAnticipation();
						playAudio = false;

						NextStopTime = Time.time + StopTimeSeconds;
					}

					if (playAudio)
					{
						View.Root.Sound.Play("AnticipationBuildup", loop: false, skipActiveReelCheck: true);
					}
				}
			}

			// A per-reel custom timing replaces any deadline set above, including the anticipation
			// time.
			if (View.GetComponent <CustomReelTiming>() != null)
			{
				float time = View.GetComponent<CustomReelTiming>().ReelTimings[reelIndex];

				NextStopTime = time + Time.time;
			}

			// Reels appended after the custom order stop without any wait.
			if (isInstantStop)
			{
				NextStopTime = Time.time;
			}
			
			// QuickStop, set by Skip, ends this wait at once.
			while (!QuickStop && Time.time < NextStopTime)
			{
				yield return null;
			}

			// Default spacing for the next reel; the super symbol check below can still remove it.
			NextStopTime = Time.time + StopTimeSeconds;

			// For each super symbol, finds the first and last layout index whose weights have
			// stops. If this reel lies in the covered span, the next reel stops without waiting.
			// Example: stops on indices 1 to 3 with Size 2 gives reelIndex + 1 >= 1 and reelIndex
			// + 1 < 4, so reels 0 to 2 trigger it.
			if (View.Machine.Config.SuperSymbols != null && View.Machine.Config.SuperSymbols.Count > 0)
			{
				foreach (SuperSymbol superSymbol in View.Machine.Config.SuperSymbols)
				{
					int minIndex = -1;
					int maxIndex = -1;

					for (int j = 0; j < superSymbol.ReelWeights.Count; j++)
					{
						WeightedReelLayout reelLayout = superSymbol.ReelWeights[j];
						int totalStops = reelLayout.GetTotalStops();

						if (totalStops > 0)
						{
							if (minIndex == -1)
							{
								minIndex = j;
							}

							maxIndex = j;
						}
					}

					if (minIndex != -1 && reelIndex + 1 >= minIndex && reelIndex + 1 < maxIndex + superSymbol.Size - 1)
					{
						NextStopTime = Time.time;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// OnReelStopped removes each reel's subscription, so each one serves a single stop.
	/// </summary>
	public void SetupReelListeners()
	{
		for (int i = 0; i < View.Reels.Count; i++)
		{
			View.Reels[i].OnReelStopped += OnReelStopped;
		}
	}

	/// <summary>
	/// Sets QuickStop, which ends every pending wait in Process; reels still report their stops
	/// normally. Once the second-to-last reel has stopped, a skip also sets the auto spin hint.
	/// </summary>
	public override bool Skip()
	{
		QuickStop = true;

		if (ReadyForNextSpinOnSkip)
		{
			// Show auto spin hint after skip
			View.AutoSpinHint = true;
		}

		return false;
	}

	/// <summary>
	/// Called when the operation completes or skips
	/// </summary>
	protected override void OnSkippedOrCompleted()
	{
		// Clears anticipation (with a delay) and the highlighted symbols, and reapplies
		// payout-based Z order on every reel. It then invokes OnReelsStopped once and drops its
		// subscribers.
		ClearAnticipation();

		ClearHighlightedBonusSymbols();

		foreach (SimpleReelView reelView in View.Reels)
		{
			SymbolZOrderingBasedOnPayout(reelView);	
		}

		if (OnReelsStopped != null)
		{
			OnReelsStopped();
			OnReelsStopped = null;	// Clear out events, so that they can be re-added in new operations
		}
	}

	/// <summary>
	/// Called when a reel finished stopping. Will perform the callback once all reels have called this.
	/// </summary>
	/// <param name="reelView">The reel that stopped</param>
	protected virtual void OnReelStopped(SimpleReelView reelView)
	{
		// Unsubscribing first makes this handler run once per reel per operation.
		reelView.OnReelStopped -= OnReelStopped;

		// Symbol hit sounds are skipped when an anticipation hit sound was played for this reel.
		bool playsEarly = PlayReelStopSound(reelView);
		if (!playsEarly)
		{
			PlaySymbolHitSound(reelView);
		}
		
		// Perform after the reel bounces (stop curve)
		void DoPostAnimations() { DoPostStopAnimations(reelView); ReelStopCount++; if (ReelStopCount == View.Reels.Count) OnAllReelsStopped(); }

		// The local DoPostAnimations runs the post-stop work, then increments ReelStopCount; the
		// reel that makes it equal View.Reels.Count completes the operation. Locked reels, or a
		// machine with the locked-reels feature, run it at once; otherwise it runs when the stop
		// curve ends.
		if (StopCurve == null || IsReelViewLocked(reelView) || View.LockedReelsFeature())
		{
			DoPostAnimations();
		}
		else if (StopCurve != null)
		{
			reelView.FollowCurve(StopCurve, DoPostAnimations);
		}

		// The config reel count minus two is the index of the second-to-last reel.
		if (reelView.ReelIndex == View.Machine.Config.ReelCount - 2)
		{
			ReadyForNextSpinOnSkip = true;
		}

		// Applies Z ordering to this reel's symbols right after it stops.
		SymbolZOrderingBasedOnPayout(reelView);
	}

	/// <summary>
	/// Builds a map from each symbol name to its largest payout amount, then sets each symbol
	/// view's Z to that amount times Z_PRIORITY_AMOUNT. For example, payouts of 50 and 200 for one
	/// symbol keep 200, giving Z -0.02. Symbols with no payout keep their Z.
	/// </summary>
	protected void SymbolZOrderingBasedOnPayout(SimpleReelView reelView)
	{
		// Handle custom draw order of symbols
		Dictionary<string, double> symbolPayoutRelation = new Dictionary<string, double>();
		foreach (Payout payout in View.Machine.Config.Payouts)
		{
			if (!symbolPayoutRelation.ContainsKey(payout.Symbol.Name))
			{
				symbolPayoutRelation.Add(payout.Symbol.Name, payout.Amount);
			}
			else if (payout.Amount > symbolPayoutRelation[payout.Symbol.Name])
			{
				symbolPayoutRelation[payout.Symbol.Name] = payout.Amount;
			}
		}

		//---Set z value of symbols so highest payout symbols take priority---//
		string symbolName;
		List<SimpleSymbol> symbolViews = reelView.GetSymbolViews();
		for (int i = 0; i < symbolViews.Count; i++)
		{
			symbolName = symbolViews[i].Symbol.Name;
			if (symbolPayoutRelation.ContainsKey(symbolName))
			{
				Vector3 localPosition = symbolViews[i].transform.localPosition;
				symbolViews[i].transform.localPosition = new Vector3(localPosition.x, localPosition.y, (float)symbolPayoutRelation[symbolName] * Z_PRIORITY_AMOUNT);
			}
		}
	}

	/// <summary>
	/// For each visible row, finds the symbol view at that row, or at the override row on every
	/// pass when the override component exists. Each distinct symbol's hit sound plays at most once
	/// per reel. It plays when some payout for the symbol is still reachable, or whenever the
	/// override component exists. On line-pay machines with more than one payline, cells in payline
	/// 0's disabled mask are skipped.
	/// </summary>
	protected void PlaySymbolHitSound(SimpleReelView reelView)
	{
		int reelIndex = View.Reels.IndexOf(reelView);
		List<SimpleSymbol> symbolViews = reelView.GetSymbolViews();
		HashSet<Symbol> symbolsSfxPlayed = new HashSet<Symbol>();

		for (int rowIndex = 0; rowIndex < reelView.VisibleSymbolHeight; rowIndex++)
		{
			int symbolIndexToCheck = rowIndex;

			//Set priority for which symbol's hit sound to use for even height reels
			OverrideSymbolPositionSoundCheck lf = View.GetComponent<OverrideSymbolPositionSoundCheck>();

			if (lf != null)
			{
				symbolIndexToCheck = lf.PositionToCheck;
			}

			SimpleSymbol symbolView = symbolViews.FirstOrDefault(s => s.VisibleIndex == symbolIndexToCheck);
			if (symbolView != null && symbolView.Symbol.HasHitSounds && !symbolsSfxPlayed.Contains(symbolView.Symbol))
			{
				if (!View.Machine.Config.WaysPay && View.Machine.Config.Paylines.Count > 1)
				{
					var disabledMask = View.Machine.Config.Paylines[0].DisabledMask;
					if (disabledMask != null && disabledMask[reelIndex][symbolIndexToCheck])
					{
						continue;
					}
				}
				
				var symbolPayouts = Config.Payouts.Where(p => p.GetMatchingSymbols().Contains(symbolView.Symbol));
				bool isCurrentOrPossiblePayout = symbolPayouts.FirstOrDefault(p => IsPossibleInRemainingReels(p, reelIndex, symbolView.Symbol)) != null;

				bool playSoundCheck = isCurrentOrPossiblePayout || View.GetComponent<OverrideSymbolPositionSoundCheck>() != null;
				if (playSoundCheck)
				{
					string className = symbolView.Symbol.HitSound;
					View.PlayMachineAudio(View.Machine.Config.Name, className);
					symbolsSfxPlayed.Add(symbolView.Symbol);
				}
			}
		}
	}

	/// <summary>
	/// Counts reels before the current one whose final visible symbols include the symbol. It adds
	/// reels from the current one onward whose configured layout contains the symbol anywhere.
	/// Example: visible on reels 0 and 1, current reel 2, in the layout of reels 2 and 4 gives 2 +
	/// 2 = 4, so a count-4 payout qualifies and a count-5 payout does not.
	/// </summary>
	protected bool IsPossibleInRemainingReels(Payout payout, int currentReelIndex, Symbol symbol)
	{
		MachineSymbols finalMachineSymbols = View.LastSpinResult.Spin.Result.MachineSymbols;
		
		int symbolInCurrentReels = 0;
		for (int reelIndex = 0; reelIndex < currentReelIndex; reelIndex++)
		{
			if (finalMachineSymbols[reelIndex].FirstOrDefault(s => s == symbol) != null)
			{
				symbolInCurrentReels++;
			}
		}
		
		int symbolInRemainingReels = 0;
		for (int reelIndex = currentReelIndex; reelIndex < Config.ReelCount; reelIndex++)
		{
			if (Config.Layout[reelIndex].FirstOrDefault(s => s.Symbol == symbol) != null)
			{
				symbolInRemainingReels++;
			}
		}

		return symbolInCurrentReels + symbolInRemainingReels >= payout.Count;
	}

	/// <summary>
	/// Run post stop animations on the specified reelView
	/// </summary>
	/// <param name="reelView">Reel view</param>
	protected virtual void DoPostStopAnimations(SimpleReelView reelView)
	{
		// Does nothing when highlighting is off or the operation has already finished. Otherwise
		// it spawns the stop VFX and replaces each visible symbol that has an anticipation
		// animation name with an animated copy.
		if (!HighlightBonusSymbols)
		{
			return;
		}

		// If operation done before this callback is called, don't bother with VFX
		if (IsDone)
		{
			return;
		}

		TrySpawnSymbolsOnStop(reelView);

		for (int i = 0; i < reelView.VisibleSymbolHeight; i++)
		{
			SimpleSymbol symbolView = reelView.GetSymbolAtIndex(i);

			// Replace symbols with animated versions on stop
			if (!string.IsNullOrEmpty(symbolView.Symbol.AnticipationAnimation))
			{
				// The copy is parented to the symbol's parent and shifted by the tall-symbol
				// offset. The original is hidden until ClearHighlightedBonusSymbols shows it
				// again.
				GameObject animatedSymbol = CreateAnimatedSymbol(symbolView.Symbol, symbolView.transform.parent);
				if (animatedSymbol != null)
				{
					// Calculate offset for tall symbols
					float offset = symbolView.CalculateSymbolOffset(symbolView.WeightedSymbol.TotalPieces, symbolView.WeightedSymbol.SubPiecePosition);
					Vector3 position = symbolView.transform.localPosition;
					position.y += offset;
					animatedSymbol.transform.localPosition = position;
					symbolView.gameObject.SetActive(false);
					HighlightedBonusSymbols.Add(new HighlightedBonusSymbol()
					{
						Instance = animatedSymbol,
						Symbol = symbolView
					});
				}
			}
		}
	}

	/// <summary>
	/// Called when all reels have stopped spinning. Will trigger next operation in the tray.
	/// </summary>
	protected virtual void OnAllReelsStopped()
	{
		// The spin sound stops and VFX state is cleared before Complete, so later operations start
		// without leftover anticipation or highlights.
		View.Root.Sound.Stop(Sound.ReelSpin);

		ClearAnticipation();
		ClearHighlightedBonusSymbols();
		View.Machine.Config.ResetSymbolHitCounts();
		TrySpawnBonusWinPrefab();

		Complete();
	}

	/// <summary>
	/// A reel counts as locked when its buff has TurnsRemaining &lt; TotalTurns - 1. For example,
	/// with TotalTurns 3, 2 remaining is not locked, while 1 or 0 remaining is locked. An empty
	/// buff array or a reel not in View.Reels returns false.
	/// </summary>
	protected bool IsReelViewLocked(SimpleReelView reelView)
	{
		LockedReelBuff[] lockedReelArray = UserManager.Instance.User.BuffManager.GetLockedReels(View.Machine.Config.Name);
		if (lockedReelArray.Length == 0)
		{
			return false;
		}

		int reelIndex = View.Reels.IndexOf(reelView);

		if (reelIndex < 0)
		{
			return false;
		}

		LockedReelBuff reelBuff = lockedReelArray.FirstOrDefault(b => b.ReelIndex == reelIndex);
		if (reelBuff == null)
		{
			return false;
		}

		return reelBuff.TurnsRemaining < reelBuff.TotalTurns - 1;
	}

	/// <summary>
	/// Spawns all VFX based on a symbol landing on a reel
	/// </summary>
	/// <param name="reelView">Reel view</param>
	protected void TrySpawnSymbolsOnStop(SimpleReelView reelView)
	{
		//Don't show anticipation prefabs on the lock reels feature
		if (!IsLockedReelEvent())
		{
			// Anticipation hit VFX are skipped during a locked-reel event. Flush, mission collect
			// and tall-symbol cutoff VFX still spawn for every stopped reel.
			TrySpawnAnticipationSymbols(reelView);
		}
		
		FlushVFXHelper.TrySpawnFlushSymbols(View, reelView, View.FinalFlushSpawnData, View.SymbolVFXInstances);

		TrySpawnMissionCollectSymbol(reelView);

		TrySpawnTallSymbolCutOffVFX(reelView);
	}

	/// <summary>
	/// Spawns anticipation prefabs on anticipated symbols of a stopped reel
	/// </summary>
	/// <param name="reelView">Reel view.</param>
	protected void TrySpawnAnticipationSymbols(SimpleReelView reelView)
	{
		// Any entry flagged AlwaysShowOnLine ends the method after its own pass. That pass spawns
		// at this reel's middle row (for example row 1 of 3) once for every occurrence of that
		// symbol name anywhere in the final grid. Otherwise, anticipated positions on reels up to
		// this one must reach RequiredSymbolCountForVFX. The first spawn covers all of them; later
		// calls cover only this reel, and duplicate positions are spawned once.
		int reelIndex = View.Reels.IndexOf(reelView);

		AnticipationResults anticipation = View.LastSpinResult.Spin.Result.AnticipationResults;
		MachineSymbols finalMachineSymbols = View.LastSpinResult.Spin.Result.MachineSymbols;
		
		bool spawnedTallSymbol = false;
		
		int visibleSymbolsPerReel = View.Machine.Config.VisibleSymbolsPerReel;
		int symbolIndex = visibleSymbolsPerReel / 2;

		foreach (NamedPrefab symbolAnticipation in View.SymbolAnticipations)
		{
			if (symbolAnticipation.AlwaysShowOnLine)
			{
				spawnedTallSymbol = true;
				
				foreach (ReelSymbols reelSymbols in finalMachineSymbols)
				{
					foreach (Symbol visibleSymbol in reelSymbols)
					{
						if (visibleSymbol.Name == symbolAnticipation.Name)
						{
							Symbol symbol = finalMachineSymbols[reelIndex][symbolIndex];
							SpawnAnticipationPrefab(new Point2(reelIndex, symbolIndex), symbol);
						}
					}
				}
			}
		}
		
		if (spawnedTallSymbol)
		{
			return;
		}
		
		if (anticipation == null || finalMachineSymbols == null || anticipation.Symbols == null)
		{
			return;
		}

		List<Point2> anticipationSymbols = anticipation.Symbols.Where(p => p.x <= reelIndex).ToList();
		
		if (anticipationSymbols.Count < anticipation.RequiredSymbolCountForVFX)
		{
			return;
		}
		
		List<Point2> symbolsToSpawn = anticipationSymbols;
		
		if (HasSpawnedAnticipationVFX)
		{
			// Only show prefab for current reel
			symbolsToSpawn = anticipation.Symbols.Where(p => p.x == reelIndex).ToList();
		}
		
		List<Point2> spawnedSymbols = new List<Point2>();

		foreach (Point2 pos in symbolsToSpawn)
		{
			if (spawnedSymbols.Where(p => p.x == pos.x && p.y == pos.y).ToList().Count == 0)
			{
				Symbol symbol = finalMachineSymbols[(int)pos.x][(int)pos.y];
				SpawnAnticipationPrefab(pos, symbol);
				spawnedSymbols.Add(pos);
			}
		}
		
		HasSpawnedAnticipationVFX = true;
	}

	/// <summary>
	/// Prefab lookup order is a case-insensitive symbol-specific named prefab, then the
	/// machine-specific asset, then the generic asset. The hit instance is moved to the symbol's
	/// world position. The reel prefab is added to the reel whether or not a hit prefab was found.
	/// </summary>
	protected void SpawnAnticipationPrefab(Point2 point, Symbol symbol)
	{
		GameObject anticipationPrefab = null; 

		if (point == null || symbol == null)
		{
			return;
		}
		
		// Reel can be preset in inspector, but symbol-specific prefabs will override
		string anticipatingSymbolName = symbol.Name.ToLower();
		NamedPrefab namedPrefab = View.SymbolAnticipations.FirstOrDefault(p => p.Name != null && p.Name.ToLower() == anticipatingSymbolName);
		if (namedPrefab != null)
		{
			anticipationPrefab = namedPrefab.Prefab;
		}
		
		if (anticipationPrefab == null)
		{
			anticipationPrefab = View.LoadAsset<GameObject>("VFX_" + Config.Name + "_anticipation_hit");
		}
		
		if (anticipationPrefab == null)
		{
			anticipationPrefab = View.LoadAsset<GameObject>("VFX_anticipation_hit");
		}

		if (anticipationPrefab != null)
		{
			SimpleReelView reelView = View.Reels[(int)point.x];
			SimpleSymbol anticipatedSymbol = reelView.GetSymbolAtIndex((int)point.y);
			GameObject anticipationPrefabInstance = Util.InstantiateOnParent(anticipationPrefab, reelView.transform);

			if (anticipationPrefabInstance != null)
			{
				if (anticipatedSymbol != null)
				{
					anticipationPrefabInstance.transform.position = anticipatedSymbol.transform.position;
				}

				AnticipationInstances.Add(anticipationPrefabInstance);
			}
		}

		// Reel prefab always goes on active reel
		GameObject reelPrefab = View.LoadAsset<GameObject>("VFX_anticipation_hit_reel");
		if (reelPrefab != null)
		{
			SimpleReelView reelView = View.Reels[(int)point.x];
			GameObject reelPrefabInstance = Util.InstantiateOnParent(reelPrefab, reelView.transform);

			AnticipationInstances.Add(reelPrefabInstance);
		}
	}

	/// <summary>
	/// Shows the hidden originals again, destroys the animated copies and empties the list.
	/// </summary>
	protected void ClearHighlightedBonusSymbols()
	{
		foreach (HighlightedBonusSymbol highlightedSymbol in HighlightedBonusSymbols)
		{
			highlightedSymbol.Symbol.gameObject.SetActive(true);
			Object.Destroy(highlightedSymbol.Instance);
		}
		HighlightedBonusSymbols.Clear();
	}

	/// <summary>
	/// Pairs a hidden symbol view with the animated instance shown in its place.
	/// </summary>
	public class HighlightedBonusSymbol
	{
		public SimpleSymbol Symbol { get; set; }
		public GameObject Instance { get; set; }
	}

	/// <summary>
	/// Creates the VFX prefab for the symbol passed into the function and adds it
	/// to the instance pool
	/// </summary>
	/// <param name="symbol">Symbol</param>
	protected GameObject CreateAnimatedSymbol(Symbol symbol, Transform transform)
	{
		// Example: art asset "symbol_bell" gives MachineName + "Animations/VFX_Win_bell". A
		// missing asset is logged and returns null, which leaves the original symbol visible.
		string assetPath = View.Root.MachineName + "Animations/VFX_Win_" + symbol.ArtAsset.Replace("symbol_", string.Empty);
		GameObject go = View.LoadAsset<GameObject>(assetPath);

		if (go == null)
		{
			Debug.LogError("Failed to find animated symbol: " + assetPath);
			return null;
		}

		return Util.InstantiateOnParent(go, transform);
	}

	/// <summary>
	/// Clears out all spawned VFX for anticipation
	/// </summary>
	protected void ClearAnticipation()
	{
		// The delayed destroy runs on UnityRunner's coroutine host. Repeated calls each start
		// their own coroutine; later ones find the list already empty.
		UnityRunner.Instance.StartCoroutine(ClearAnticipationDelayed(0.1f));
	}

	/// <summary>
	/// Delay clearing reel anticipation so hitting skip doesn't remove the prefab too early
	/// </summary>
	/// <param name="duration">Time in seconds</param>
	/// <returns>Coroutine</returns>
	protected IEnumerator ClearAnticipationDelayed(float duration)
	{
		// Destroys every instance present after the delay, including any added during it, then
		// removes the reel anticipation instance too.
		yield return new WaitForSeconds(duration);

		foreach (GameObject instance in AnticipationInstances)
		{
			Object.Destroy(instance);
		}

		AnticipationInstances.Clear();

		ClearReelAnticipation();
	}

	/// <summary>
	/// Nulling the field keeps later checks and a second call from touching a destroyed object.
	/// </summary>
	protected void ClearReelAnticipation()
	{
		if (AnticipationReelInstance != null)
		{
			Object.Destroy(AnticipationReelInstance);
			AnticipationReelInstance = null;
		}
	}

	/// <summary>
	/// Plays a sound when a reel has stopped. If there is an audio anticipation, it will
	/// instead play the anticipation sound for the first symbol on the next reel and play
	/// the reel stop sound effect for the first 2 reels.
	/// </summary>
	/// <param name="reelView">Reel view</param>
	/// <returns>True if will lead to win sound</returns>
	protected bool PlayReelStopSound(SimpleReelView reelView)
	{
		// Returns true only when an anticipation hit sound was played. The quick stop sound plays
		// once per skip, and the PlaySoundOnReelEndOnReel component runs for every reel. The
		// override component can end the method before any stop sound.
		bool leadsToWin = false;

		// Play quick stop sound once
		if (QuickStop && !PlayedQuickStopSoundOnce)
		{
			PlayedQuickStopSoundOnce = true;

			if (View.GetComponent<QuickStopSound>() != null)
			{
				View.GetComponent<QuickStopSound>().Play();
			}
		}

		AnticipationResults anticipation = View.LastSpinResult.Spin.Result.AnticipationResults;
		int reelIndex = View.Reels.IndexOf(reelView);
		bool lockedReel = false;
		
		LockedReelBuff[] lockedReelArray = UserManager.Instance.User.BuffManager.GetLockedReels(View.Machine.Config.Name, View.Machine.Config.MachineType);
		if (View.GetComponent<PlaySoundOnReelEndOnReel>())
		{
			View.GetComponent<PlaySoundOnReelEndOnReel>().Run(reelIndex, QuickStop);
		}

		if (View.GetComponent<OverrideWhichReelsPlayStopSound>() != null)
		{
			if (!View.GetComponent<OverrideWhichReelsPlayStopSound>().RunReel(reelIndex))
				return false;
		}

		foreach (LockedReelBuff lockedReelBuff in lockedReelArray)
		{
			if (lockedReelBuff.ReelIndex == reelIndex)
			{
				lockedReel = true;
				break;
			}
		}
		
		// With anticipation symbols present, a reel holding one plays the hit sound, a custom clip
		// or the standard stop; other reels play the standard stop pitched by index. Without
		// anticipation, reels with a locked-reel buff play no stop sound.
		if (anticipation != null && anticipation.Symbols != null && anticipation.Symbols.Count > 0 && !IsLockedReelEvent())
		{
			bool shouldPlayAnticipationSound = false;
			foreach (Point2 pos in anticipation.Symbols)
			{
				if ((int)pos.x == reelIndex)
				{
					shouldPlayAnticipationSound = true;
					break;
				}
			}
			
			if (shouldPlayAnticipationSound)
			{
				//Anticipation Hit Sound
				string hitSound = null;
				// The per-reel list is used when it has an entry for this reel. For example, 3
				// entries cover reels 0 to 2, and reel 3 falls back to HitSound.
				if (anticipation.PerReelHitSounds != null && anticipation.PerReelHitSounds.Count > reelIndex)
				{
					hitSound = anticipation.PerReelHitSounds[reelIndex];
				}
				else
				{
					hitSound = anticipation.HitSound;
				}
				
				if (!string.IsNullOrEmpty(hitSound))
				{
					View.Root.Sound.Play(hitSound, loop: true);

					leadsToWin = true;
				}
				//play custom sound clips
				else if (View.GetComponent<OverrideWheelStopSound>() != null)
				{
					AudioClip sound = View.GetComponent<OverrideWheelStopSound>().ReelStopSound;
					
					if (sound != null)
					{
						SlotsAudioManager.Instance.Play(sound);
					}
				}
				else
				{
					View.Root.Sound.Play(Sound.ReelStop, pitchModifierIndex: reelIndex);
				}

				// The match sound plays only when the last reel holds an anticipated symbol.
				if (reelIndex == View.Reels.Count - 1 && !string.IsNullOrEmpty(anticipation.MatchSound))
				{
					View.Root.Sound.Play(anticipation.MatchSound, loop: false, skipActiveReelCheck: true);
				}
			}
			else
			{
				View.Root.Sound.Play(Sound.ReelStop, pitchModifierIndex: reelIndex);
			}
		}
		else if (!lockedReel)
		{
			if (View.GetComponent<OverrideWheelStopSound>() != null)
			{
				AudioClip sound = View.GetComponent<OverrideWheelStopSound>().ReelStopSound;
				
				if (sound != null)
				{
					SlotsAudioManager.Instance.Play(sound);
				}
			}
			else
			{
				View.Root.Sound.Play(Sound.ReelStop, pitchModifierIndex: reelIndex);
			}
		}

		return leadsToWin;
	}

	/// <summary>
	/// Will spawn tall symbol cutoff VFX if only some tall symbols are showing
	/// </summary>
	/// <param name="reelView">Reel view.</param>
	protected void TrySpawnTallSymbolCutOffVFX(SimpleReelView reelView)
	{
		// Scans visible rows for tall pieces and counts those named like the first tall piece
		// found. If fewer than TotalPieces are visible, it loads a cutoff VFX named by that count;
		// for example "symbol_big" with 2 of 3 pieces gives ".../VFX_Tall_big_2".
		int symbolCount = 0;
		int firstTallSymbolIndex = -1;
		List<int> foundTallSymbolIndices = new List<int>();
		SimpleSymbol firstTallSymbol = null;

		for (int i = 0; i < View.Machine.Config.VisibleSymbolsPerReel; i++)
		{
			SimpleSymbol symbolView = reelView.GetSymbolAtIndex(i);
			if (symbolView.WeightedSymbol.TotalPieces > 0)
			{
				if (firstTallSymbolIndex == -1)
				{
					firstTallSymbolIndex = i;	// Mark starting position of tall symbol
					firstTallSymbol = symbolView;
				}

				if (firstTallSymbol != null && firstTallSymbol.SymbolName == symbolView.SymbolName)
				{
					symbolCount++;
					foundTallSymbolIndices.Add(i);
				}
			}
		}

		SimpleSymbol tallSymbol = reelView.GetSymbolAtIndex(firstTallSymbolIndex);
		if (tallSymbol != null && symbolCount > 0 && symbolCount < tallSymbol.WeightedSymbol.TotalPieces)
		{
			string assetName = View.Root.MachineName + "/Animations/VFX_Tall_" + tallSymbol.Symbol.ArtAsset.Replace("symbol_", string.Empty) + "_" + symbolCount;
			GameObject prefab = View.LoadAsset<GameObject>(assetName);

			if (prefab != null)
			{
				GameObject instance = Util.InstantiateOnParent(prefab, tallSymbol.gameObject.transform);
				View.SymbolVFXInstances.Add(instance);

				// Remove original symbol
				foreach (int index in foundTallSymbolIndices)
				{
					SimpleSymbol piece = reelView.GetSymbolAtIndex(index);
					if (piece.SymbolName == tallSymbol.SymbolName)
						if (piece is GenericSymbol)
							((GenericSymbol)piece).SetOriginalSpriteSymbolVisibility(false);
				}

				SymbolAnimation symbolAnimation = instance.GetComponent<SymbolAnimation>();
				if (symbolAnimation != null && symbolAnimation._staticGameObject != null)
				{
					// The static copy fades in from transparent over 0.5 seconds, except on a
					// skipped run.
					symbolAnimation.MakeStatic(false, true);

					GenericSymbol animatedSymbol = symbolAnimation._staticGameObject.GetComponentInChildren<GenericSymbol>();
					if (animatedSymbol != null && !WasSkipped)
					{
						animatedSymbol.SetTint(new Color(1, 1, 1, 0));
						animatedSymbol.SetTintOverTime(new Color(1, 1, 1, 1), 0.5f);
					}
				}
			}
		}
	}

	/// <summary>
	/// Spawns the mission collect symbol artwork on appearance of a certain symbol
	/// </summary>
	/// <param name="reelView">Reel view</param>
	protected void TrySpawnMissionCollectSymbol(SimpleReelView reelView)
	{
		// Runs only while the active mission collects symbols. With OnlyOnWin, it walks winning
		// lines, removes duplicate positions across all lines, and spawns for those on this reel.
		// Otherwise it spawns on every visible cell holding the mission symbol that is not in
		// payline 0's disabled mask. The mission sound plays at most once per reel.
		if (MissionManager.Instance.ActiveMission is CollectSymbolsMission)
		{
			CollectSymbolsMission currentMission = MissionManager.Instance.ActiveMission as CollectSymbolsMission;
			int reelIndex = View.Reels.IndexOf(reelView);
			bool playSound = false;

			if (currentMission.OnlyOnWin)
			{
				List<SymbolWithPosition> collectedSymbols = new List<SymbolWithPosition>();
				
				foreach (Winning winning in View.LastSpinResult.Spin.Result.Winnings)
				{
					if (winning is WinningLine)
					{
						foreach (SymbolWithPosition symbolWithPos in (winning as WinningLine).GetWinningPaylineSymbols())
						{
							if (symbolWithPos.Symbol.Name == currentMission.Symbol)
							{
								if (!collectedSymbols.Exists(prev => prev.x == symbolWithPos.x && prev.y == symbolWithPos.y))
								{
									collectedSymbols.Add(symbolWithPos);
									
									if (symbolWithPos.x == reelIndex)
									{
										playSound = true;
										SpawnMissionCollectSymbol(reelView, reelIndex, symbolWithPos.y);
									}
								}
							}
						}
					}
				}
			}
			else
			{
				for (int visibleIndex = 0; visibleIndex < View.Machine.Config.VisibleSymbolsPerReel; visibleIndex++)
				{
					if (reelView.GetSymbolAtIndex(visibleIndex).SymbolName == currentMission.Symbol)
					{
						var disabledMask = View.Machine.Config.Paylines[0].DisabledMask;
						if (disabledMask != null && disabledMask[reelIndex][visibleIndex])
						{
							continue;
						}
						
						playSound = true;
						
						SpawnMissionCollectSymbol(reelView, reelIndex, visibleIndex);
					}
				}
			}
			
			if (playSound)
			{
				View.Root.Sound.Play(Sound.Mission, true, 0);
			}
		}
	}

	/// <summary>
	/// The VFX is parented to the reel at the symbol's local x and y with SPAWN_Z, and tracked in
	/// SymbolVFXInstances. A missing prefab only logs a warning.
	/// </summary>
	protected void SpawnMissionCollectSymbol(SimpleReelView reelView, int reelIndex, int visibleIndex)
	{	
		string floatingSymbolAsset = Config.Name + "Animations/VFX_Collect";
		GameObject floatingSymbolPrefab = View.LoadAsset<GameObject>(floatingSymbolAsset);
		Transform symbolTransform = reelView.GetSymbolAtIndex(visibleIndex).gameObject.transform;

		if (floatingSymbolPrefab != null)
		{
			if (View.MissionCollectVFXInstances != null)
			{
				GameObject symbolVFXInstance = Util.InstantiateOnParent(floatingSymbolPrefab, View.Reels[reelIndex].transform);
				symbolVFXInstance.transform.localPosition = new Vector3(symbolTransform.localPosition.x, symbolTransform.localPosition.y, SPAWN_Z);
				View.SymbolVFXInstances.Add(symbolVFXInstance);
			}
		}
		else
		{
			Debug.LogWarning("Mission collect symbol detected, but VFX is not found: " + floatingSymbolAsset);
		}
	}

	/// <summary>
	/// Spawns the winning symbol artwork for a bonus win
	/// </summary>
	protected void TrySpawnBonusWinPrefab()
	{
		// For each reel, only the first bonus winning is used. The prefab goes over every
		// winning-symbol position on that reel whose symbol name matches the bonus payout's
		// symbols.
		if (View.PrefabOnBonusWin != null) 
		{
			foreach (SimpleReelView reelView in View.Reels)
			{				
				int reelIndex = View.Reels.IndexOf(reelView);
				
				//Do not recycle symbol positions for spawning this symbol prefab
				List<SymbolWithPosition> usedBonusPositions = new List<SymbolWithPosition>();

				foreach (Winning winning in View.LastSpinResult.Spin.Result.Winnings)
				{
					if (winning.Payout.IsBonus)
					{
						List<Symbol> matchingSymbols = winning.Payout.GetMatchingSymbols();

						foreach (SymbolWithPosition symbolWithPos in View.WinningSymbolsWithPosition)
						{
							if (matchingSymbols.FirstOrDefault(sym => sym.Name == symbolWithPos.Symbol.Name) != null)
							{
								usedBonusPositions.Add(symbolWithPos);

								if (symbolWithPos.x == reelIndex)
								{
									GameObject obj = Util.InstantiateOnParent(View.PrefabOnBonusWin, View.Reels[reelIndex].transform);
									Transform symbolTransform = reelView.GetSymbolAtIndex(symbolWithPos.y).gameObject.transform;
									obj.transform.localPosition = new Vector3(symbolTransform.localPosition.x, symbolTransform.localPosition.y, SPAWN_Z);
									View.SymbolVFXInstances.Add(obj);
								}
							}
						}
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// True only when the feature disables anticipation during respins, the feature reports the
	/// reel as locked, and its buff has TurnsRemaining different from TotalTurns. In practice, that
	/// means the buff has already used at least one turn.
	/// </summary>
	protected bool ShouldDisableAnticipationForReel(int reelIndex)
	{
		//Check to see if the anticipation symbol should show or not based on locked reel array
		LockedReelsFeatureView lockedReelsFeature = View.gameObject.GetComponent<LockedReelsFeatureView>();
		bool disableAnticipation = false;
		if (lockedReelsFeature != null && lockedReelsFeature.DisableAnticipationDuringRespin)
		{
			List<LockedReelBuff> lockedReelBuffs = lockedReelsFeature.MachineFeature.GetLockedReelBuffs(UserManager.Instance.User); 
			bool isLocked = lockedReelsFeature.MachineFeature.IsReelLocked(reelIndex);

			if (lockedReelBuffs != null)
			{
				//Hide anticipation under the locked reel
				LockedReelBuff currReel = lockedReelBuffs.FirstOrDefault(b => b.ReelIndex == reelIndex);
				if (currReel != null && isLocked && currReel.TurnsRemaining != currReel.TotalTurns)
				{
					disableAnticipation = true;
				}
			}
		}
		
		return disableAnticipation;
	}
	
	/// <summary>
	/// True as soon as any reel qualifies; Process, PlayReelStopSound and TrySpawnSymbolsOnStop
	/// each call it again.
	/// </summary>
	protected bool IsLockedReelEvent()
	{
		for (int i = 0; i < View.Reels.Count; i++)
		{
			if (ShouldDisableAnticipationForReel(i))
			{
				return true;
			}
		}

		return false;
	}
}
