using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// Lazily created singleton for the scratch cards (ScratcherConfig.Scratchers in the remote
/// config). A card held is the user resource "Scratcher_&lt;key&gt;"; bought through the card's
/// package, it is granted by ScratcherModule; opened, it reveals one prize of its table, drawn by
/// weight.
/// </summary>
public class ScratcherManager
{
    /// <summary>
    /// A kind of scratch card: its package and prize table.
    /// </summary>
    public class Scratcher
    {
        public string Key;
        public string Package;
        public List<KeyValuePair<double, Resource>> Prizes;
    }

    private static ScratcherManager instance;

    public static ScratcherManager Instance
    {
        get { return instance ?? (instance = new ScratcherManager()); }
    }

    private readonly List<Scratcher> m_scratchers = new List<Scratcher>();
    private readonly System.Random m_random = new System.Random();

    /// <summary>
    /// The card being bought; its package grants this kind.
    /// </summary>
    public Scratcher SelectedScratcher { get; private set; }

    public void ParseScratchers(Dictionary<string, object> config)
    {
        m_scratchers.Clear();
        foreach (Dictionary<string, object> value in config["Scratchers"] as List<object>)
        {
            m_scratchers.Add(new Scratcher
            {
                Key = value["Key"] as string,
                Package = value.ContainsKey("Package") ? value["Package"] as string : null,
                Prizes = (value["Prizes"] as List<object>).Select(p =>
                {
                    var prize = p as Dictionary<string, object>;
                    return new KeyValuePair<double, Resource>(Convert.ToDouble(prize["Weight"]), new Resource { Name = prize["Name"] as string, Count = Convert.ToDouble(prize["Count"]) });
                }).ToList()
            });
        }
    }

    public Scratcher GetScratcher(string key)
    {
        return m_scratchers.FirstOrDefault(s => s.Key == key);
    }

    /// <summary>
    /// Spends one held card of the kind and grants its prize, shown in a dialog; null when no card
    /// is held.
    /// </summary>
    public Resource OpenScratcher(string key)
    {
        Scratcher scratcher = GetScratcher(key);
        User user = UserManager.Instance.User;
        Resource held = user.GetResource("Scratcher_" + key);
        if (scratcher == null || held.Count < 1)
        {
            return null;
        }
        held.Count--;
        double roll = m_random.NextDouble() * scratcher.Prizes.Sum(p => p.Key);
        Resource prize = scratcher.Prizes.Last().Value;
        foreach (KeyValuePair<double, Resource> entry in scratcher.Prizes)
        {
            roll -= entry.Key;
            if (roll < 0)
            {
                prize = entry.Value;
                break;
            }
        }
        prize = prize.DeepCopy();
        user.UpdateResource(prize);
        UserManager.Instance.Save(true);
        StatsManager.Instance.LogEvent("scratcherOpen", new Dictionary<string, object> { { "scratcher", key }, { "prize", prize.Name }, { "count", prize.Count } });
        UILogic ui = UnityEngine.Object.FindObjectOfType<UILogic>();
        if (ui != null)
        {
            ui.ShowGenericDialog("You won!", string.Format("{0:n0} {1}", prize.Count, prize.Name));
        }
        return prize;
    }

    /// <summary>
    /// Opens the purchase of the kind's package; the purchase grants the cards.
    /// </summary>
    public void BuyScratcher(string key)
    {
        Scratcher scratcher = GetScratcher(key);
        UILogic ui = UnityEngine.Object.FindObjectOfType<UILogic>();
        // The package's module grants the kind selected when the package is built.
        SelectedScratcher = scratcher;
        PurchasePackage package = scratcher == null ? null : PlatformConstants.PurchaseManager.GetPackageByName(scratcher.Package);
        if (package == null || ui == null)
        {
            return;
        }
        var executor = ui.DialogManager.CreateDialog<Assets.Payments.PurchaseExecutor>("PurchaseExecutor", "DialogPrefabs/");
        executor.Init(package, "scratcher", key);
        ui.DialogManager.Queue(executor, true);
    }
}
