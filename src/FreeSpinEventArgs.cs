using System;

/// <summary>
/// Free spins won; TradeSource names the win that was traded for them (empty when none was).
/// </summary>
public class FreeSpinEventArgs : EventArgs
{
    public string TradeSource { get; set; }
}
