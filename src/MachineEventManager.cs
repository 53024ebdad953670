using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// Lazily created singleton running the machine events: qualifying spins on an event's machines
/// drop its resource; with the raffle's count collected, the next bonus attempt plays the event's
/// round (pre-bonus dialog, the bonus screen on classic machines, then the win dialog) and pays
/// the raffle's winnings.
/// </summary>
public class MachineEventManager
{
    private static MachineEventManager instance;

    public static MachineEventManager Instance
    {
        get { return instance ?? (instance = new MachineEventManager()); }
    }

    private readonly List<MachineEvent> m_events = new List<MachineEvent>();
    private readonly Dictionary<string, double> m_lastBets = new Dictionary<string, double>();
    private readonly System.Random m_random = new System.Random();
    private bool m_enabled;
    private UILogic m_ui;
    private string m_currentMachine;
    private MachineEvent m_round;
    private SlotsStateMachine m_roundStateMachine;

    public void Init(User user, UILogic ui)
    {
        m_ui = ui;
    }

    /// <summary>
    /// "Enabled" (true when absent) and the "Events" list.
    /// </summary>
    public void ParseConfig(Dictionary<string, object> config)
    {
        m_enabled = !config.ContainsKey("Enabled") || Convert.ToBoolean(config["Enabled"]);
        m_events.Clear();
        if (config.ContainsKey("Events"))
        {
            m_events.AddRange((config["Events"] as List<object>).Select(e => new MachineEvent(e as Dictionary<string, object>)));
        }
    }

    public bool IsFeatureEnabled()
    {
        return m_enabled && m_events.Count > 0;
    }

    /// <summary>
    /// The first event listing the machine whose conditions hold; null when the feature is off.
    /// </summary>
    public MachineEvent GetActiveEventForMachine(string machine)
    {
        if (!m_enabled)
        {
            return null;
        }
        return m_events.FirstOrDefault(e => e.Machines.Contains(machine) && Condition.AreConditionsValid(e.Conditions));
    }

    public void LoadMachineEvent(string machine)
    {
        m_currentMachine = machine;
    }

    /// <summary>
    /// Remembers the bet of the spin starting on the machine; the drop and the raffle use it.
    /// </summary>
    public void AttemptBet(string machine, double bet)
    {
        m_currentMachine = machine;
        m_lastBets[machine] = bet;
    }

    /// <summary>
    /// The resource a spin drops: with the machine's event active and a bet of at least its
    /// MinBet, DropAmount with a chance of DropChance; otherwise null.
    /// </summary>
    public GenericMachineEventWinning GetMachineEventResourceWinning(string machine, double bet, System.Random random)
    {
        MachineEvent machineEvent = GetActiveEventForMachine(machine);
        if (machineEvent == null || bet < machineEvent.MinBet || random.NextDouble() >= machineEvent.DropChance)
        {
            return null;
        }
        return new GenericMachineEventWinning(machineEvent.Resource, machineEvent.DropAmount, bet);
    }

    /// <summary>
    /// After a spin: rolls the drop, unless the caller already granted it, and shows a drop on the
    /// machine's event widget.
    /// </summary>
    public void SpinWin(string machine, SpinResult result, bool resourceGranted = false)
    {
        MachineEvent machineEvent = GetActiveEventForMachine(machine);
        if (machineEvent == null)
        {
            return;
        }
        if (!resourceGranted)
        {
            double bet;
            GenericMachineEventWinning winning = GetMachineEventResourceWinning(machine, m_lastBets.TryGetValue(machine, out bet) ? bet : UserManager.Instance.User.BetAmount, m_random);
            if (winning == null)
            {
                return;
            }
            UserManager.Instance.User.UpdateResource(new Resource { Name = winning.Payout.RewardType, Count = winning.Payout.Amount });
        }
        ClassicMachineSpecificUI machineUI = UI == null ? null : UI.CurrentSlotMachineUI as ClassicMachineSpecificUI;
        if (machineUI != null)
        {
            machineUI.TriggerMachineEventResourceDoober();
        }
        else
        {
            machineEvent.PlaySound(MachineEventSound.RESOURCE_DROP);
        }
    }

