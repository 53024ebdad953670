using System;
using System.Collections.Generic;

/// <summary>
/// A sale from the purchase config: extra credits on the sale packages while it runs. It runs for
/// Duration from its start (no end when zero), then rests for Cooldown before it can start again;
/// the lobby dialog shows it at most once per LobbyDialogCooldown.
/// </summary>
public class Sale
{
    private readonly SaleActionType m_action;

    public Sale(string key, string titleGraphic, int priority, float percentageDiscount, List<IModuleDataObject> resourceGrantModules, List<Condition> conditions, TimeSpan duration, TimeSpan cooldown, TimeSpan lobbyDialogCooldown, bool addsToVIP, List<SaleConfigOption> saleTable, SaleActionType action, string saleBannerURL, bool skipToBuyPage)
    {
        Key = key;
        TitleGraphicOverride = titleGraphic;
        Priority = priority;
        PercentageDiscount = percentageDiscount;
        ResourceGrantModules = resourceGrantModules;
        Conditions = conditions;
        Duration = duration;
        Cooldown = cooldown;
        LobbyDialogCooldown = lobbyDialogCooldown;
        AddsToVIP = addsToVIP;
        SaleTable = saleTable ?? new List<SaleConfigOption>();
        m_action = action;
        SaleBannerURL = saleBannerURL;
        SkipToBuyPage = skipToBuyPage;
    }

    public string Key { get; private set; }
    public string TitleGraphicOverride { get; private set; }
    public int Priority { get; private set; }

    /// <summary>
    /// The extra credits as a fraction: 0.5 adds half again.
    /// </summary>
    public float PercentageDiscount { get; private set; }
    public List<IModuleDataObject> ResourceGrantModules { get; private set; }
    public List<Condition> Conditions { get; private set; }
    public TimeSpan Duration { get; private set; }
    public TimeSpan Cooldown { get; private set; }
    public TimeSpan LobbyDialogCooldown { get; private set; }
    public bool AddsToVIP { get; private set; }
    public List<SaleConfigOption> SaleTable { get; private set; }
    public string SaleBannerURL { get; private set; }
    public bool SkipToBuyPage { get; private set; }

    public bool IsActionType(SaleActionType action)
    {
        return m_action == action;
    }
}
