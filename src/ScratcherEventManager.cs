using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// Lazily created singleton for the scratch-card events (ScratcherConfig.Events): the active event,
/// its one-time free cards, and its dialogs.
/// </summary>
public class ScratcherEventManager
{
    private static ScratcherEventManager instance;

    public static ScratcherEventManager Instance
    {
        get { return instance ?? (instance = new ScratcherEventManager()); }
    }

    private readonly List<ScratcherEvent> m_events = new List<ScratcherEvent>();

    public void ParseScratcherEvents(Dictionary<string, object> config)
    {
        m_events.Clear();
        if (config.ContainsKey("Events"))
        {
            m_events.AddRange((config["Events"] as List<object>).Select(e => new ScratcherEvent(e as Dictionary<string, object>)));
        }
    }

    /// <summary>
    /// The first event whose conditions hold; null when none.
    /// </summary>
    public ScratcherEvent ActiveEvent
    {
        get { return m_events.FirstOrDefault(e => Condition.AreConditionsValid(e.Conditions)); }
    }

    /// <summary>
    /// Gives the active event's free cards, once per player.
    /// </summary>
    public void CheckForFreeGrants()
    {
        ScratcherEvent active = ActiveEvent;
        User user = UserManager.Instance.User;
        if (active == null || user.HasFlag("ScratcherFreeGrants_" + active.Key))
        {
            return;
        }
        user.UpdateResources(active.FreeGrants);
        user.SetFlag("ScratcherFreeGrants_" + active.Key);
        UserManager.Instance.Save(true);
    }

    /// <summary>
    /// Presents the active event; shown by the lobby at most once a day.
    /// </summary>
    public void OpenIntroDialog()
    {
        ScratcherEvent active = ActiveEvent;
        UILogic ui = UnityEngine.Object.FindObjectOfType<UILogic>();
        if (active == null || ui == null)
        {
            return;
        }
        UserManager.Instance.User.SetDate("ScratcherEventDialogCooldown_" + active.Key, DateTime.Now);
        ui.ShowGenericDialog(active.Title, active.Description, OpenEventDialog, true);
    }

    /// <summary>
    /// The event's first card: opens one when held, else offers to buy it.
    /// </summary>
    public void OpenEventDialog()
    {
        ScratcherEvent active = ActiveEvent;
        UILogic ui = UnityEngine.Object.FindObjectOfType<UILogic>();
        if (active == null || ui == null || active.Scratchers.Count == 0)
        {
            return;
        }
        string key = active.Scratchers[0];
        double held = UserManager.Instance.User.GetResource("Scratcher_" + key).Count;
        if (held >= 1)
        {
            ui.ShowGenericDialog(active.Title, string.Format("You have {0:n0} {1} to scratch.", held, key), () => ScratcherManager.Instance.OpenScratcher(key), true);
        }
        else
        {
            ui.ShowGenericDialog(active.Title, string.Format("Get more {0} to scratch!", key), () => ScratcherManager.Instance.BuyScratcher(key), true);
        }
    }
}
