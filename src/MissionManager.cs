using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Newtonsoft.Json;

/// <summary>
/// Lazily created singleton running the player's mission: the one picked from a stage, its
/// progress from bets, spins and bonus games on its machine, and its completion, which completes
/// the stage. The active mission's key, each mission's data (as JSON) and each completion are kept
/// on the user.
/// </summary>
public class MissionManager
{
    private const string ActiveMissionKey = "ActiveMission";
    private const string DataKeyPrefix = "MissionData_";
    private const string CompletedFlagPrefix = "MissionCompleted_";

    private static MissionManager instance;

    public static MissionManager Instance
    {
        get { return instance ?? (instance = new MissionManager()); }
    }

    private readonly Dictionary<string, MissionData> m_data = new Dictionary<string, MissionData>();
    private User m_dataUser;
    private bool m_onMissionMachine;

    /// <summary>
    /// The started mission not yet completed, found among the stages' missions; null when none.
    /// </summary>
    public Mission ActiveMission
    {
        get
        {
            User user = UserManager.Instance.User;
            if (user == null || !user.HasString(ActiveMissionKey))
            {
                return null;
            }
            string key = user.GetString(ActiveMissionKey);
            return StageManager.Instance.Stages.SelectMany(s => s.Missions).FirstOrDefault(m => m.Key == key);
        }
    }

    /// <summary>
    /// Makes the mission the active one, with fresh data: no progress, no spins, the timer stopped,
    /// a chain mission's chains all whole.
    /// </summary>
    public void StartMission(Mission mission)
    {
        User user = UserManager.Instance.User;
        user.SetString(ActiveMissionKey, mission.Key);
        user.UnsetFlag(CompletedFlagPrefix + mission.Key);
        MissionData data = GetMissionData(user, mission);
        data.Progress = 0;
        data.Goal = mission.Goal;
        data.SpinsCompleted = 0;
        data.FirstSpinTime = null;
        data.Failed = false;
        data.ChainLayout = mission is BreakChainsMission ? (mission as BreakChainsMission).Layout.DeepCopy() : null;
        Store(mission.Key, data);
        StatsManager.Instance.LogEvent("missionStart", new Dictionary<string, object> { { "mission_key", mission.Key }, { "stage", mission.Stage.ID } });
    }

    /// <summary>
    /// The user's data for the mission, made with the mission's goal when there is none; the same
    /// object until the user changes.
    /// </summary>
    public MissionData GetMissionData(User user, Mission mission)
    {
        if (m_dataUser != user)
        {
            m_data.Clear();
            m_dataUser = user;
        }
        MissionData data;
        if (!m_data.TryGetValue(mission.Key, out data))
        {
            string json = user.GetString(DataKeyPrefix + mission.Key);
            data = string.IsNullOrEmpty(json) ? new MissionData { Goal = mission.Goal } : JsonConvert.DeserializeObject<MissionData>(json);
            m_data[mission.Key] = data;
        }
        return data;
    }

    /// <summary>
    /// The goal is reached but the mission not completed yet.
    /// </summary>
    public bool IsReadyToComplete(User user, Mission mission)
    {
        MissionData data = GetMissionData(user, mission);
        return !IsCompleted(user, mission) && data.Progress >= data.Goal;
    }

    public bool IsCompleted(User user, Mission mission)
    {
        return user.HasFlag(CompletedFlagPrefix + mission.Key);
    }

    /// <summary>
    /// Short of the goal with the spins or the time used up.
    /// </summary>
    public bool IsFailed(User user, Mission mission)
    {
        MissionData data = GetMissionData(user, mission);
        bool outOfSpins = mission.SpinLimit > 0 && data.SpinsCompleted >= mission.SpinLimit;
        bool outOfTime = mission.TimeLimit > TimeSpan.Zero && data.FirstSpinTime.HasValue && DateTime.Now - data.FirstSpinTime.Value >= mission.TimeLimit;
        data.Failed = !IsCompleted(user, mission) && data.Progress < data.Goal && (outOfSpins || outOfTime);
        return data.Failed;
    }

    /// <summary>
    /// Completes the active mission and its stage, with the stage's rewards.
    /// </summary>
    public void CompleteActiveMission()
    {
        Mission mission = ActiveMission;
        if (mission == null)
        {
            return;
        }
        User user = UserManager.Instance.User;
        MissionData data = GetMissionData(user, mission);
        user.SetFlag(CompletedFlagPrefix + mission.Key);
        user.UnsetString(ActiveMissionKey);
        Store(mission.Key, data);
        StatsManager.Instance.LogEvent("missionComplete", new Dictionary<string, object>
        {
            { "mission_key", mission.Key },
            { "mission_type", mission.Type },
            { "stage", mission.Stage.ID },
            { "current_value", data.Progress },
            { "goal_value", data.Goal }
        });
        StageManager.Instance.CompleteStage(mission.Stage, false);
    }

    /// <summary>
    /// Keeps the data after its spins were changed (a bought extension).
    /// </summary>
    public void UpdateMissionLimit(Mission mission, MissionData missionData)
    {
        Store(mission.Key, missionData);
    }

