/// <summary>
/// The groups of experiments that change how a dialog plays.
/// </summary>
public static class ExperimentWrapper
{
    /// <summary>
    /// The sale wheel: slices add a percentage (the default) or multiply the purchased credits.
    /// </summary>
    public enum WheelSale
    {
        PERCENT = 0,
        MULT = 1
    }
}
