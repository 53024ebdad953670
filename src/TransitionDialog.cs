/*
 * Base dialog whose RaiseComplete fires OnComplete, and does nothing when there are no
 * subscribers.
 */
using System;

public class TransitionDialog
{
    public event Action OnComplete;   

    public void RaiseComplete()
    {
        if (OnComplete != null)
            OnComplete();
    }
}
