/// <summary>
/// The values of the on/off experiments read with UserManager.GetExperiment.
/// </summary>
public static class ExperimentUtils
{
    public enum ExperimentValue
    {
        Disabled = 0,
        Enabled = 1
    }
}
