/*
 * Opens the hi-lo bonus. It reads the ante or bet, shows the rewards for it, zeroes the Bonus and
 * EndBonus resources and displays a first value drawn with no choice. All buttons stay off until
 * that display completes. Only then is the number of picks drawn, and the first ChoicesHiLoState
 * is started at step 0.
 */
using Engine;

public class StartHiLoState : BonusState
{
	private int CurValue;
	private double Bet;

	public StartHiLoState()
	{
	}

	public override void EnterState()
	{
		HiLoBonusMachine machine = Machine as HiLoBonusMachine;
		Bet = GetAnteOrBet(machine.Config);
		(View as HiLoBonusView).Init(machine.GetRewards(Bet));

		User.GetResource("Bonus").Count = 0;
		User.GetResource("EndBonus").Count = 0;

		(Machine as HiLoBonusMachine).GetNextValue(0, HiLoChoice.None, HiLoNextFilter.None, out CurValue);
		(View as HiLoBonusView).DisplayValue(CurValue, true);

		(View as HiLoBonusView).OnDisplayCompleted += StartHiLoState_DisplayCompleted;

		(View as HiLoBonusView).SetButtonState(false, false, false, false);

		base.EnterState();
	}

	/// <summary>
	/// Runs only after the first value has shown, so no pick can be made before TotalSteps is
	/// known.
	/// </summary>
	private void StartHiLoState_DisplayCompleted()
	{
		SpinOptions SpinOptions = new SpinOptions();
		SlotLogic.PrespinSetup((StateMachine as BonusStateMachine).UI.CurrentPrimarySlotConfig, SpinOptions);

		// The pick count is drawn from SpinOptions.PRNG after PrespinSetup has received the
		// options. PostSpinSetup follows once the draw is done.
		int TotalSteps = (Machine as HiLoBonusMachine).GetTotalPicks(SpinOptions.PRNG);

		SlotLogic.PostSpinSetup((StateMachine as BonusStateMachine).UI.CurrentPrimarySlotConfig, SpinOptions);

		StateMachine.TransitionTo(new ChoicesHiLoState(Bet, CurValue, 0, TotalSteps));
	}

	public override void ExitState()
	{
		(View as HiLoBonusView).OnDisplayCompleted -= StartHiLoState_DisplayCompleted;

		base.ExitState();
	}
}
