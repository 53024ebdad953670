using System;
using System.Collections.Generic;
using Engine;

/// <summary>
/// The logic behind the multi-machine screen: one bet played on every machine, each machine
/// spinning on its own seed chain.
/// </summary>
public class MultiGameLogic
{
    public MultiGameLogic(MultiMachineConfig multiMachineConfig, List<SingleLineSlotMachine> machines, UILogic ui)
    {
        MultiMachineConfig = multiMachineConfig;
        Machines = machines;
        UI = ui;
    }

    public MultiMachineConfig MultiMachineConfig { get; private set; }
    public List<SingleLineSlotMachine> Machines { get; private set; }
    public UILogic UI { get; private set; }
    public AudioClipReferences AudioReferences { get; set; }
    public bool AutoSpinning { get; set; }

    /// <summary>
    /// Called with the previous bet, the new bet, and whether it can still go down and up.
    /// </summary>
    public event Action<double, double, bool, bool> OnBetChange;

    /// <summary>
    /// Moves the bet one step (direction -1 or 1), to the end of the ladder (maxBet), or snaps it
    /// onto the ladder (direction 0); current 0 means the player's bet.
    /// </summary>
    public void AdjustBet(int direction, double current = 0, bool maxBet = false)
    {
        User user = UserManager.Instance.User;
        double previous = user.BetAmount;
        if (current <= 0)
        {
            current = previous;
        }

        List<Bet> bets = ConfigManager.Instance.GetBetsForLevel(user.Level.LevelNum, MultiMachineConfig.Name);
        if (bets.Count == 0)
        {
            bets = ConfigManager.Instance.GetBetsForLevel(user.Level.LevelNum, null);
        }

        int index = 0;
        for (int i = 0; i < bets.Count && bets[i].BetAmount <= current; i++)
        {
            index = i;
        }

        if (maxBet)
        {
            index = direction < 0 ? 0 : bets.Count - 1;
        }
        else
        {
            index = Math.Max(0, Math.Min(bets.Count - 1, index + direction));
        }

        double newBet = UserManager.Instance.SetBet(bets[index].BetAmount);
        if (OnBetChange != null)
        {
            OnBetChange(previous, newBet, index > 0, index < bets.Count - 1);
        }
    }

    /// <summary>
    /// The player must hold the bet for every machine.
    /// </summary>
    public bool CanSpin()
    {
        User user = UserManager.Instance.User;
        return Machines.Count > 0 && Machines[0].CanSpin(user.BetAmount * Machines.Count, user);
    }

    /// <summary>
    /// Spins every machine once at the player's bet, each seeded and saved as SlotLogic does.
    /// </summary>
    public List<Spin> Spin()
    {
        User user = UserManager.Instance.User;
        var spins = new List<Spin>();
        foreach (SingleLineSlotMachine machine in Machines)
        {
            var options = new SpinOptions { ExpMultiplier = UserManager.Instance.GetExpMultiplier(machine.Config.Name) };
            SlotLogic.PrespinSetup(machine.Config, options);
            spins.Add(machine.Spin(user.BetAmount, user, options));
            SlotLogic.PostSpinSetup(machine.Config, options);
        }
        return spins;
    }
}
