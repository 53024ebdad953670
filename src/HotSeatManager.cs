using System;
using System.Collections.Generic;
using Engine;

/// <summary>
/// Lazily created singleton for the hot seat (HotSeatConfig in the remote config): a winning spin,
/// or a run of melting-sticky respins, lands in the hot seat with a chance of Chance, at most once
/// per Cooldown minutes, and then pays WinMultiplier times its win again as bonus credits, shown in
/// the hot seat dialog. Machines blacklisted for the HotSeat feature never trigger it.
/// </summary>
public class HotSeatManager
{
    private const string LastHotSeatDate = "HotSeatLastTriggered";

    private static HotSeatManager instance;

    public static HotSeatManager Instance
    {
        get { return instance ?? (instance = new HotSeatManager()); }
    }

    private readonly Random m_random = new Random();

    public bool Enabled { get; private set; }
    public double Chance { get; private set; }
    public double WinMultiplier { get; private set; }
    public TimeSpan Cooldown { get; private set; }

    /// <summary>
    /// The credits won by the respins running now; counted as one win when they end.
    /// </summary>
    public double TotalFreeSpinCredits { get; set; }

    public void ParseConfig(Dictionary<string, object> config)
    {
        Enabled = !config.ContainsKey("Enabled") || Convert.ToBoolean(config["Enabled"]);
        Chance = config.ContainsKey("Chance") ? Convert.ToDouble(config["Chance"]) : 0;
        WinMultiplier = config.ContainsKey("WinMultiplier") ? Convert.ToDouble(config["WinMultiplier"]) : 1;
        Cooldown = TimeSpan.FromMinutes(config.ContainsKey("Cooldown") ? Convert.ToDouble(config["Cooldown"]) : 0);
    }

    /// <summary>
    /// After a classic machine's spin.
    /// </summary>
    public void CheckHotSeatStateMachine(GameLogic game, Spin spin)
    {
        CheckHotSeat(game.CurrentSlotMachine.Config.Name, spin.GetCreditsAwarded(), game.UI);
    }

    /// <summary>
    /// When a classic machine's respins have ended: their total counts as the win.
    /// </summary>
    public void CheckHotSeatStateMachineRespin(GameLogic game)
    {
        double credits = TotalFreeSpinCredits;
        TotalFreeSpinCredits = 0;
        CheckHotSeat(game.CurrentSlotMachine.Config.Name, credits, game.UI);
    }

    /// <summary>
    /// Grants and shows the bonus when the win lands in the hot seat; returns the bonus, 0 when it
    /// does not.
    /// </summary>
    public double CheckHotSeat(string machine, double creditsWon, UILogic ui)
    {
        User user = UserManager.Instance.User;
        DateTime? last = user.GetDate(LastHotSeatDate);
        if (!Enabled || creditsWon <= 0 || !Blacklist.Instance.CanPlayFeature(machine, BlacklistFeature.HotSeat)
            || (last.HasValue && DateTime.UtcNow - last.Value < Cooldown) || m_random.NextDouble() >= Chance)
        {
            return 0;
        }
        double bonus = Math.Round(creditsWon * WinMultiplier);
        user.SetDate(LastHotSeatDate, DateTime.UtcNow);
        user.UpdateResource(new Resource { Name = "Credits", Count = bonus });
        StatsManager.Instance.LogEvent("hotSeat", new Dictionary<string, object> { { "machine", machine }, { "win", creditsWon }, { "bonus", bonus } });
        if (ui != null)
        {
            // The machine's credit meter rolls on to the balance with the bonus.
            if (ui.CurrentSlotMachineUI != null)
            {
                ui.CurrentSlotMachineUI.UpdateCredits(user.Credits);
            }
            ui.ShowHotSeatDialog(bonus);
        }
        return bonus;
    }
}
