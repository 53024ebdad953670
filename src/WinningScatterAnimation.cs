/*
 * Scatter version of the line animation: 1.5 seconds and loopable, with the payout scaled by bet
 * and user at a fixed multiplier of 1.
 */
using Engine;

public class WinningScatterAnimation : SlotAnimation
{
	public WinningScatterAnimation(WinningScatter scatter, double betAmount, User user)
	{
		Scatter = scatter;
		Reward = Scatter.Payout.GetScaledPayout(betAmount, user, 1).Count;

		Notif =  Scatter.Payout.Count  + " x " +  Scatter.Payout.Symbol.Name + " pays " + Reward + "!";

		Duration = 1.5f;
	}

	public WinningScatter Scatter {get;set;}
	public double Reward {get;set;}
}
