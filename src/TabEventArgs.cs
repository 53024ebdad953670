using System;

public class TabEventArgs : EventArgs
{
    public TabEventArgs(Tab tab)
    {
        Tab = tab;
    }

    /// <summary>
    /// The tab clicked.
    /// </summary>
    public Tab Tab { get; private set; }
}
