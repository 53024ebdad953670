/*
 * Event arguments carrying the index of the reel whose spin completed.
 */
using System;
using UnityEngine.UI;

public class SpinCompleteEventArgs : EventArgs
{
    public SpinCompleteEventArgs()
        : base()
    {
    }    

    public int ReelIndex { get; set; }
}
