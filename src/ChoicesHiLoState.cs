/*
 * Waits for the player's hi-or-lo pick in the hi-lo bonus, then hands the bet, current value, step
 * count and choice to ResultHiLoState. The choice handler is attached on entry and removed on
 * exit.
 */
using Engine;

public class ChoicesHiLoState : BonusState
{
	private int CurValue;
	private double Bet;

	private int StepCount;
	private int TotalSteps;

	public ChoicesHiLoState(double bet, int value, int steps, int totalSteps)
	{
		CurValue = value;
		StepCount = steps;
		TotalSteps = totalSteps;

		Bet = bet;
	}

	/// <summary>
	/// On entry Hi is enabled unless the value is 14, and Lo unless it is 2. For example, a value
	/// of 2 leaves only Hi.
	/// </summary>
	public override void EnterState()
	{
		(View as HiLoBonusView).OnHiLoChoice += ChoicesHiLoState_OnHiLoChoice;
		(View as HiLoBonusView).SetButtonState(CurValue != 14, CurValue != 2, false, false);

		base.EnterState();
	}

	/// <summary>
	/// Both buttons are disabled and the chosen one is marked, so no second pick gets through
	/// before the result state takes over.
	/// </summary>
	private void ChoicesHiLoState_OnHiLoChoice(HiLoChoice choice)
	{
		(View as HiLoBonusView).SetButtonState(false, false, choice == HiLoChoice.Hi, choice == HiLoChoice.Lo);

		StateMachine.TransitionTo(new ResultHiLoState(Bet, CurValue, choice, StepCount, TotalSteps));
	}

	public override void ExitState()
	{
		(View as HiLoBonusView).OnHiLoChoice -= ChoicesHiLoState_OnHiLoChoice;

		base.ExitState();
	}
}
