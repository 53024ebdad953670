/*
 * Each fact makes a fresh player through NewPlayer, then drives one meta feature's manager with
 * the calls a machine or dialog would make, and checks the user's state. NewPlayer must come first
 * in every fact. It resets the engine, points saves at a new folder and lets the save thread
 * start. Only after that does it hand the config to RemoteConfig, so the managers parse it for the
 * new user. The managers are singletons shared by every fact in the "Engine" collection. A fact
 * that turns a feature on for all spins, like the hot seat, turns it off again in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Engine;
using UnityEngine;
using Xunit;
using static ConfigData;

// Sales, missions, machine events and the hot seat, configured through RemoteConfig as the game
// loads them and driven by the calls the game's machines and dialogs make.
[Collection("Engine")]
public class MetaFeatureTests
{
    /// <summary>
    /// Builds a player with an empty save and the given config, in an order that matters: the user
    /// exists before the config is populated, so the managers see it when they read their sections.
    /// </summary>
    static User NewPlayer(Dictionary<string, object> config)
    {
        EngineHost.Reset();
        // A new GUID folder per player, so no save left by an earlier fact is loaded.
        EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "meta-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(EngineHost.PersistentDataPath);
        UserManager.Instance.User = new User();
        // The saves' thread is started on a frame (LocalFilePersistence queues it on UnityRunner).
        _ = UnityRunner.Instance;
        // Runs engine frames for 0.2 seconds, enough for the queued save thread to start before
        // anything is saved.
        EngineHost.RunFor(0.2f);
        new RemoteConfig().PopulateConfigData(1, config);
        return UserManager.Instance.User;
    }

    [Fact]
    public void SaleRunsForItsDurationThenRestsForItsCooldownThenStartsAgain()
    {
        // The sale gives 50% extra credits, lasts 1.0 and rests 2.0; the timestamps set below are
        // hours in the past, so these read as hours.
        User user = NewPlayer(D("PurchaseConfig", D("BaseCreditsPerDollar", 1000L, "RoundCreditsFactor", 100L,
            "Sales", L(D("Name", "Weekend", "PercentExtraCredits", 0.5, "Duration", 1.0, "CoolDown", 2.0)))));

        // A player with no timestamp for the sale gets it at once.
        Assert.Equal("Weekend", SaleManager.Instance.ActiveSale.Key);

        // 1.5 hours in: past the 1 hour run but inside the 2 hour rest that follows it, so no sale
        // is active.
        user.SaleTimestamps["Weekend"] = DateTime.UtcNow.AddHours(-1.5);
        Assert.Null(SaleManager.Instance.ActiveSale);
        // With no sale running, a "None" sale condition holds.
        Assert.True(new SaleCondition("None").IsValid());

        // 3.5 hours in is past the full 3 hour cycle of run plus rest, so the sale starts again.
        user.SaleTimestamps["Weekend"] = DateTime.UtcNow.AddHours(-3.5);
        Assert.NotNull(SaleManager.Instance.ActiveSale);
        // Restarting writes a fresh timestamp, which must be within a minute of now.
        Assert.True(DateTime.UtcNow - user.SaleTimestamps["Weekend"] < TimeSpan.FromMinutes(1));
    }

    /// <summary>
    /// Stage 1 has one mission: win 1000 credits from bonus rounds on "Reel" within 3 spins, for a
    /// 500 credit reward. Stage 2 asks for 10 Gem symbols collected on the same machine.
    /// </summary>
    static Dictionary<string, object> Campaign()
    {
        return D("Campaign", D("Stages", L(
            D("ID", 1L, "Rewards", L(D("Name", "Credits", "Count", 500L)),
                "Missions", L(D("Key", "bonusWins", "Type", "WinCredits", "During", "Bonus", "Machine", "Reel", "Goal", 1000L, "SpinLimit", 3L))),
            D("ID", 2L, "Missions", L(D("Key", "gems", "Type", "CollectSymbols", "Symbol", "Gem", "Machine", "Reel", "Goal", 10L))))));
    }

    [Fact]
    public void MissionCountsBonusWinsOnItsMachineAndItsCompletionFinishesTheStage()
    {
        User user = NewPlayer(Campaign());
        Mission mission = StageManager.Instance.GetActiveStage().GetEligibleMissions()[0];

        MissionManager.Instance.StartMission(mission);
        // A bet on the mission's machine comes before the bonus results, as it does when a machine
        // spins.
        MissionManager.Instance.OnBet(100, "Reel", false, false);
        MissionManager.Instance.OnBonusResult(600, "Reel");
        // A bonus on another machine is ignored, so progress stays at 600 rather than 1200.
        MissionManager.Instance.OnBonusResult(600, "Other");
        Assert.Equal(600, MissionManager.Instance.GetMissionData(user, mission).Progress);
        Assert.False(MissionManager.Instance.IsReadyToComplete(user, mission));

        // 600 + 400 reaches the goal of 1000 exactly, which is enough to complete.
        MissionManager.Instance.OnBonusResult(400, "Reel");
        Assert.True(MissionManager.Instance.IsReadyToComplete(user, mission));
        MissionManager.Instance.CompleteActiveMission();

        Assert.Null(MissionManager.Instance.ActiveMission);
        Assert.True(MissionManager.Instance.IsCompleted(user, mission));
        // The stage's reward of 500 credits is paid on completion.
        Assert.Equal(500, user.Credits);
        // Stage 1's only mission is done, so the active stage moves on to stage 2.
        Assert.Equal(2, StageManager.Instance.GetActiveStage().ID);
        Assert.True(new PlayerStageCondition(2, 2).IsValid());
    }

    [Fact]
    public void MissionFailsWhenItsSpinsRunOutShortOfTheGoal()
    {
        User user = NewPlayer(Campaign());
        Mission mission = StageManager.Instance.GetActiveStage().GetEligibleMissions()[0];
        MissionManager.Instance.StartMission(mission);

        // Three bets on "Reel" use up the mission's SpinLimit of 3 with no bonus progress, yet the
        // mission has not failed yet.
        MissionManager.Instance.OnBet(100, "Reel", false, false);
        MissionManager.Instance.OnBet(100, "Reel", true, false);
        MissionManager.Instance.OnBet(100, "Reel", false, false);
        Assert.False(MissionManager.Instance.IsFailed(user, mission));

        // The fourth bet is what fails it, and SpinsCompleted stays at the limit of 3.
        MissionManager.Instance.OnBet(100, "Reel", false, false);
        Assert.True(MissionManager.Instance.IsFailed(user, mission));
        Assert.Equal(3, MissionManager.Instance.GetMissionData(user, mission).SpinsCompleted);
    }

    [Fact]
    public void MachineEventCollectsOnQualifyingBetsAndItsRaffleOpensAndPays()
    {
        // A DropChance of 1.0 makes every qualifying spin drop a gift, and MinBet 100 decides
        // which spins qualify. The raffle opens at 2 gifts, and WinChance 0.0 leaves its one
        // prize, weight 1 and multiplier 10, as the outcome.
        User user = NewPlayer(D("MachineEvents", D("Events", L(D("Name", "Gifts", "Machines", L("Reel"), "Resource", "Gifts",
            "DropChance", 1.0, "MinBet", 100L,
            "Raffle", D("TriggerCount", 2L, "WinChance", 0.0, "Prizes", L(D("Weight", 1L, "Multiplier", 10L))))))));

        // A bet of 50 is under MinBet, so the following win drops nothing.
        MachineEventManager.Instance.AttemptBet("Reel", 50);
        MachineEventManager.Instance.SpinWin("Reel", null);
        Assert.Equal(0, user.GetResource("Gifts").Count);

        MachineEventManager.Instance.AttemptBet("Reel", 100);
        MachineEventManager.Instance.SpinWin("Reel", null);
        Assert.Equal(1, user.GetResource("Gifts").Count);
        // One gift is short of the TriggerCount of 2, so no raffle starts.
        Assert.False(MachineEventManager.Instance.TriggerBonusAttempt("Reel"));

        // With no new bet, this win still counts against the last bet of 100.
        MachineEventManager.Instance.SpinWin("Reel", null);
        // The second gift opens the raffle. It spends both gifts and pays 1000 credits, the
        // prize's multiplier 10 on the 100 bet.
        Assert.True(MachineEventManager.Instance.TriggerBonusAttempt("Reel"));
        Assert.Equal(0, user.GetResource("Gifts").Count);
        Assert.Equal(1000, user.Credits);
    }

    [Fact]
    public void HotSeatPaysAMultipleOfAWinThenWaitsOutItsCooldown()
    {
        // A Chance of 1.0 makes every win a hot seat win, paid twice over, with a cooldown of 60
        // after each payout.
        User user = NewPlayer(D("HotSeatConfig", D("Chance", 1.0, "WinMultiplier", 2L, "Cooldown", 60L)));

        try
        {
            // A win of 0 pays nothing and does not start the cooldown, since the next call still
            // pays.
            Assert.Equal(0, HotSeatManager.Instance.CheckHotSeat("Reel", 0, null));
            // 500 × 2 = 1000, which is returned and added to the user's credits.
            Assert.Equal(1000, HotSeatManager.Instance.CheckHotSeat("Reel", 500, null));
            Assert.Equal(1000, user.Credits);
            // Inside the cooldown, the same win pays 0.
            Assert.Equal(0, HotSeatManager.Instance.CheckHotSeat("Reel", 500, null));
        }
        finally
        {
            // The manager is a singleton, so it is turned off here even when an assert throws;
            // otherwise later facts would get hot seat payouts.
            HotSeatManager.Instance.ParseConfig(D("Enabled", false));
        }
    }
}
