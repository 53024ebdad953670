/*
 * Tests that set up the game's UI framework, start-up pipeline and Util rules straight from engine
 * objects, without starting the game. DialogQueueTests builds a UILogic by hand and advances
 * frames one at a time to watch what DialogManager shows and queues. InitPipelineTests times
 * dependent steps in game time. UtilRuleTests uses a minimal remote config and a one-symbol
 * machine to check bet scales and credit and pay texts. Every class belongs to the "Engine"
 * collection, because all of them reset and share the same engine scene and singletons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Engine;
using GameServer;
using UnityEngine;
using Xunit;

// Tests that run the game in this process share the engine stand-in's scene and the game's singletons:
// they are one collection, run one at a time; the sessions of a game in a process of its own run beside it.
[CollectionDefinition("Engine")]
public class EngineCollection
{
}

/// <summary>
/// Dialogs as UILogic shows them: made from their prefabs, shown one at a time in the order queued,
/// modal ones behind the modal background and the others behind the hidden one.
/// </summary>
[Collection("Engine")]
public class DialogQueueTests : IDisposable
{
    // The server goes with each test, so that a game started next signs in to its own.
    public void Dispose() => GameServerHost.Stop();

    /// <summary>
    /// Wires up by hand every reference a UILogic needs for dialogs, with a fresh data folder and a
    /// new user, and returns it after one frame.
    /// </summary>
    static UILogic NewUI()
    {
        EngineHost.Reset();
        EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "dialog-tests-" + Guid.NewGuid().ToString("N"));
        // Starts a local game server and passes its URL to the game through the environment; the
        // class's Dispose stops it again.
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", GameServerHost.Start());
        UserManager.Instance.User = new User();
        // The objects are named so that the dialog paths match those the game uses under
        // PersistedElements.
        UILogic ui = new GameObject("PersistedElements").AddComponent<UILogic>();
        ui.Camera = new GameObject("UICamera").AddComponent<Camera>();
        ui.FlipCamera = new GameObject("FlipCamera").AddComponent<Camera>();
        ui.ModalBG = new GameObject("ModalBG");
        ui.ModalBG.AddComponent<tk2dSprite>();
        ui.HiddenModalBG = new GameObject("HiddenModalBG");
        ui.HiddenModalBG.AddComponent<tk2dUIItem>();
        ui.ModalPrefab = new GameObject("ModalPrefab");
        ui.DialogLayer = new GameObject("Dialogs");
        ui.SlotUI = new GameObject[0];
        // BigWin and RateAppFlow are copied from their resources, since UILogic uses them as live
        // objects.
        ui.BigWin = UnityEngine.Object.Instantiate(Resources.Load<BigWin>("BigWin"));
        ui.RateAppFlow = UnityEngine.Object.Instantiate(Resources.Load<RateAppFlow>("RateAppFlow"));
        // One frame lets the new components run their start-up before any dialog is shown.
        EngineHost.Frame();
        return ui;
    }

    [Fact]
    public void DialogsShowOneAtATimeInTheOrderQueued()
    {
        UILogic ui = NewUI();
        GenericDialog first = ui.ShowGenericDialog("First", "one");
        GenericDialog second = ui.ShowGenericDialog("Second", "two");
        GenericDialog third = ui.ShowGenericDialog("Third", "three");
        // Shown dialogs are queued; only this frame opens the first of them.
        EngineHost.Frame();

        Assert.Equal(new DialogView[] { first }, ui.DialogManager.GetCurrentDialogs());
        Assert.Equal(new DialogView[] { second, third }, ui.DialogManager.GetQueuedDialogs());
        // Queued dialogs exist but stay inactive until their turn.
        Assert.False(second.gameObject.activeSelf);

        // Closing the current dialog lets the next in order show on the next frame.
        first.ActionButton.SimulateClick();
        EngineHost.Frame();
        Assert.Equal(new DialogView[] { second }, ui.DialogManager.GetCurrentDialogs());
        Assert.True(second.gameObject.activeSelf);

        second.ActionButton.SimulateClick();
        EngineHost.Frame();
        Assert.Equal(new DialogView[] { third }, ui.DialogManager.GetCurrentDialogs());
        Assert.Empty(ui.DialogManager.GetQueuedDialogs());
    }

    [Fact]
    public void AModalDialogSitsBehindTheModalBackgroundAndTheMenuBehindTheHiddenOne()
    {
        UILogic ui = NewUI();
        // The menu's experiment variant 1 is forced on, the one this test expects to sit behind
        // the hidden background.
        UserManager.Instance.SetExperimentOverrideAdmin("MenuDialogV2", 1);

        MenuDialog menu = ui.OpenMenu();
        Assert.True(ui.HiddenModalBG.activeSelf);
        Assert.False(ui.ModalPrefab.activeSelf);

        // The menu gives way to any dialog queued after it, which shows at once.
        GenericDialog dialog = ui.ShowGenericDialog("Title", "text");
        EngineHost.Frame();
        // Unity's == reports a destroyed object as null, so this checks that the menu was
        // destroyed.
        Assert.True(menu == null);
        Assert.Equal(new DialogView[] { dialog }, ui.DialogManager.GetCurrentDialogs());
        Assert.True(ui.ModalPrefab.activeSelf);
        Assert.False(ui.HiddenModalBG.activeSelf);

        dialog.ActionButton.SimulateClick();
        // Closing works at once, with no frame: the modal background goes and nothing is current.
        Assert.False(ui.ModalPrefab.activeSelf);
        Assert.Empty(ui.DialogManager.GetCurrentDialogs());
    }

    [Fact]
    public void ADialogCreatedAndQueuedOpensOnceItsCallerHasSetItUp()
    {
        UILogic ui = NewUI();
        // The dialog is queued before its handler is attached; opening waits for the next frame,
        // so the caller can still set it up.
        GenericDialog dialog = ui.DialogManager.CreateAndQueueDialog<GenericDialog>("GenericDialog");
        // Set up after the call, as the challenge dialogs' callers set their challenge.
        bool opened = false;
        dialog.OnDialogOpen += () => opened = true;
        EngineHost.Frame();

        Assert.True(opened);
        Assert.Equal(new DialogView[] { dialog }, ui.DialogManager.GetCurrentDialogs());
    }

    [Fact]
    public void ADialogThatHidesItselfForAnotherLetsThatOneShowAndShowsAgainWhenItCloses()
    {
        UILogic ui = NewUI();
        GenericDialog first = ui.ShowGenericDialog("First", "one");
        EngineHost.Frame();
        // As VIPEducationDialog's info button does: the other queued, then this one hidden.
        GenericDialog second = ui.DialogManager.CreateDialog<GenericDialog>("GenericDialog");
        second.Init("Second", "two", null);
        ui.DialogManager.Queue(second);
        first.gameObject.SetActive(false);
        // Reactivating the hidden dialog is left to the second's close handler.
        second.OnDialogClosed += () => first.gameObject.SetActive(true);
        EngineHost.Frame();
        Assert.True(second.gameObject.activeSelf);

        second.Close();
        EngineHost.Frame();
        Assert.True(first.gameObject.activeSelf);
        // Once the second closes, the first is the only current dialog again.
        Assert.Equal(new DialogView[] { first }, ui.DialogManager.GetCurrentDialogs());
    }
}

/// <summary>
/// The start-up pipeline as PreLobbyLogic builds it: a step starts once every step it depends on is
/// done, and each completion is reported with the count done.
/// </summary>
[Collection("Engine")]
public class InitPipelineTests
{
    class TimedStep : IInitStep
    {
        readonly string name;
        readonly float seconds;
        readonly List<string> log;

        public TimedStep(string name, float seconds, List<string> log)
        {
            this.name = name;
            this.seconds = seconds;
            this.log = log;
        }

        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// A coroutine that logs its start, waits the given game seconds and logs its end, so the
        /// log shows overlap and order.
        /// </summary>
        public System.Collections.IEnumerator Execute()
        {
            log.Add("start " + name);
            yield return new WaitForSeconds(seconds);
            log.Add("end " + name);
        }
    }

    [Fact]
    public void StepsRunOnceTheirDependenciesAreDone()
    {
        EngineHost.Reset();
        var log = new List<string>();
        var reports = new List<PipelineStatusArgs>();
        IInitStep config = new TimedStep("config", 1f, log);
        IInitStep user = new TimedStep("user", 0.5f, log);
        IInitStep talvirio = new TimedStep("talvirio", 0.2f, log);
        IInitStep finalize = InitLambda.Action("finalize", () => log.Add("finalize"));
        InitPipeline pipeline = InitPipeline.Create(graph =>
        {
            graph.AddItem(config);
            graph.AddItem(user).DependsOn(config);
            graph.AddItem(talvirio);
            graph.AddItem(finalize).DependsOn(user, talvirio);
        });
        pipeline.OnStepCompleted += (sender, e) => reports.Add(e);

        pipeline.Run();
        // Three game seconds cover the longest chain: config 1 second, user 0.5, then finalize.
        EngineHost.RunFor(3f);

        // Config and talvirio start together. Talvirio ends at 0.2 and config at 1.0, when user
        // starts, ending at 1.5, and finalize waits for both user and talvirio.
        Assert.Equal(new[] { "start config", "start talvirio", "end talvirio", "end config", "start user", "end user", "finalize" }, log);
        Assert.Equal(new[] { "talvirio", "config", "user", "finalize" }, reports.ConvertAll(r => r.CompletedStepName));
        // The count done rises by one with each completion, out of four steps.
        Assert.Equal(new[] { 1, 2, 3, 4 }, reports.ConvertAll(r => r.CompletedSteps));
        Assert.All(reports, r => Assert.Equal(4, r.TotalSteps));
    }
}

/// <summary>
/// Util's bet ladders and credit texts, as the game's machines, help and purchase buttons use them.
/// </summary>
[Collection("Engine")]
public class UtilRuleTests
{
    /// <summary>
    /// Takes bet and minimum-level pairs, so Ladder("Reel", 400, 3, 200, 4) has bets 400 from level
    /// 3 and 200 from level 4; the length must be even.
    /// </summary>
    static Dictionary<string, object> Ladder(string name, params long[] betsAndLevels)
    {
        var bets = new List<object>();
        for (int i = 0; i < betsAndLevels.Length; i += 2)
        {
            bets.Add(new Dictionary<string, object> { { "BetAmount", betsAndLevels[i] }, { "MinLevel", betsAndLevels[i + 1] } });
        }
        // The name is wrapped in a list, as the config gives a ladder's machine names.
        return new Dictionary<string, object> { { "Name", new List<object> { name } }, { "Bets", bets } };
    }

    static SlotConfig Machine(string name)
    {
        // A one-reel, one-symbol machine whose payouts, 12.3456 for one and 250 for three, test
        // the pay texts.
        return new SlotConfig(Encoding.UTF8.GetBytes(@"{ ""Name"": """ + name + @""", ""VisibleSymbolsPerReel"": 1,
            ""Symbols"": [ { ""Name"": ""A"" } ], ""Layout"": [ [""A""] ], ""Paylines"": [ [0] ],
            ""Payouts"": [ { ""Symbols"": [""A""], ""Count"": 1, ""Amount"": 12.3456 }, { ""Symbols"": [""A""], ""Count"": 3, ""Amount"": 250 } ] }"));
    }

    static User PlayerAtLevel3(double bet)
    {
        EngineHost.Reset();
        EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "util-tests-" + Guid.NewGuid().ToString("N"));
        // Three levels: level 2 needs 100 experience and level 3 needs 200.
        GameConfig.Instance.LevelVariants = new ConfigVariants<List<Level>>
        {
            Variants = { new List<Level> { new Level { LevelNum = 1 }, new Level { LevelNum = 2, RequiredExp = 100 }, new Level { LevelNum = 3, RequiredExp = 200 } } }
        };
        UserManager.Instance.User = new User();
        _ = UnityRunner.Instance;
        EngineHost.RunFor(0.2f);
        new RemoteConfig().PopulateConfigData(1, new Dictionary<string, object>
        {
            { "MachineBets", new List<object> { new Dictionary<string, object>
                {
                    { "Cohort", "Default" },
                    { "Bets", new List<object> { Ladder("Default", 50, 5, 100, 0, 250, 2), Ladder("Reel", 400, 3, 200, 4) } }
                } } }
        });
        User user = UserManager.Instance.User;
        // With 250 experience, UpdateLevel puts the player at level 3.
        user.Exp = 250;
        user.UpdateLevel();
        user.SetBet(bet);
        return user;
    }

    [Fact]
    public void TheBetScaleCountsInTheLowestBetOpenAtTheLevelOfTheMachinesLadder()
    {
        PlayerAtLevel3(800);

        // Reel: 400 is open at level 3, 200 only at 4. Other machines take the Default ladder, where
        // 50 waits for level 5, so 100 is the lowest.
        Assert.Equal(2, SlotLogic.GetBetScale(Machine("Reel")));
        // Bet 800 over the lowest open bet: Reel gives 800 / 400 = 2, and the Default ladder gives
        // 800 / 100 = 8.
        Assert.Equal(8, SlotLogic.GetBetScale(Machine("Orchard")));
    }

    [Fact]
    public void AMachinesOwnBetsReplaceItsConfigLadder()
    {
        PlayerAtLevel3(800);
        SlotConfig machine = Machine("Reel");

        // Replaces the Reel ladder for this machine only: 160 is open at any level, 80 only from
        // level 9.
        machine.OverrideBets(new List<Bet> { new Bet { BetAmount = 160, MinLevel = 0 }, new Bet { BetAmount = 80, MinLevel = 9 } });

        // 800 / 160 = 5, since 80 is closed at level 3.
        Assert.Equal(5, SlotLogic.GetBetScale(machine));
    }

    [Fact]
    public void CreditsShowThousandsSeparatorsAndOnlyTheDecimalsTheyHave()
    {
        EngineHost.Reset();
        PurchaseButton button = new GameObject("Pack").AddComponent<PurchaseButton>();
        button.Bar = new GameObject("Bar").AddComponent<tk2dSlicedSprite>();
        button.Checkbox = new GameObject("Check").AddComponent<tk2dSprite>();
        button.Base = new GameObject("Base").AddComponent<tk2dTextMesh>();
        button.Percentage = new GameObject("Percentage").AddComponent<tk2dTextMesh>();
        button.Final = new GameObject("Final").AddComponent<tk2dTextMesh>();
        button.Cost = new GameObject("Cost").AddComponent<tk2dTextMesh>();

        // Base 1,234,567.5, 20 percent, final 1,500,000 and a cost of 1990 cents.
        button.Setup("gold", 1234567.5f, 20f, 1500000f, 1990f, false);

        Assert.Equal("1,234,567.5", button.Base.text);
        Assert.Equal("20% FREE", button.Percentage.text);
        Assert.Equal("1,500,000", button.Final.text);
        // 1990 cents shows as $19.90 with two decimals, while credits keep only the decimals they
        // have.
        Assert.Equal("$19.90", button.Cost.text);
    }

    [Fact]
    public void HelpPaysCutHiddenDigitsRatherThanRoundingThem()
    {
        EngineHost.Reset();
        SlotConfig machine = Machine("Reel");
        HelpDialog help = new GameObject("Help").AddComponent<HelpDialog>();

        // Pays are shown for a bet of 10: 123.456 shows as 123.45, not 123.46.
        Assert.Equal("1x = 123.45\n3x = 2,500", help.GenerateSymbolText(machine.Symbols[0], machine));
    }
}
