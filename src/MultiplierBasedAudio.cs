/*
 * Chooses a clip from the total payout of a spin and plays it as a one-shot when a spin stops,
 * listening to two machines. OnSpinStart stops current audio, sums payouts and queues a clip
 * through ReadySound and GetSound. OnSpinEnd plays whatever clip is queued. GetTime repeats that
 * choice for the active machine's last result and returns the clip's length.
 */
using Engine;
using UnityEngine;

public class MultiplierBasedAudio : MonoBehaviour
{
    public DeluxeMachine baseMachine;
    public DeluxeMachine freeMachine;

    public float lastTime
    {
        get
        {
	        // Falls back to 10 seconds when no clip is queued.
	        return QueuedClip != null ? QueuedClip.length : 10f;
        }
    }

    /// <summary>
    /// values[i] is the upper bound of the amount that picks clips[i], so the thresholds must rise.
    /// </summary>
    [Tooltip("Make Sure These are in order")]
    public float[] values;
    public AudioClip[] clips;

    private AudioClip QueuedClip;

    void Start () {
	    baseMachine.OnSpinStartReceiver += OnSpinStart;
	    freeMachine.OnSpinStartReceiver += OnSpinStart;
	    baseMachine.OnSpinStoppedReceiver += OnSpinEnd;
	    freeMachine.OnSpinStoppedReceiver += OnSpinEnd;
    }

    public float GetTime()
    {
	    // The base machine is used whenever its game object is active, otherwise the free machine.
	    DeluxeMachine machine = baseMachine.gameObject.activeSelf ? baseMachine : freeMachine;
	    OnSpinStart(machine.LastSpinResult.Spin);
	    return lastTime;
    }

    public void StopAudio()
    {
	    GetComponent<AudioSource>().Stop();
    }

    void OnSpinStart(Spin spinResult)
    {
	    // Stop audio if it is playing just cause
	    GetComponent<AudioSource>().Stop();
	    double amount = 0;
	    // Payout amounts are summed as they are, without applying Winning.Multiplier.
	    foreach (Winning winning in spinResult.Result.Winnings)
	    {
		    amount += winning.Payout.Amount;
	    }
	    ReadySound((float) amount);
    }
    void OnSpinEnd(Spin spinResult)
    {
	    if (QueuedClip != null)
	    {
		    GetComponent<AudioSource>().PlayOneShot(QueuedClip);
	    }
    }

    void ReadySound(float multiplier)
    { 
        // Mismatched array lengths log an error and leave QueuedClip as it was.
        if(values.Length != clips.Length) {
            Debug.LogError("Times, Values, and Clips need to be the same size");
            return;
        }

        QueuedClip = GetSound(multiplier);
    }


    AudioClip GetSound(float winMultiplyRatio) {
        // A total of zero or less queues null, so OnSpinEnd plays nothing.
        if (winMultiplyRatio <= 0)
        {
            return null;
        }

        // The first threshold at or above the amount wins. With values {5, 20}, an amount of 12
        // picks clips[1], and an amount of 50 passes every threshold and falls through to the last
        // clip.
        for(int i = 0; i < values.Length; i++) {
            if(winMultiplyRatio <= values[i]) {
                return clips[i];
            }
        }
        return clips[clips.Length - 1];
    } 

}
