using UnityEngine;

/// <summary>
/// Screen that represents a bonus that can be played
/// </summary>
public class BonusView : ScreenBehavior
{
    /// <summary>
    /// The name of the machine that this bonus is attached to
    /// </summary>
    public string MachineName;

    /// <summary>
    /// The JSON configuration file for this bonus
    /// </summary>
    public TextAsset ConfigAsset;
    /// <summary>
    /// Passed to the bonus state machine and used to duck background audio during completion.
    /// </summary>
    public GameLogic GameLogic;
}
