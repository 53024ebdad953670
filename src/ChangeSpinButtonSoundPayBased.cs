/*
 * Plays MaxBetSound instead of the usual spin clip when the user's bet is at or above the
 * machine's maximum bet; otherwise it falls back to the base clip.
 */
using UnityEngine;

public class ChangeSpinButtonSoundPayBased : ChangeSpinButtonSound
{
    public AudioClip MaxBetSound;

    private SimpleMachineRoot _SimpleMachineRoot;

#region private methods
    /// <summary>
    /// The machine root is found once and cached; the search repeats only while none has been
    /// found.
    /// </summary>
    private SimpleMachineRoot SimpleMachineRoot
    {
        get
        {
            if(this._SimpleMachineRoot == null)
            {
                this._SimpleMachineRoot = GameObject.FindObjectOfType<SimpleMachineRoot>();
            }

            return this._SimpleMachineRoot;
        }
    }

    protected override AudioClip GetSpinSound()
    {
        // Example: with a max bet of 500, a bet of 500 plays MaxBetSound and a bet of 499 plays
        // SpinSound.
        if(UserManager.Instance.User.BetAmount >= this.SimpleMachineRoot.Logic.GetMaxBet().BetAmount)
        {
            return this.MaxBetSound;
        }

         return base.GetSpinSound();
    }
#endregion
}
