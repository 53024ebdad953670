using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The background of GameLogic's machine, driven by messages: the screen shown (its ScreenType
/// names the background child to show), the transition overlays into the bonus, progressive and
/// free spins, the effects of the trigger points, and the background music, ducked or faded
/// around wins and transitions and muted with the player's music setting.
/// </summary>
public class BGManager : MonoBehaviour
{
    public AudioSource Music;
    public GameObject[] Backgrounds = new GameObject[0];
    public GameObject BonusTransition;
    public GameObject ProgressiveTransition;
    public GameObject FreeSpinTransition;
    public float DuckVolume = 0.3f;

    private float MusicVolume = 1f;

    void Start()
    {
        UpdateSounds();
    }

    void MainSlot()
    {
        ShowBackground("MainSlot");
    }

    void FreeSpinSlot()
    {
        ShowBackground("FreeSpinSlot");
    }

    void Bonus()
    {
        ShowBackground("Bonus");
    }

    void Progressive()
    {
        ShowBackground("Progressive");
    }

    void DoubleOrNothing()
    {
        ShowBackground("DoubleOrNothing");
    }

    void ShowBonusTransition(TransitionDialog dialog)
    {
        SetActive(BonusTransition, true);
    }

    void ShowProgressiveTransition(TransitionDialog dialog)
    {
        SetActive(ProgressiveTransition, true);
    }

    void ShowFreeSpinTransition(TransitionDialog dialog)
    {
        SetActive(FreeSpinTransition, true);
        // A transition that picks the free spins' reward takes the pick to reveal.
        if (FreeSpinTransition != null && dialog is PickRewardTransitionDialog)
        {
            FreeSpinTransition.SendMessage("Init", dialog, SendMessageOptions.DontRequireReceiver);
        }
    }

    void HideTransition()
    {
        SetActive(BonusTransition, false);
        SetActive(ProgressiveTransition, false);
        SetActive(FreeSpinTransition, false);
    }

    /// <summary>
    /// Restarts the effect child named after the trigger point, if there is one.
    /// </summary>
    void TriggerEffects(TriggerPoint trigger)
    {
        Transform effect = transform.Find(trigger.ToString());
        if (effect != null)
        {
            effect.gameObject.SetActive(false);
            effect.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Lowers the music to DuckVolume for time seconds.
    /// </summary>
    void DuckBGAudio(float time)
    {
        if (Music == null)
        {
            return;
        }
        Sequence duck = new Sequence();
        duck.Append(HOTween.To(Music, 0.25f, new TweenParms().Prop("volume", MusicVolume * DuckVolume)));
        duck.AppendInterval(time);
        duck.Append(HOTween.To(Music, 0.5f, new TweenParms().Prop("volume", MusicVolume)));
        duck.Play();
    }

    void FadeBGAudioToZero(float time)
    {
        if (Music != null)
        {
            HOTween.To(Music, time, new TweenParms().Prop("volume", 0f));
        }
    }

    void FadeBGAudioToOne(float time)
    {
        if (Music != null)
        {
            HOTween.To(Music, time, new TweenParms().Prop("volume", MusicVolume));
        }
    }

    void UpdateSounds()
    {
        MusicVolume = UserManager.Instance.User.MuteMusic ? 0f : 1f;
        if (Music != null)
        {
            Music.volume = MusicVolume;
        }
    }

    private void ShowBackground(string screenType)
    {
        foreach (GameObject background in Backgrounds)
        {
            SetActive(background, background != null && background.name == screenType);
        }
    }

    private static void SetActive(GameObject target, bool active)
    {
        if (target != null)
        {
            target.SetActive(active);
        }
    }
}
