/*
 * Drives the admin overlay in two ways and asserts on the game state that results. Most tests go
 * through a HostSession: they send text commands (press, gtype, click, wait, gui) and read object
 * texts and the object tree. The rest run the game in this process, so they can set remote config,
 * user fields and manager singletons directly. That run is either the full game through GameHost
 * (InGame) or a bare player plus AdminRunner on EngineHost (AdminOnly). Every page is reached by
 * pressing the launcher and then the page's button, and every command must get an empty reply.
 * Singletons and scheduled notifications are put back in finally blocks so one test's state does
 * not reach the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Engine;
using GameServer;
using UnityEngine;
using Xunit;
using static ConfigData;

// The admin / QA overlay and its pages, as a QA user drives them: the launcher and the pages'
// buttons and text fields (the host's gui, press and gtype).
[Collection("Engine")]
public class AdminPageTests
{
    /// <summary>
    /// Verbatim, so each backslash-n pair stays two characters. The gui output shows the button's
    /// line breaks that way, as the first test asserts, and Tap turns them into real newlines
    /// before clicking through EngineHost.
    /// </summary>
    const string Launcher = @"A\nD\nM\nI\nN";
    /// <summary>
    /// The lobby card whose click takes the player into the machine; InMachine and the ads and
    /// scratcher tests enter through it.
    /// </summary>
    const string Card = "Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/SingleCardPrefab(Clone)#1";
    /// <summary>
    /// Prefix for the machine's own UI; tests append SpinButton, WinDisplay or CreditDisplay to
    /// reach single controls.
    /// </summary>
    const string MachineUI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)";

    /// <summary>Presses the GUI button; fails where the last frame drew none.</summary>
    internal static void Press(HostSession game, string label) => Assert.Equal("", game.Do("press " + label));

    /// <summary>
    /// Same empty-reply rule as Press. The field is the first word after gtype; the tests name a
    /// box by the text it holds now, so an empty box leaves two spaces, as in "gtype  3".
    /// </summary>
    internal static void Type(HostSession game, string field, string text) => Assert.Equal("", game.Do("gtype " + field + " " + text));

    /// <summary>Opens the page from the launcher.</summary>
    internal static void Open(HostSession game, string page)
    {
        // The launcher must come first: a page's button is pressed only if the last frame drew it,
        // and only the admin home draws the page buttons.
        Press(game, Launcher);
        Press(game, page);
    }

    /// <summary>A player past the day's bonus at Orchard.</summary>
    static HostSession InMachine()
    {
        HostSession game = HostSession.PlayerPastDailyBonus();
        game.Click(Card);
        // Lets the machine load, so that MachineUI's children exist before the caller clicks
        // SpinButton or reads a display.
        game.Wait(10);
        return game;
    }

    [Fact]
    public void TheLauncherOpensTheAdminPagesWhichGoBackHomeAndClose()
    {
        using HostSession game = new HostSession();
        game.Wait(15);
        // Before the launcher is pressed, the only control drawn is its stacked-letter button;
        // Trim drops the trailing line break of the gui reply.
        Assert.Equal("Button \"A\\nD\\nM\\nI\\nN\"", game.Do("gui").Trim());

        Press(game, Launcher);
        string home = game.Do("gui");
        Assert.Contains("Box \"Admin Page  v1.48.8\"", home);
        foreach (string page in new[] { "Player Data", "Gameplay", "Ads", "Incentives", "Misc", "View Logs", "Scratchers", "Video Recording", "Sales", "Advent Calendar", "Missions" })
        {
            Assert.Contains("Button \"" + page + "\"", home);
        }
        Press(game, "Gameplay");
        Assert.StartsWith("Box \"Gameplay\"", game.Do("gui"));
        Press(game, "Back");
        Assert.StartsWith("Box \"Admin Page", game.Do("gui"));
        // X closes the whole overlay, leaving only the launcher as at the start.
        Press(game, "X");
        Assert.Equal("Button \"A\\nD\\nM\\nI\\nN\"", game.Do("gui").Trim());
    }

    [Fact]
    public void PlayerDataAddsTheTypedCreditsAndSetsTheTypedLevel()
    {
        using HostSession game = new HostSession();
        game.Wait(15);
        Open(game, "Player Data");
        // Puts 250000 in the box that shows 100000. Set Credits adds it to the starting 20,000, so
        // the lobby shows 20,000 + 250,000 = 270,000.
        Type(game, "100000", "250000");
        Press(game, "Set Credits");
        Type(game, "20", "5");
        // A typed level of 5 is expected to show as "Level 4" in the lobby.
        Press(game, "Set User Level");
        Press(game, "X");
        game.Wait(10);

        Assert.Equal("270,000", game.Text("Lobby/CreditView/CreditText"));
        Assert.Equal("Level 4", game.Text("Lobby/LevelView/LevelText"));
    }

    [Fact]
    public void GameplayOverwritesTheSeedAndForcesFreeSpins()
    {
        using HostSession game = InMachine();
        // Past the first-time experience's balance (25,000), whose scripted wins outrank the seed.
        Open(game, "Player Data");
        Type(game, "100000", "5000");
        Press(game, "Set Credits");
        Press(game, "X");
        Open(game, "Gameplay");
        // The Gameplay page lists the current machine's payouts; its \r\n appears escaped in the
        // gui reply.
        Assert.Contains("Orchard\\r\\nPayouts:", game.Do("gui"));
        // The game's QA seed: four cherries from the left on the middle line.
        Type(game, "0", "5");
        Press(game, "Overwrite Seed");
        Press(game, "X");
        game.Click(MachineUI + "/SpinButton");
        game.Wait(10);
        // The seeded spin must pay exactly 50.
        Assert.Equal("50", game.Text(MachineUI + "/WinDisplay"));

        Open(game, "Gameplay");
        // The label shows the toggle's current state, so pressing "(Off)" turns forced free spins
        // on for the next spin.
        Press(game, "Free Spins (Off)");
        game.Click(MachineUI + "/SpinButton");
        game.Wait(10);
        Assert.True(game.Tree().ContainsKey("Orchard/FreeSpinReels"));
    }

    [Fact]
    public void VideoRecordingHidesAndShowsTheMachineUIAndOpensTheSymbolPicker()
    {
        using HostSession game = InMachine();
        Open(game, "Video Recording");
        Press(game, "Show UI");
        Press(game, "Hide UI");
        // After Hide UI, no object under MachineUI may remain in the tree.
        Assert.DoesNotContain(game.Tree().Keys, k => k.StartsWith(MachineUI));

        Press(game, "Show UI");
        // The override must be enabled before its symbol picker is opened.
        Press(game, "[Enable Override Spin Results]");
        Press(game, "Select Symbols to Override Spin Results");
        Assert.StartsWith("Box \"Pick Symbols\"", game.Do("gui"));
        // Opening the picker must not have spent anything: the balance stays at the 25,000 the
        // player enters with.
        Assert.Equal("25,000", game.Text(MachineUI + "/CreditDisplay"));
    }

    [Fact]
    public void AdsShowsARewardedVideoWhoseCreditsThePlayerCollects()
    {
        // A player a spin short of level 2, where the next tap of spin shows the first-time
        // experience's last dialog; ads are shown after it.
        using HostSession game = HostSession.PlayerPastDailyBonus();
        Open(game, "Player Data");
        // Sets the level so that only a few spins remain before the Bet_Level_Up dialog.
        Type(game, "20", "2");
        Press(game, "Set User Level");
        Press(game, "X");
        game.Click(Card);
        game.Wait(10);
        // Spins at most ten times, stopping as soon as the level-up dialog exists. An email
        // request is declined before each spin so that it cannot block the spin button.
        for (int i = 0; i < 10 && !game.Tree().ContainsKey("PersistedElements/Dialogs/Bet_Level_Up"); i++)
        {
            game.DeclineEmailRequest();
            game.Click(MachineUI + "/SpinButton");
            game.Wait(10);
        }
        game.Click("PersistedElements/Dialogs/Bet_Level_Up/OKButton");
        // NumberStyles.Number accepts the display's group separators, as in "25,000".
        double credits = double.Parse(game.Text(MachineUI + "/CreditDisplay"), System.Globalization.NumberStyles.Number);
        Open(game, "Ads");
        Press(game, "Load Rewarded Ad1");
        Press(game, "Show Credits Rewarded Ad1");
        Press(game, "X");
        game.Wait(1);
        Assert.Equal("You have recieved 1000 credits!", game.Text("PersistedElements/Dialogs/GenericDialog/BodyText"));

        game.Click("PersistedElements/Dialogs/GenericDialog/ActionButton");
        game.Wait(5);
        // The reward adds exactly 1000 to the balance read before the ad. It is formatted with
        // "#,0" to match the display.
        Assert.Equal((credits + 1000).ToString("#,0"), game.Text(MachineUI + "/CreditDisplay"));
    }

    /// <summary>
    /// The game in this process, in the lobby, for what a test's own call must set (what the remote
    /// config sends); run takes the host's commands, which must print nothing.
    /// </summary>
    static void InGame(Action<Action<string>> run)
    {
        // Collects everything the host prints. It is never cleared, so once any command prints
        // text, the assert fails on that command and on all later ones.
        StringWriter screen = new StringWriter();
        // Captured before GameHost.Start so that EndInProcess is handed the writer that was
        // current before the game started.
        TextWriter console = Console.Out;
        // Each run gets a new temporary data folder, so no saves carry over from another test.
        GameHost.Start(Path.Combine(Path.GetTempPath(), "game-admin-" + Guid.NewGuid().ToString("N")));
        try
        {
            // Brings the game to the lobby before the test's own commands run.
            GameHost.Execute("wait 15", screen);
            run(command =>
            {
                GameHost.Execute(command, screen);
                Assert.Equal("", screen.ToString());
            });
        }
        finally
        {
            HostSession.EndInProcess(console);
        }
    }

    /// <summary>
    /// Joins the text of every control of that kind drawn in the last frame, one per line. Tests
    /// compare TextArea content through it.
    /// </summary>
    static string Shown(string kind) => string.Join("\n", EngineHost.GuiControls.Where(c => c.kind == kind).Select(c => c.text));

    /// <summary>
    /// True where any tk2dTextMesh in the scene shows exactly this text.
    /// </summary>
    static bool Showing(string text) => UnityEngine.Object.FindObjectsOfType<tk2dTextMesh>().Any(t => t.text == text);

    /// <summary>
    /// The shipped remote config with these sections, as a newer revision from the server comes: kept
    /// on disk (a lobby reload applies it again) and applied.
    /// </summary>
    static void NewRevision(Dictionary<string, object> sections)
    {
        // Starts from the shipped config, so every section not given here keeps its shipped value.
        Dictionary<string, object> config = Util.LoadDeserializedConfigObjectFromApp("Config");
        foreach (KeyValuePair<string, object> section in sections)
        {
            // Replaces a whole top-level section; nothing inside it is merged with the shipped
            // one.
            config[section.Key] = section.Value;
        }
        // Saved as revision 2 so that a lobby reload, such as Skip to Stage, applies it again.
        // PopulateConfigData then applies the same revision now.
        new ConfigCache("app").Save(2, config);
        new RemoteConfig().PopulateConfigData(2, config);
    }

    [Fact]
    public void IncentivesShiftsEveryPendingIncentiveAnHourEarlier()
    {
        using HostSession game = new HostSession();
        game.Wait(15);
        Open(game, "Incentives");
        List<DateTime> before = Targets(game.Do("gui"));
        Press(game, "Shift all incentives by 1 hour");

        List<DateTime> after = Targets(game.Do("gui"));
        // The first incentive must move exactly one hour earlier.
        Assert.Equal(before[0] - TimeSpan.FromHours(1), after[0]);
        // Every one moves (one due within the hour comes in a few seconds), the event's start too.
        Assert.Equal(before.Count, after.Count);
        // Before and after pair by position, so the gui must list the incentives in the same order
        // both times.
        Assert.All(before.Zip(after), t => Assert.NotEqual(t.First, t.Second));
    }

    static List<DateTime> Targets(string gui)
    {
        // Captures, without being greedy, the text between " Target: " and " Expire" and parses it
        // in the invariant culture. The result keeps the order of the gui text.
        return Regex.Matches(gui, " Target: (.*?) Expire").Select(m => DateTime.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToList();
    }

    [Fact]
    public void SalesAndPromotionEventsShowWhatRunsAndTheCalendarTakesTheChosenDate()
    {
        InGame(Do =>
        {
            try
            {
                // The lobby put up the sale's dialog as it opened.
                Do("press " + Launcher);
                Do("press Sales");
                // The lobby dialog's cooldown is 30 minutes and was started as the lobby opened. A
                // few seconds have passed since, so the remaining time is expected to read 29
                // minutes.
                Assert.Equal("Active Sale: Weekend\nDialog Cooldown: 00:30:00\nDialog Cooldown Remaining: 29 minutes", Shown("TextArea"));
                Do("press Expire Cooldown");
                Assert.EndsWith("Remaining: None", Shown("TextArea"));

                // The queue's first event runs for two days; the next starts a day after it ends.
                Do("press Back");
                Do("press Promotion Events");
                Do("press See Scheduled Events");
                // Group 1 and group 2 are the running event's start and end; group 3 is the next
                // event's start. The header line is expected twice, as the page prints it.
                Match events = Regex.Match(Shown("TextArea"),
                    "^Active Events:\nActive Events:\nName: HiLoDoubleXP \\| Scheduled Start Date: (.*) \\| Scheduled End Date: (.*)\n"
                    + "Scheduled Events:\nName: MegaWheelDoubleXP \\| Scheduled Start Date: (.*) \\| Scheduled End Date: .*\n$");
                Assert.True(events.Success, Shown("TextArea"));
                // Skip(1) drops group 0, the whole match, leaving the three dates in order.
                DateTime[] dates = events.Groups.Values.Skip(1).Select(g => DateTime.Parse(g.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                // Running event: its start plus 48 hours is its end.
                Assert.Equal(TimeSpan.FromHours(48), dates[1] - dates[0]);
                // Next event: its start comes 24 hours after the running event's end.
                Assert.Equal(TimeSpan.FromHours(24), dates[2] - dates[1]);

                Do("press Back");
                Do("press Advent Calendar");
                Do("press +");
                Do("press SetDate");
                // One press of + moves the chosen date a day past DateTime.MinValue, and SetDate
                // stores that date as the override.
                Assert.Equal(DateTime.MinValue.AddDays(1), AdventCalendarManager.Instance.OverrideDate);
            }
            finally
            {
                // Turns the override off again; the manager is a singleton, so it would otherwise
                // keep the chosen date.
                AdventCalendarManager.Instance.UsingAminOverrideTime = false;
            }
        });
    }

    [Fact]
    public void LogsListWhatTheMiscPageDidAndShowAnEntrysTrace()
    {
        using HostSession game = new HostSession();
        game.Wait(15);
        Open(game, "Misc");
        // Logs an exception whose entry, "Exception: Test Exception", is pressed later.
        Press(game, "Throw Exception");
        Type(game, "ABC123", "WELCOME");
        Press(game, "Claim Promo Code");
        // Gives the promo claim time to log its result before the logs are viewed.
        game.Wait(2);
        Press(game, "Back");
        Press(game, "View Logs");
        // Info logs are hidden until this toggle is pressed; without it, the promo entry would not
        // be listed.
        Press(game, "Logs (Off)");
        // Pressing an entry shows its stack trace in a TextArea.
        Press(game, "Exception: Test Exception");
        string logs = game.Do("gui");

        Assert.Contains("Button \"Promo Code: Redeem WELCOME for Credits\"", logs);
        Assert.Contains("TextArea \"   at AdminMiscPage", logs);
    }

    [Fact]
    public void ScratchersGrantsAndOpensACardAndMissionsSkipsToTheTypedStage()
    {
        InGame(Do =>
        {
            // The scratcher has a single prize of weight 1, so every card opened pays 5000
            // credits. The three stages have no missions.
            NewRevision(D("PurchaseConfig", D("BaseCreditsPerDollar", 10000L, "RoundCreditsFactor", 1000L, "MainPage", L()),
                "ScratcherConfig", D("Scratchers", L(D("Key", "CandyCane", "Prizes", L(D("Weight", 1L, "Name", "Credits", "Count", 5000L))))),
                "Campaign", D("Stages", L(D("ID", 1L, "Missions", L()), D("ID", 2L, "Missions", L()), D("ID", 3L, "Missions", L())))));
            try
            {
                Do("click " + Card);
                Do("wait 10");
                User user = UserManager.Instance.User;
                double credits = user.Credits;
                Do("press " + Launcher);
                Do("press Scratchers");
                // The page closes after a grant, so the launcher and the page are opened again
                // before the next one.
                Do("press Grant 3");
                Do("press " + Launcher);
                Do("press Scratchers");
                Do("press Grant 1 & Open");
                Do("wait 1");
                // Four cards were granted and one was opened, leaving 3 + 1 - 1 = 3.
                Assert.Equal(3, user.GetResource("Scratcher_CandyCane").Count);
                Assert.Equal(credits + 5000, user.Credits);
                Assert.True(Showing("5,000 Credits"));

                Do("press " + Launcher);
                Do("press Missions");
                // Types 3 into the empty stage box.
                Do("gtype  3");
                Do("press Skip to Stage (reloads Lobby)");
                Do("wait 10");
                Assert.Equal(3, StageManager.Instance.GetActiveStage().ID);
                // Skip to Stage reloads the lobby; finding LobbyOrthoLogic shows that the reload
                // happened.
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<LobbyOrthoLogic>());
            }
            finally
            {
                // Empties the scratchers and stages so that the singletons hold none of this
                // test's config.
                ScratcherManager.Instance.ParseScratchers(D("Scratchers", L()));
                StageManager.Instance.SetStages(new List<Stage>());
            }
        });
    }

    // The rules the admin pages rest on, in this process.

    /// <summary>
    /// A player with the remote config's sections and the admin overlay on an object of its own,
    /// with no UI (as the pages below need none); run gets the player.
    /// </summary>
    static void AdminOnly(Dictionary<string, object> config, Action<User> run)
    {
        // Each test starts from a reset engine with a new temporary data folder; the finally block
        // resets it again.
        EngineHost.Reset();
        EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "admin-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(EngineHost.PersistentDataPath);
        try
        {
            UserManager.Instance.User = new User();
            // The saves' thread is started on a frame (LocalFilePersistence queues it on UnityRunner).
            _ = UnityRunner.Instance;
            // Runs frames long enough for the save thread queued on UnityRunner to start.
            EngineHost.RunFor(0.2f);
            // Revision 1 carries only the sections the test passes in.
            new RemoteConfig().PopulateConfigData(1, config);
            new GameObject("Admin").AddComponent<AdminRunner>();
            // One frame so the overlay draws its launcher, which the test's first Tap presses.
            EngineHost.Frame();
            run(UserManager.Instance.User);
        }
        finally
        {
            EngineHost.Reset();
        }
    }

    /// <summary>Presses the GUI button (its label as the host takes it) and lets the overlay draw what follows.</summary>
    static void Tap(string label)
    {
        // ClickGui is false where no drawn control has the label, and the label then becomes the
        // failure message.
        Assert.True(EngineHost.ClickGui(label.Replace("\\n", "\n")), label);
        EngineHost.Frame();
        EngineHost.Frame();
    }

    [Fact]
    public void AShiftPullsIncentivesAndTheirNotificationsEarlierButNoSoonerThanFiveSecondsAway()
    {
        AdminOnly(D(), _ =>
        {
            // A new player, whose incentives the incentive manager keeps: these two alone.
            UserManager.Instance.NewUser();
            User user = UserManager.Instance.User;
            // Only the two incentives below remain, so the shift's effect on each can be read
            // exactly.
            user.PendingIncentives.Clear();
            DateTime now = DateTime.UtcNow;
            NotifIncentive far = new NotifIncentive { TargetTime = now.AddHours(3), ExpireTime = now.AddHours(4), Notif = new Notif { TargetTime = now.AddHours(3), ForcedID = 901 } };
            NotifIncentive near = new NotifIncentive { TargetTime = now.AddMinutes(30), ExpireTime = now.AddHours(2), Notif = new Notif { TargetTime = now.AddMinutes(30), ForcedID = 902 } };
            user.PendingIncentives.Add(far);
            user.PendingIncentives.Add(near);
            try
            {
                Tap(Launcher);
                Tap("Incentives");
                Tap("Shift all incentives by 1 hour");

                // Far: a target 3 hours away moves to 2 hours, and its expiry moves from 4 hours
                // to 3.
                Assert.Equal(now.AddHours(2), far.TargetTime);
                Assert.Equal(now.AddHours(3), far.ExpireTime);
                // Far's local notification 901 must be rescheduled to the new target, within two
                // seconds.
                Assert.InRange(ELANManager.Notifications.Single(n => n.Id == 901).DueUtc - now.AddHours(2), TimeSpan.FromSeconds(-2), TimeSpan.FromSeconds(2));
                // Near: 30 minutes minus an hour would lie in the past, so the target stops about
                // five seconds from now.
                Assert.InRange(near.TargetTime - now, TimeSpan.FromSeconds(4), TimeSpan.FromSeconds(6));
                // The expiry keeps its span from the target: 2 hours minus 30 minutes gives 90
                // minutes, measured from the clamped target.
                Assert.Equal(TimeSpan.FromMinutes(90), near.ExpireTime - near.TargetTime);
            }
            finally
            {
                // Cancels both notifications so none stays scheduled after the test.
                ELANManager.CancelLocalNotification(901);
                ELANManager.CancelLocalNotification(902);
            }
        });
    }

    [Fact]
    public void TheLogPageKeepsARepeatedMessageOnceUnlessExpandedAndFiltersErrors()
    {
        AdminOnly(D(), user =>
        {
            // Two identical info messages and one error are logged before the page opens.
            Debug.Log("Spin");
            Debug.Log("Spin");
            Debug.LogError("Lost");
            Tap(Launcher);
            Tap("View Logs");
            // Log entries are the buttons drawn after "Email Unity Logs".
            Func<string[]> logs = () => EngineHost.GuiControls.Where(c => c.kind == "Button").Select(c => c.text).SkipWhile(t => t != "Email Unity Logs").Skip(1).ToArray();
            // Both filters start off, so no entry is listed.
            Assert.Empty(logs());

            Tap("Errors (Off)");
            Assert.Equal(new[] { "Lost" }, logs());
            Tap("Logs (Off)");
            // With collapsing on, the repeated "Spin" is listed once.
            Assert.Equal(new[] { "Spin", "Lost" }, logs());
            // The label shows the current state; pressing "(On)" turns collapsing off, and both
            // "Spin" entries appear.
            Tap("Collapsed Logs (On)");
            Assert.Equal(new[] { "Spin", "Spin", "Lost" }, logs());
        });
    }

    [Fact]
    public void TheSalesPageCountsDownTheLobbyDialogsCooldownAndMovesOnlyOneThatRuns()
    {
        AdminOnly(D("PurchaseConfig", D("BaseCreditsPerDollar", 10000L, "RoundCreditsFactor", 1000L,
            "Sales", L(D("Name", "Weekend", "PercentExtraCredits", 0.5, "Duration", 48.0, "CoolDown", 24.0)))), user =>
        {
            Tap(Launcher);
            Tap("Sales");
            Tap("Advance Cooldown 1hr");
            Tap("Expire Cooldown");
            // Neither button adds a timestamp where none exists.
            Assert.False(user.SaleTimestamps.ContainsKey("Weekend_LobbyDialog"));

            // As the lobby keeps it when it shows the sale's dialog.
            user.SaleTimestamps["Weekend_LobbyDialog"] = DateTime.UtcNow.AddMinutes(-10);
            // One frame to redraw the page with the new timestamp.
            EngineHost.Frame();
            Assert.EndsWith("Remaining: 19 minutes", Shown("TextArea"));
            Tap("Advance Cooldown 1hr");
            Assert.EndsWith("Remaining: None", Shown("TextArea"));

            // A fresh timestamp, so the whole cooldown remains.
            user.SaleTimestamps["Weekend_LobbyDialog"] = DateTime.UtcNow;
            Tap("Expire Cooldown");
            Assert.EndsWith("Remaining: None", Shown("TextArea"));
            // Expire Cooldown puts the timestamp a full cooldown in the past: between 30 and 31
            // minutes ago.
            Assert.InRange(DateTime.UtcNow - user.SaleTimestamps["Weekend_LobbyDialog"], TimeSpan.FromMinutes(30), TimeSpan.FromMinutes(31));
        });
    }

    [Fact]
    public void PlayerDataIgnoresCreditsThatAreNotANumberAndLevelsBelowTwoAndResetsCreditsToZero()
    {
        InGame(Do =>
        {
            User user = UserManager.Instance.User;
            Do("press " + Launcher);
            Do("press Player Data");
            // "many" is not a number, so Set Credits leaves the starting 20,000.
            Do("gtype 100000 many");
            Do("press Set Credits");
            // Level 1 is below two, so Set User Level changes nothing and experience stays 0.
            Do("gtype 20 1");
            Do("press Set User Level");
            Assert.Equal(20000, user.Credits);
            Assert.Equal(0, user.Exp);

            Do("press Reset Credits");
            Assert.Equal(0, user.Credits);
        });
    }

    [Fact]
    public void UnlockingAllMachinesSkipsTheStagesUpToTheLastLockedUnlockStageWithoutTheirRewards()
    {
        InGame(Do =>
        {
            // Stages 2 and 4 unlock machines, and stage 1 rewards 500 credits.
            NewRevision(D("PurchaseConfig", D("BaseCreditsPerDollar", 10000L, "RoundCreditsFactor", 1000L, "MainPage", L()),
                "Campaign", D("Stages", L(D("ID", 1L, "Rewards", L(D("Name", "Credits", "Count", 500L)), "Missions", L()),
                    D("ID", 2L, "Type", "MachineUnlock", "Missions", L()), D("ID", 3L, "Missions", L()),
                    D("ID", 4L, "Type", "MachineUnlock", "Missions", L()), D("ID", 5L, "Missions", L())))));
            try
            {
                User user = UserManager.Instance.User;
                Do("press " + Launcher);
                Do("press Missions");
                // "two" is not a number, so the skip leaves stage 1 active.
                Do("gtype  two");
                Do("press Skip to Stage (reloads Lobby)");
                Assert.Equal(1, StageManager.Instance.GetActiveStage().ID);

                // Moves past stage 4, the last unlock stage, to stage 5.
                Do("press Unlock All Machines (reloads Lobby)");
                Do("wait 10");
                Assert.Equal(5, StageManager.Instance.GetActiveStage().ID);
                // Stage 1's 500 credits are not granted, so the balance stays 20,000.
                Assert.Equal(20000, user.Credits);
            }
            finally
            {
                // Empties the stages so this test's campaign does not stay in the singleton.
                StageManager.Instance.SetStages(new List<Stage>());
            }
        });
    }
}
