/// <summary>
/// Abstract class Observer
/// </summary>
public abstract class Observer
{
    /// <summary>
    /// Method to update the Observer
    /// </summary>
    public abstract void Update();
}
