/*
 * Runs a hype effect against the reel view as a coroutine while the spin button stays locked.
 * EnterState locks it for 10 and starts RunEffect, which forwards each value the effect yields,
 * force-stops any reels still spinning, signals completion and moves to
 * PreBonusCheckAnimationState. ExitState releases the lock.
 */
using System.Collections;
using UnityEngine;


public class HypeReelsGameState : SlotsGameState
{
    public HypeReelsGameState(HypeEffect effect)
    {
        Effect = effect;    
    }

    private HypeEffect Effect { get; set; }

    public override void EnterState()
    {
        base.EnterState();
        GameLogic.LockSpinButton(10);
        UnityRunner.Instance.StartCoroutine(RunEffect());
    }

    public override void ExitState()
    {
        GameLogic.LockSpinButton(0);
        base.ExitState();
    }

    public IEnumerator RunEffect()
    {
        IEnumerator hype = Effect.BeginHype(View);
        while (hype.MoveNext())
        {
            yield return hype.Current;
        }
        // If the effect ends with reels still turning, every reel is stopped here so that
        // SpinningComplete and the next state see a stopped machine.
        if (View.IsSpinning())
        {
            Debug.LogError("Hype Effect had an error which left the reels spinning");
            for (int i = 0; i < SlotMachine.Config.ReelCount; i++)
            {
                View.StopSpinning(i);
            }
        }
        View.SpinningComplete();
        StateMachine.TransitionTo(new PreBonusCheckAnimationState());
    }
}
