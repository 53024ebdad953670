using System;
using System.Collections.Generic;

/// <summary>
/// Lazily created singleton keeping the PurchaseSweetener section of the remote config and handing
/// it to the sweetener screen.
/// </summary>
public class PurchaseSweetenerManager
{
    private static PurchaseSweetenerManager instance;

    public static PurchaseSweetenerManager Instance
    {
        get { return instance ?? (instance = new PurchaseSweetenerManager()); }
    }

    private Dictionary<string, object> m_config = new Dictionary<string, object>();

    public void ParsePurchaseSweetener(Dictionary<string, object> config)
    {
        if (config != null)
        {
            m_config = config;
        }
    }

    public void SetupPurchaseSweetener(PurchaseSweetener sweetener, Action onComplete, bool showStartupAnimation)
    {
        sweetener.Init(m_config, onComplete, showStartupAnimation);
    }
}
