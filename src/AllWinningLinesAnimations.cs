/*
 * Wraps the winning lines and scatters of a spin, with their total payout, into one non-looping
 * slot animation. The big-win tier and the quick flag decide how long it plays and how long the UI
 * stays locked.
 */
using System.Collections.Generic;
using Engine;

public class AllWinningLinesAnimations : SlotAnimation
{
	public AllWinningLinesAnimations(
        List<WinningLine> lines, 
        List<WinningScatter> scatters, 
        double totalWinnings, 
        bool deltas, 
        BigWinType bigWin,
        string winSound,
        bool quickBigWinAnimation)
	{
		Reward = totalWinnings;
		WinSound = winSound;

		Lines = lines;
		Scatters = scatters;
		Duration = 2.0f;
		Deltas = deltas;
		CanLoop = false;

		BigWin = bigWin;
        QuickBigWinAnimation = quickBigWinAnimation;

        float delay;

        if (BigWin == BigWinType.FiveOfAKind)
        {
            delay = 4.0f;
            Duration = delay;
            UILockTime = delay;
        }

		// This check runs after the five-of-a-kind block, so a quick big win turns even a
		// five-of-a-kind back to 2 s of play and a 0.5 s lock. Otherwise BigWin, MegaWin and
		// EpicWin get 4, 6 and 7.68 s. Any other tier keeps 2 s and the base lock of 0.
		if (QuickBigWinAnimation)
		{
			Duration = 2.0f;
			UILockTime = 0.5f;
		}
		else if (bigWin == BigWinType.BigWin)
		{
			delay = 4.0f;
			Duration = delay;
			UILockTime = delay;
		}
		else if (BigWin == BigWinType.MegaWin)
		{
			delay = 6.0f;
			Duration = delay;
			UILockTime = delay;
		}
		else if (BigWin == BigWinType.EpicWin)
		{
			delay = 7.68f;
			Duration = delay;
			UILockTime = delay;
		}
	}

	public List<WinningLine> Lines { get; set; }
	public List<WinningScatter> Scatters { get; set; }
	public double Reward { get; set; }
	public bool Deltas { get; set; }
	public BigWinType BigWin { get; set; }
	public string WinSound { get; set; }
    public bool QuickBigWinAnimation { get; set; }
}
