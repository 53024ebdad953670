/*
 * Plays a chosen clip each time any listed machine view starts a spin. Before playing, it destroys
 * one CreditAmountTarget object in the scene if one is found. Subclasses pick a different clip by
 * overriding GetSpinSound.
 */
using UnityEngine;
using Engine;

public class ChangeSpinButtonSound : MonoBehaviour
{
    public SimpleMachineView[] SimpleMachineViews;
    public AudioClip SpinSound;
        
    public void Start()
    {
        foreach(SimpleMachineView smv in SimpleMachineViews)
        {
            smv.OnSpinStartReceiver += SpinAudioReplace;
        }               
    }

#region private methods

    private void SpinAudioReplace(Spin spinResult)
    {
        CreditAmountTarget creditAmountTarget = GameObject.FindObjectOfType<CreditAmountTarget>();

        if(creditAmountTarget != null)
        {
            // FindObjectOfType returns a single match, so each spin removes at most one
            // CreditAmountTarget.
            Destroy(creditAmountTarget.gameObject);
        }

        SlotsAudioManager.Instance.Play(GetSpinSound(), 1f, 0, -1f);
    }

    protected virtual AudioClip GetSpinSound()
    {
        return this.SpinSound;      
    }
#endregion
}
