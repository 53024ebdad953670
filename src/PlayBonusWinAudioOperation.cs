/*
 * Plays the bonus-win clip through PlayUnique when one was given. Process does not call Complete,
 * so the default AutoComplete finishes the operation as soon as Process returns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine;

public class PlayBonusWinAudioOperation : MachineOperation
{
    public PlayBonusWinAudioOperation(AudioClip Audio)
    {
        BonusWinAudio = Audio;
    }

    private AudioClip BonusWinAudio { get; set; }

    
    protected override IEnumerator Process()
    {
        if(BonusWinAudio != null)
        {
            SlotsAudioManager.Instance.PlayUnique(BonusWinAudio);
        }
        yield break;

    }

    protected virtual void TransitionComplete()
    {
        
        Complete();
    }
}
