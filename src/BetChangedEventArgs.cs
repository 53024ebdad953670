/*
 * Event arguments that carry a single float bet value.
 */
using System;
using UnityEngine.UI;

public class BetChangedEventArgs : EventArgs
{
    public BetChangedEventArgs()
        : base()
    {
    }

    public float BetValue { get; set; }
}
