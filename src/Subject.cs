using System.Collections.Generic;

/// <summary>
/// Class providing attach\detach and notify functionality
/// </summary>
public abstract class Subject<IObservable>
{
    private List<Observer> Observers = new List<Observer>();

    /// <summary>
    /// Attach an Observer
    /// </summary>
    /// <param name="observer">Observer</param>
    public void Attach( Observer observer )
    {
        // Duplicates are allowed, so an observer attached twice is notified twice. Detach removes
        // one entry per call.
        Observers.Add(observer);
    }

    /// <summary>
    /// Detach an Observer
    /// </summary>
    /// <param name="observer">Observer</param>
    public void Detach( Observer observer )
    {
        Observers.Remove(observer);
    }

    /// <summary>
    /// Notify all Observers
    /// </summary>
    public void Notify()
    {
        // A copy of the list, so an observer may attach or detach inside Update.
        foreach (Observer observer in Observers.ToArray())
        {
            observer.Update();
        }
    }

}
