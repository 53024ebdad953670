/*
 * When enabled, shows either the free-spin or the wild animation and asks EventSoundPlayer for the
 * matching sound. Free is chosen when the user has free spins left and either no object named
 * FreeSpinMachine exists or that machine's last spin paid a free spin. Every other case shows
 * wild.
 */
using UnityEngine;

public class FreeWildAnimationSwapper : MonoBehaviour
{
	public GameObject FreeSpinAnimation;
	public GameObject WildAnimation;

    private DeluxeMachine BaseMachine;
    private DeluxeMachine FreeMachine;

	private void OnEnable()
	{
        GameObject findFreeMachine = GameObject.Find("FreeSpinMachine");

        if (findFreeMachine != null)
        {
            FreeMachine = findFreeMachine.GetComponent<DeluxeMachine>();
        }
		// The resource count is cast to int, so a fractional count below 1 counts as none and
		// leads to the wild branch.
		int freeSpinCount = (int)UserManager.Instance.User.GetResource("FreeSpin").Count;

		if (freeSpinCount > 0)
		{
			// set free spin
            if (FreeMachine == null)
            {
                PlayFree();
            }
            else
            {
                bool isFreeSpin = false;

                // Each link in the chain is checked for null, and a missing result counts as no
                // free-spin win.
                if (FreeMachine.LastSpinResult != null && FreeMachine.LastSpinResult.Spin != null && FreeMachine.LastSpinResult.Spin.Result != null && FreeMachine.LastSpinResult.Spin.Result.Winnings != null)
                {
                    foreach (Engine.Winning win in FreeMachine.LastSpinResult.Spin.Result.Winnings)
                    {
                        if (win.Payout != null && win.Payout.IsFreeSpin)
                        {
                            isFreeSpin = true;
                            break;
                        }
                    }
                }

                if (isFreeSpin)
                {
                    PlayFree();
                }
                else
                {
                    PlayWild();
				}
			}
		}
		else
		{
			PlayWild();
		}
	}

	private void PlayFree()
	{
		if (FreeSpinAnimation != null)
		{
			FreeSpinAnimation.SetActive(true);
		}

		if (WildAnimation != null)
		{
			WildAnimation.SetActive(false);
		}
        
        // EventSoundPlayer plays each sound only once per spin, so enabling this again within the
        // same spin makes no sound.
        if (EventSoundPlayer.Instance != null) EventSoundPlayer.Instance.PlaySound(EventSoundPlayer.SoundEvent.free);
	}

	private void PlayWild()
	{
		if (FreeSpinAnimation != null)
		{
			FreeSpinAnimation.SetActive(false);
		}

		if (WildAnimation != null)
		{
			WildAnimation.SetActive(true);
		}

        if (EventSoundPlayer.Instance != null) EventSoundPlayer.Instance.PlaySound(EventSoundPlayer.SoundEvent.wild);
	}
}