    /// <summary>
    /// Starts the mission's clock if it has not started, and keeps the data.
    /// </summary>
    public void EnsureTimerRunning(MissionData missionData)
    {
        if (!missionData.FirstSpinTime.HasValue)
        {
            missionData.FirstSpinTime = DateTime.Now;
        }
        foreach (var pair in m_data.Where(p => p.Value == missionData).ToList())
        {
            Store(pair.Key, missionData);
        }
    }

    /// <summary>
    /// A paid spin on the mission's machine uses one of its spins and starts its clock; free spins
    /// and bonus games use none. A free max-bet mission counts every spin.
    /// </summary>
    public void OnBet(double bet, string machineName, bool isFreeSpin, bool isBonus)
    {
        Mission mission = ActiveMission;
        m_onMissionMachine = mission != null && mission.Machine == machineName;
        if (!m_onMissionMachine || isBonus || (isFreeSpin && !(mission is FreeMaxBetMission)))
        {
            return;
        }
        User user = UserManager.Instance.User;
        if (IsFailed(user, mission) || IsCompleted(user, mission))
        {
            return;
        }
        MissionData data = GetMissionData(user, mission);
        data.SpinsCompleted++;
        if (!data.FirstSpinTime.HasValue)
        {
            data.FirstSpinTime = DateTime.Now;
        }
        Store(mission.Key, data);
    }

    /// <summary>
    /// Adds the spin's progress to the active mission, when its last bet was on the mission's
    /// machine: symbols collected, credits won, or chains broken (whose layout is kept for the
    /// machine's next load).
    /// </summary>
    public void OnSpinResult(Spin spin, SlotConfig config, ISlotMachine machine, bool isFreeSpin)
    {
        Mission mission = ActiveMission;
        if (mission == null || !m_onMissionMachine || IsCompleted(UserManager.Instance.User, mission))
        {
            return;
        }
        MissionData data = GetMissionData(UserManager.Instance.User, mission);
        double credits = spin.GetCreditsAwarded();
        if (mission is CollectSymbolsMission)
        {
            data.Progress += CountSymbols(mission as CollectSymbolsMission, spin, config);
        }
        else if (mission is WinCreditsMission)
        {
            WinCreditsMission.DuringType during = (mission as WinCreditsMission).During;
            if (during == WinCreditsMission.DuringType.Any || (during == WinCreditsMission.DuringType.FreeSpin && isFreeSpin))
            {
                data.Progress += credits;
            }
        }
        else if (mission is FreeMaxBetMission)
        {
            data.Progress += credits;
        }
        else if (mission is BreakChainsMission)
        {
            BreakingChainsSlotFeature chains = machine == null ? null : machine.GetFeature<BreakingChainsSlotFeature>();
            if (chains != null && chains.ChainState != null)
            {
                data.ChainLayout = chains.ChainState.DeepCopy();
                data.Progress = chains.ChainState.Broken.Sum(column => column.Count(broken => broken));
            }
        }
        Store(mission.Key, data);
    }

    /// <summary>
    /// A bonus game's credits count for a credit mission that takes any win or bonus wins.
    /// </summary>
    public void OnBonusResult(double creditsWon, string machineName)
    {
        WinCreditsMission mission = ActiveMission as WinCreditsMission;
        if (mission == null || mission.Machine != machineName || mission.During == WinCreditsMission.DuringType.FreeSpin || IsCompleted(UserManager.Instance.User, mission))
        {
            return;
        }
        MissionData data = GetMissionData(UserManager.Instance.User, mission);
        data.Progress += creditsWon;
        Store(mission.Key, data);
    }

    private static int CountSymbols(CollectSymbolsMission mission, Spin spin, SlotConfig config)
    {
        int count = 0;
        if (mission.OnlyOnWin)
        {
            var counted = new List<SymbolWithPosition>();
            foreach (WinningLine line in spin.Result.Winnings.OfType<WinningLine>())
            {
                foreach (SymbolWithPosition symbol in line.GetWinningPaylineSymbols())
                {
                    // A position on several winning lines counts once.
                    if (symbol.Symbol.Name == mission.Symbol && !counted.Exists(p => p.x == symbol.x && p.y == symbol.y))
                    {
                        counted.Add(symbol);
                        count++;
                    }
                }
            }
            return count;
        }
        MachineSymbols symbols = spin.Result.MachineSymbols;
        MachineMask mask = config != null && config.Paylines != null && config.Paylines.Count > 0 ? config.Paylines[0].DisabledMask : null;
        for (int x = 0; x < symbols.Count; x++)
        {
            for (int y = 0; y < symbols[x].Count; y++)
            {
                if (mask != null && mask.Count > x && mask[x].Count > y && mask[x][y])
                {
                    continue;
                }
                if (symbols[x][y].Name == mission.Symbol)
                {
                    count++;
                }
            }
        }
        return count;
    }

    private void Store(string key, MissionData data)
    {
        UserManager.Instance.User.SetString(DataKeyPrefix + key, JsonConvert.SerializeObject(data));
    }
}
