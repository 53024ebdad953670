/*
 * Builds a loopable 1.5-second animation for one winning line. Its reward is the payout scaled by
 * bet, user and line multiplier.
 */
using Engine;

public class WinningLineAnimation : SlotAnimation
{
	public WinningLineAnimation(WinningLine line, double betAmount, User user)
	{
		Line = line;

        Reward = Line.Payout.GetScaledPayout(betAmount, user, line.Multiplier).Count;

		// For example, a payout count of 3 with a reward of 50 reads "3 x <symbol> pays 50!".
		Notif =  Line.Payout.Count  + " x " +  Line.Payout.Symbol.Name + " pays " + Reward + "!";

		Duration = 1.5f;
	}

	public WinningLine Line {get;set;}
	public double Reward {get;set;}
}
