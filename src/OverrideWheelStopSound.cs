using UnityEngine;

public class OverrideWheelStopSound : MonoBehaviour
{
    /// <summary>
    /// Plays a random reel stop sound
    /// </summary>
    public bool PlayRandomly;

    private int target;

    /// <summary>
    /// Each read moves to the next clip. target starts at 0, so the first sequential read returns
    /// index 1, not 0. Example with 3 clips: 1, 2, 0, 1, and so on.
    /// </summary>
    public AudioClip ReelStopSound
    {
        get
        {
            if (PlayRandomly)
            {
                // The upper bound is exclusive, so any index in 0 to Length-1 can be picked.
                target = Random.Range(0, _ReelStopSound.Length);
            }

            else
            {
                target = ((target + 1) >= _ReelStopSound.Length) ? 0 : target + 1;
            }

            return _ReelStopSound[target];
        }
    }

    /// <summary>
    /// Play more than one reel stop sound if desired. Stop sounds will play from the last name in the category and go back to the first in order and follow the reel stopages.
    /// </summary>
    public AudioClip[] _ReelStopSound;
}
