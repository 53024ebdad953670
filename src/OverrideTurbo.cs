using UnityEngine;

public class OverrideTurbo : MonoBehaviour {
    /// <summary>
    /// Activates Turbo Spin even at game start automatically if enabled. Otherwise, change game logic. Disable  or delete the script if not required.
    /// </summary>
    [Header("Set Turbo Spin at Start")]
    public bool Enabled;

    /// <summary>
    /// Sets turbo back to orignial value at the end of the game
    /// </summary>
    [Tooltip("After overriding, return to orignial turbo value")]
    public bool ReturnToOriginal;

    void Start ()
    {
        OverrideTurboFunction();
	}

    //runs when game is brought from bg-> fg back to game
    void OnEnable()
    {
        OverrideTurboFunction();
    }

    /// <summary>
    /// Runs on Start and on every enable, so the override is applied again after returning to the
    /// game. With ReturnToOriginal set, turbo follows the TurboSpinDefault experiment (on when
    /// above 0) and Enabled is ignored.
    /// </summary>
    void OverrideTurboFunction()
    {
        // Nothing changes before a user is loaded.
        if (UserManager.Instance.User != null)
        {
            if (ReturnToOriginal)
            {
                UserManager.Instance.User.TurboSpin = (UserManager.Instance.GetExperiment("TurboSpinDefault") > 0) ? true : false;
            }

            else
            {
                UserManager.Instance.User.TurboSpin = Enabled;
            }            
        }
    }
}