    /// <summary>
    /// Opens the event's round when enough tokens are held: the raffle is drawn and the pre-bonus
    /// dialog shown; the caller's state machine waits until the round ends. False when no round
    /// opens.
    /// </summary>
    public bool TriggerBonusAttempt(string machine, SlotsStateMachine stateMachine = null)
    {
        MachineEvent machineEvent = GetActiveEventForMachine(machine);
        if (machineEvent == null || m_round != null || !machineEvent.Raffle.IsTriggered(UserManager.Instance.User.GetResource(machineEvent.Resource).Count))
        {
            return false;
        }
        double bet;
        machineEvent.StartRound(m_lastBets.TryGetValue(machine, out bet) ? bet : UserManager.Instance.User.BetAmount, m_random);
        m_round = machineEvent;
        m_roundStateMachine = stateMachine;
        machineEvent.PlaySound(MachineEventSound.START_ROUND);
        var dialog = UI == null ? null : UI.DialogManager.CreateDialog<MachineEventPreBonusDialog>(MachineEventPreBonusDialog.PREFAB_NAME);
        if (dialog == null)
        {
            BeginBonus();
        }
        else
        {
            dialog.Init(machineEvent, BeginBonus);
            UI.DialogManager.Queue(dialog);
        }
        return true;
    }

    /// <summary>
    /// The round's bonus screen, from the event's bonus prefab; calls back when it ends. Without a
    /// bonus screen the round ends at once and null is returned.
    /// </summary>
    public MainMachineEventBonusMachine CreateMachineEventBonusGame(string machine, Action onComplete)
    {
        MachineEvent machineEvent = m_round;
        if (machineEvent == null)
        {
            return null;
        }
        GameObject prefab = string.IsNullOrEmpty(machineEvent.Metadata.BonusPrefab) ? null : Resources.Load<GameObject>(machineEvent.Metadata.BonusPrefab);
        MainMachineEventBonusMachine bonus = prefab == null ? null : UnityEngine.Object.Instantiate(prefab).GetComponent<MainMachineEventBonusMachine>();
        if (bonus == null)
        {
            FinishRound();
            return null;
        }
        machineEvent.PlaySound(MachineEventSound.BONUS_MUSIC);
        bonus.Init(machineEvent, () =>
        {
            if (onComplete != null)
            {
                onComplete();
            }
            FinishRound();
        });
        return bonus;
    }

    public void ShowInfoDialogForMachine(string machine)
    {
        MachineEvent machineEvent = GetActiveEventForMachine(machine);
        if (machineEvent == null || UI == null)
        {
            return;
        }
        var dialog = UI.DialogManager.CreateDialog<MachineEventInfoDialog>(MachineEventInfoDialog.PREFAB_NAME);
        if (dialog != null)
        {
            dialog.Init(machineEvent);
            UI.DialogManager.Queue(dialog);
        }
    }

    public void UpdateBetForCurrentMachine(double bet)
    {
        UserManager.Instance.SetBet(bet);
        if (m_currentMachine != null)
        {
            m_lastBets[m_currentMachine] = bet;
        }
        if (UI != null && UI.CurrentSlotMachineUI != null)
        {
            UI.CurrentSlotMachineUI.Bet = bet;
            UI.CurrentSlotMachineUI.UpdateBetButton();
        }
    }

    private UILogic UI
    {
        get { return m_ui != null ? m_ui : (m_ui = UnityEngine.Object.FindObjectOfType<UILogic>()); }
    }

    private void BeginBonus()
    {
        GameLogic game = UnityEngine.Object.FindObjectOfType<GameLogic>();
        if (game != null)
        {
            game.TransitionMachineEvent();
        }
        else
        {
            FinishRound();
        }
    }

    /// <summary>
    /// Pays the raffle's winnings and shows them; closing the win dialog moves the waiting state
    /// machine on, or on a machine with none, shows the credits.
    /// </summary>
    private void FinishRound()
    {
        MachineEvent machineEvent = m_round;
        if (machineEvent == null)
        {
            return;
        }
        List<Resource> winnings = machineEvent.RoundWinnings();
        double win = winnings.SumResource("Credits");
        UserManager.Instance.User.UpdateResources(winnings);
        UserManager.Instance.Save(true);
        StatsManager.Instance.LogEvent("machineEventWin", new Dictionary<string, object> { { "event", machineEvent.Key }, { "winnings", winnings.Count }, { "credits", win } });
        var dialog = UI == null ? null : UI.DialogManager.CreateDialog<MachineEventWinDialog>(MachineEventWinDialog.PREFAB_NAME);
        m_round = null;
        if (dialog == null)
        {
            ContinueAfterRound();
        }
        else
        {
            dialog.Init(machineEvent, win, ContinueAfterRound);
            UI.DialogManager.Queue(dialog);
        }
    }

    private void ContinueAfterRound()
    {
        SlotsStateMachine stateMachine = m_roundStateMachine;
        m_roundStateMachine = null;
        if (stateMachine != null)
        {
            stateMachine.TransitionTo(new CheckBonusGameState());
        }
        else if (UI != null && UI.CurrentSlotMachineUI != null)
        {
            UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits);
        }
    }
}
