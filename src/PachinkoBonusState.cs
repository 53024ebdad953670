/*
 * Starts the pachinko bonus. It zeroes the Bonus and EndBonus resources and the bonus total, then
 * gives the view the ante or bet and the ball count. Each reward the view reports is applied to
 * the user.
 */
using Engine;

public class PachinkoBonusState : BonusState
{
	public PachinkoBonusState()
	{
	}

	public override void EnterState()
	{
		User.GetResource("Bonus").Count = 0;
		User.GetResource("EndBonus").Count = 0;

		PachinkoBonusMachine machine = Machine as PachinkoBonusMachine;
		(StateMachine as BonusStateMachine).TotalWinnings = 0;

		(View as PachinkoBonusView).OnReward += PachinkoBonusState_OnReward;
		(View as PachinkoBonusView).Init(GetAnteOrBet(machine.Config), machine.GetBallCount());

		base.EnterState();
	}

	private void PachinkoBonusState_OnReward(PachinkoReward reward)
	{
		User.UpdateResource(reward.Reward);

		// Every reward updates the user, but only Credits rewards add to TotalWinnings.
		// BonusGameState later reports that total.
		if (reward.Reward.Name == "Credits")
			(StateMachine as BonusStateMachine).TotalWinnings += reward.Reward.Count;
	}

	public override void ExitState()
	{
		(View as PachinkoBonusView).OnReward -= PachinkoBonusState_OnReward;

		base.ExitState();
	}
}
