/*
 * Resolves one hi-lo pick. It draws the next value with a filter chosen by how close the step is
 * to the end, and shows it. After the display it either continues to the next choice or ends the
 * game with a reward credited to the user.
 */
using Engine;

public class ResultHiLoState : BonusState
{
	private int CurValue;
	private HiLoChoice Choice;
	private bool Success;
	private double Bet;

	private int StepCount;
	private int TotalSteps;

	public ResultHiLoState(double bet, int value, HiLoChoice choice, int steps, int totalSteps)
	{
		CurValue = value;
		Choice = choice;
		StepCount = steps;
		TotalSteps = totalSteps;

		Bet = bet;
	}

	public override void EnterState()
	{
		// The filter is picked by position. With TotalSteps 5, step 4 uses OverrideEnd, step 3
		// uses OverrideOnce, and steps 0–2 use Normal. GetNextValue replaces CurValue and returns
		// whether the guess held.
		if (StepCount + 1 == TotalSteps)
			Success = (Machine as HiLoBonusMachine).GetNextValue(CurValue, Choice, HiLoNextFilter.OverrideEnd, out CurValue);
		else if (StepCount + 1 == TotalSteps - 1)
			Success = (Machine as HiLoBonusMachine).GetNextValue(CurValue, Choice, HiLoNextFilter.OverrideOnce, out CurValue);
		else
			Success = (Machine as HiLoBonusMachine).GetNextValue(CurValue, Choice, HiLoNextFilter.Normal, out CurValue);

		(View as HiLoBonusView).DisplayValue(CurValue, false, Success);
		(View as HiLoBonusView).OnDisplayCompleted += ResultHiLoState_OnDisplayCompleted;

		base.EnterState();
	}

	private void ResultHiLoState_OnDisplayCompleted()
	{
		// On success the reward display advances and a new choice starts at step + 1, carrying the
		// new value.
		if (Success)
		{
			(View as HiLoBonusView).UpdateRewards(StepCount + 1);
			StateMachine.TransitionTo(new ChoicesHiLoState(Bet, CurValue, StepCount + 1, TotalSteps));
		}
		else
		{
			// The reward uses StepCount, the number of picks already passed, so failing the first
			// pick asks GetReward for step 0. The total is credited as Credits and also stored for
			// BonusGameState.
			double TotalWinnings = (Machine as HiLoBonusMachine).GetReward(StepCount, Bet);
			User.UpdateResource(new Resource() { Name = "Credits", Count = TotalWinnings });
			(StateMachine as BonusStateMachine).TotalWinnings = TotalWinnings;

			(View as HiLoBonusView).GameOver(TotalWinnings);
		}
	}

	public override void ExitState()
	{
		(View as HiLoBonusView).OnDisplayCompleted -= ResultHiLoState_OnDisplayCompleted;

		base.ExitState();
	}
}
