/*
 * Drives a slot machine's reel view on top of DeluxeMachine. Init links the first pre-free-spin
 * wheel or pick bonus among the secondary machines and finds the lowest bonus trigger count from
 * the payouts. Each spin is built as an ordered chain of operations on the shared OperationQueue:
 * hide wins, tint, spin, wait, listen for reel stops, optional prestop, hype stop, mastery, and a
 * possible bonus transition. DoSpin checks for a retrigger before the base spin runs and, if there
 * was one, refreshes the free-spin counter and bonus text through the same queue.
 */
using Engine;
using System;
public class HypeMachine : DeluxeMachine
{
	public tk2dTextMesh FreeSpinCounterText;

	public tk2dTextMesh BonusMultiplierText;

	public NamedPrefab[] HypeSymbols;

	public bool OnlyPlaySymbolLandVOAudioOverride;

	private UILogic UI
	{
		get;
		set;
	}

	private SimpleMachineFeature BonusMachine
	{
		get;
		set;
	}

	public override void Init(Engine.ISlotMachine machine, SimpleMachineRoot root)
	{
		base.Init(machine, root);
		// The search stops at the first wheel or pick config, even if the view cast yields null.
		using (System.Collections.Generic.List<SimpleMachineRoot.SecondaryMachine>.Enumerator enumerator = root.SecondaryMachines.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				SimpleMachineRoot.SecondaryMachine current = enumerator.Current;
				if (current.Config is Engine.PreFSWheelConfig)
				{
					this.BonusMachine = (current.View as PreFSWheelMachine);
					break;
				}
				if (current.Config is Engine.PickNConfig)
				{
					this.BonusMachine = (current.View as SimplePickNMachineView);
					break;
				}
			}
		}
		this.UI = UnityEngine.Object.FindObjectOfType<UILogic>();
		// Starts at int.MaxValue so any bonus payout lowers it; with bonus payouts of counts 5, 3
		// and 4 it ends at 3, and with none it stays at int.MaxValue.
		this.MinBonusTriggerCount = int.MaxValue;
		foreach (Engine.Payout current2 in machine.Config.Payouts)
		{
			if (current2.IsBonus)
			{
				// Overwritten on each bonus payout, so the last one listed wins.
				this.BonusSymbolName = current2.Symbol.Name;
				if (current2.Count < this.MinBonusTriggerCount)
				{
					this.MinBonusTriggerCount = current2.Count;
				}
			}
		}
		if (base.IsSecondaryMachine())
		{
			// A secondary machine shows the current bet in the multiplier text from the start.
			this.UpdateFreeSpinBetMultiplier();
		}
	}

	protected override void BuildSpinAndStopQueue(FeatureActionResult spin)
	{
		// Wins are hidden only on a plain primary spin that neither switches machine nor has
		// locked reels.
		if (spin.IsPrimaryMachine && spin.ChangedMachine == null && !base.LockedReelsFeature())
		{
			this.OperationQueue.Push(new HideWinsOperation(this, false)
			{
				Delayed = true
			});
		}
		this.OperationQueue.Push(new TintReelsOperation(this, UnityEngine.Color.white));
		MachineOperationQueue queue = this.OperationQueue;
		SpinAllReelsOperation spinAllReelsOperation = new SpinAllReelsOperation(this, base.SpinReelsSpeed, base.SpinAcceleration, base.SpinDelayBetweenReels, null, true);
		spinAllReelsOperation.DisableSound = !spin.IsPrimaryMachine;
		// Post-increment: this spin uses the current index and the next spin gets the following
		// one.
		spinAllReelsOperation.SpinSoundIndex = this.SpinSoundIndex++;
		spinAllReelsOperation.OnReelSpun = new System.Action<SimpleReelView>(this.OnReelSpin);
		queue.Push(spinAllReelsOperation);
		this.OperationQueue.Push(new WaitOperation(this.Machine.Config.SpinTimeBeforeFirstStop, true));
		// Stop handlers are attached only when the queue reaches this step, after the spin has
		// started and the pre-stop wait is over.
		this.OperationQueue.Push(new LambdaOperation(delegate
		{
			for (int i = 0; i < this.Reels.Count; i++)
			{
				this.Reels[i].OnReelStopped += new System.Action<SimpleReelView>(this.OnReelStopped);
			}
		}));
		if (this.LastSpinResult.Spin.Result.AnyBasicFeaturesAnticipating)
		{
			this.OperationQueue.Push(new PrestopBasicFeatureOperation(this, this.LastSpinResult.Spin));
		}
		this.OperationQueue.Push(new StopAllReelsHypeOperation(this, this.Machine.Config.SpinTimeBetweenEachStop)
		{
			StopCurve = base.ReelStopCurve,
			OnReelsStopped = new System.Action(this.OnReelsStopped)
		});
		if (spin.UpdatedMastery)
		{
			this.OperationQueue.Push(new ShowMasteryOperation(this, spin.NewMasteryLevel));
		}
		// The bonus transition is considered only when the spin did not already switch machines.
		if (spin.ChangedMachine == null)
		{
			this.CheckForRetriggerBonusTransition();
		}
	}

	private void OnReelStopped(SimpleReelView reelView)
	{
		// The handler detaches itself, so each spin's subscription fires once per reel and
		// handlers do not build up over spins.
		reelView.OnReelStopped -= new System.Action<SimpleReelView>(this.OnReelStopped);
		reelView.SetSymbolImageSuffix(string.Empty);
	}

	public override void OnReelSpin(SimpleReelView reelView)
	{
		base.OnReelSpin(reelView);
	}

	public override void DoSpin(FeatureActionResult spin)
	{
		// A hidden secondary machine ignores the spin.
		if (this.View != null && base.IsSecondaryMachine() && !this.View.activeSelf)
		{
			return;
		}
		// Evaluated before base.DoSpin so the result reflects this spin; it decides whether the
		// GUI refresh runs afterwards.
		bool retriggered = base.IsRetriggerAfterUpdateSpinCount(spin.Spin.AllWinnings());
		base.DoSpin(spin);
		if (retriggered)
		{
			this.UpdateFreeSpinAndBonusGUI(0f);
		}
	}

	public override void UpdateFreeSpinAndBonusGUI(float delay = 0f)
	{
		this.OperationQueue.Append(new UpdateFreeSpinCounterOperation(this, delay));
		// The lambda decides at run time: with a scatter state and a label it shows scatter value
		// times bet (for example 25 × 2 = 50), otherwise it shows the bare bet.
		this.OperationQueue.Push(new LambdaOperation(delegate
		{
			DynamicScatterCFState state = this.Root.CFStateContainer.GetState<DynamicScatterCFState>();
			if (state != null && this.BonusMultiplierText != null)
			{
				double num = state.ScatterValue * UserManager.Instance.User.BetAmount;
				this.OperationQueue.Append(new UpdateBonusCreditOperation(this, num, this.BonusMultiplierText));
				return;
			}
			this.UpdateFreeSpinBetMultiplier();
		}));
		// Starts the queue so the appended and pushed steps actually run.
		this.OperationQueue.Execute(false);
	}

	public void UpdateFreeSpinBetMultiplier()
	{
		if (this.BonusMultiplierText != null)
		{
			string text = Util.CreditFormat(UserManager.Instance.User.BetAmount, false, false, Util.DecimalFormat.NoDecimals, false);
			this.BonusMultiplierText.text = text;
		}
	}

	private void CheckForRetriggerBonusTransition()
	{
		using (System.Collections.Generic.List<SimpleMachineRoot.SecondaryMachine>.Enumerator enumerator = this.Root.SecondaryMachines.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				SimpleMachineRoot.SecondaryMachine current = enumerator.Current;
				// Needs a bonus-category secondary machine whose bet resource the user holds more
				// than zero of, while this machine is a free-spin machine.
				if (current.Config.MachineCategory == Engine.MachineConfig.MACHINE_TYPE_BONUS && UserManager.Instance.User.GetResource(current.Config.BetResource).Count > 0.0 && this.Machine.Config.MachineCategory == Engine.MachineConfig.MACHINE_TYPE_FREE_SPIN)
				{
					// The transition name is "Enter" plus the resource name, so resource X looks
					// up "EnterX"; only the first match is queued.
					var config = this.Root.FindTransition("Enter" + current.Config.BetResource, true);
					this.OperationQueue.Push(new ShowTransitionOperation(config, null, false));
					break;
				}
			}
		}
	}

	public override void UpdateFreespinCount(int count)
	{
		if (this.FreeSpinCounterText != null)
		{
			this.FreeSpinCounterText.text = count.ToString();
		}
	}

	protected override void OnReelsStopped()
	{
		base.OnReelsStopped();
	}

	protected override void OnQueueEmpty()
	{
		base.OnQueueEmpty();
	}
}
