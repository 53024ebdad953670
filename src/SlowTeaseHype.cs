/*
 * Hype effect that stops every reel but one, marking each with a lock VFX. It then spins the
 * remaining reel faster for a random extra delay before stopping it on its final position.
 * BeginHype is a coroutine that ends only after the teased reel raises OnSpinCompleted, then
 * clears its effects.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class SlowTeaseHype : HypeEffect
{
	public SlowTeaseHype()
	{
	}

	public override IEnumerator BeginHype(SlotMachineView view)
	{
		GameObject lockEffect = GetVFX("lock");
		GameObject unlockedEffect = GetVFX("unlocked");
		// The teased reel is random unless the hint names a near-hit reel; an ordered line payout
		// teases the last reel instead.
		int randomReel = HypeEffect.Rand.Next(SlotConfig.ReelCount);

		if (Result.HypeHint != null && Result.HypeHint.NearHit != null)
			randomReel = Result.HypeHint.NearHit.ReelIndex;
		else if (Result.HypeHint != null && Result.HypeHint.Payout is OrderedLinePayout)
			randomReel = SlotConfig.ReelCount-1;

		for (int i = 0; i < SlotConfig.ReelCount; ++i )
		{
			if (i == randomReel)
				continue;
			
			view.Reels[i].CompleteSpinAt(Result.FinalPositions[i]);
			AttachVFXToReel(lockEffect, view.Reels[i]);
			yield return new WaitForSeconds(SlotConfig.SpinTimeBetweenEachStop);
		}

		AttachVFXToReel(unlockedEffect, view.Reels[randomReel]);

		view.Reels[randomReel].ShowSpinningSymbols(false);
		view.Reels[randomReel].ChangeReelSpeeds(2f);

		yield return new WaitForSeconds(0.5f);

		// Next(5) gives 0–4 whole seconds, so the tease lasts 2 to 6 seconds after the half-second
		// pause.
		float randomWaitTime = HypeEffect.Rand.Next(5);
		yield return new WaitForSeconds(2f + randomWaitTime);
		view.Reels[randomReel].CompleteSpinAt(Result.FinalPositions[randomReel]);
		
		bool waiting = true;
		view.Reels[randomReel].OnSpinCompleted += (s, a) => { waiting = false; };
		// Waits one frame at a time until the teased reel reports it has stopped.
		while (waiting)
			yield return null;
		view.Reels[randomReel].ShowSpinningSymbols(true);
		ClearVFX();
	}
}
