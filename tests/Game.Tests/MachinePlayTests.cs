using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Engine;
using GameServer;
using UnityEngine;
using Xunit;

// Machine play, as a player runs it; with each, the rules of the slot library it
// rests on, played through SlotLogic and the game's other callers.
[Collection("Engine")]
public class MachinePlayTests
{
    const string UI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";

    /// <summary>A new player at the machine, opened from its lobby card.</summary>
    static HostSession AtTheMachine(string machine = "Orchard")
    {
        HostSession game = new HostSession();
        game.Wait(15);
        game.Click(HostSession.CardInView(game.Do, machine));
        game.Wait(10);
        return game;
    }

    /// <summary>
    /// The game in this process, at the machine opened from its lobby card; then everything put
    /// back.
    /// </summary>
    static void InProcess(string machine, Action play, Action atLobby = null)
    {
        TextWriter console = Console.Out;
        GameHost.Start(Path.Combine(Path.GetTempPath(), "game-machine-play-" + Guid.NewGuid().ToString("N")));
        try
        {
            Do("wait 15");
            // Before the card's tap: by default, the player past the scripted wins, for the QA seed's spins.
            (atLobby ?? global::InProcess.PastScriptedWins)();
            Do("click " + HostSession.CardInView(global::InProcess.Run, machine));
            Do("wait 10");
            play();
        }
        finally
        {
            SlotLogic.SeedOverwrite = 0;
            HostSession.EndInProcess(console);
        }
    }

    /// <summary>
    /// At the machine Orchard, its spins drawn from the game's QA seed (which only a test's own
    /// call sets).
    /// </summary>
    static void AtTheMachineInProcess(uint seed, Action<SimpleMachineRoot> play)
    {
        InProcess("Orchard", () =>
        {
            SlotLogic.OverwriteSeed(seed);
            play(UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>());
        });
    }

    static void Do(string command) => GameHost.Execute(command, TextWriter.Null);

    /// <summary>Frames until the server's answers bring what is awaited (half a minute at most).</summary>
    static void Until(Func<bool> done) => Assert.True(SpinWait.SpinUntil(() => { Do("wait 0.1"); return done(); }, 30000));

    static string Sprite(string path) => GameObject.Find(path).GetComponent<tk2dBaseSprite>().CurrentSprite.name;

    /// <summary>The path in the tree that ends so (dialogs sit on a layer of their own).</summary>
    static string Find(HostSession game, string end) => game.Tree().Keys.Single(k => k.EndsWith(end));

    static double Number(string text) => double.Parse(text.TrimStart('$'), NumberStyles.Number, CultureInfo.InvariantCulture);

    // Spin and get paid.
    [Fact]
    public void ASpinChargesTheBetAndCreditsTheWinAndTheExperience()
    {
        using HostSession game = AtTheMachine();
        double credits = Number(game.Text(UI + "CreditDisplay"));
        Assert.Equal("$100", game.Text(UI + "BetDisplay"));

        game.Click(UI + "SpinButton");
        // Long enough for a big win's celebration or the free spins a scatter may bring.
        game.Wait(120);

        Dictionary<string, TreeNode> tree = game.Tree();
        Assert.Equal(credits - 100 + Number(tree[UI + "WinDisplay"].Text), Number(tree[UI + "CreditDisplay"].Text));
        Assert.Equal("$100/$5,000", tree[UI + "LevelUI/ExpCount"].Text);
    }

    // A tap during a big win's celebration (15 times the bet) skips it and finishes the roll-up:
    // the credits end on the balance, not where the tap found them.
    [Fact]
    public void ATapThatSkipsABigWinLeavesTheCreditsOnTheBalance()
    {
        AtTheMachineInProcess(749, root =>
        {
            Do("click " + UI + "SpinButton");
            Do("wait 3");
            Do("click " + UI + "SpinButton");
            Do("wait 30");
            Assert.Equal("1,500", GameObject.Find(UI + "WinDisplay").GetComponent<tk2dTextMesh>().text);
            Assert.Equal("31,400", GameObject.Find(UI + "CreditDisplay").GetComponent<tk2dTextMesh>().text);
        });
    }

    // A drop of more than 300,000 gives the meter's roll-up no time: it is set at once.
    [Fact]
    public void TheCreditMeterFollowsADropTooBigToRollUp()
    {
        InProcess("Orchard", () =>
        {
            BaseMachineSpecificUI meter = UnityEngine.Object.FindObjectOfType<UILogic>().CurrentSlotMachineUI;
            meter.UpdateCredits(1000000, true);
            meter.UpdateCredits(600000);
            Do("wait 1");
            Assert.Equal("600,000", GameObject.Find(UI + "CreditDisplay").GetComponent<tk2dTextMesh>().text);
        });
    }

    // The slot library's rules under a paid spin, through SlotLogic as SimpleMachineRoot calls it.
    [Fact]
    public void ASeededSpinChargesTheBetPaysTheLineAWildCompletesAndAScatterOpensTheFreeSpins()
    {
        AtTheMachineInProcess(65, root =>
        {
            User user = UserManager.Instance.User;
            user.Credits = 30000;

            // Seven, Wild, Seven, Seven on the bottom line: four sevens, 4 times the bet.
            Spin spin = root.Logic.Spin().Spin;
            Assert.Equal("Credits:-100", spin.Result.SpinCost.ToString());
            WinningLine line = Assert.Single(spin.Result.Winnings.OfType<WinningLine>());
            Assert.Equal("Seven", line.Payout.Symbol.Name);
            Assert.Equal(new[] { "Seven", "Wild", "Seven", "Seven" }, line.GetWinningPaylineSymbols().Select(s => s.Symbol.Name));
            Assert.Equal(30000 - 100 + 400, user.Credits);

            // Three scatters: five free spins, played on the free-spin machine at a free spin each.
            SlotLogic.OverwriteSeed(25);
            FeatureActionResult result = root.Logic.Spin();
            Assert.Equal(5, user.GetResource("FreeSpin").Count);
            Assert.Equal("Orchard_FreeSpin", result.ChangedMachine.Config.Name);
            double credits = user.Credits;
            spin = root.Logic.Spin().Spin;
            Assert.Equal("FreeSpin:-1", spin.Result.SpinCost.ToString());
            Assert.Equal(4, user.GetResource("FreeSpin").Count);
            Assert.Equal(credits + spin.GetCreditsAwarded(), user.Credits);

            // Back on the main machine a bet above the credits is refused, and a spin forced past
            // that is not charged below zero.
            root.Logic.CurrentMachine = root.Logic.PrimaryMachine;
            user.Credits = 100;
            Assert.True(root.Logic.CanSpin());
            user.Credits = 99;
            Assert.False(root.Logic.CanSpin());
            spin = root.Logic.Spin().Spin;
            Assert.Equal(99 + spin.GetCreditsAwarded(), user.Credits);
        });
    }

    // Change the bet; on WildMultipliers an event adds an ante of a quarter of the bet.
    [Fact]
    public void TheBetStepsUpAndDownTheLaddersOpenAtThePlayersLevel()
    {
        using HostSession game = AtTheMachine("WildMultipliers");
        Assert.False(game.Tree().ContainsKey(UI + "BetSubtractButton"));

        // At level 1 the ladder holds 100 and 200: the top hides the + button.
        game.Click(UI + "BetAddButton");
        Dictionary<string, TreeNode> tree = game.Tree();
        Assert.Equal("$200", tree[UI + "BetDisplay"].Text);
        Assert.False(tree.ContainsKey(UI + "BetAddButton"));

        game.Click(UI + "BetSubtractButton");
        Assert.Equal("$100", game.Text(UI + "BetDisplay"));
        Assert.True(game.Tree().ContainsKey(UI + "BetAddButton"));

        // The spin costs the bet and its ante.
        double credits = Number(game.Text(UI + "CreditDisplay"));
        game.Click(UI + "SpinButton");
        game.Wait(30);
        tree = game.Tree();
        Assert.Equal(credits - 125 + Number(tree[UI + "WinDisplay"].Text), Number(tree[UI + "CreditDisplay"].Text));
    }

    // Bets by level, through SlotLogic.
    [Fact]
    public void TheBetsOpenWithTheLevelAndASavedBetAboveThemComesDownToTheirTop()
    {
        AtTheMachineInProcess(5, root =>
        {
            User user = UserManager.Instance.User;
            Assert.Equal(new[] { 100d, 200d }, root.Logic.GetValidBets().Select(b => b.BetAmount));
            root.Logic.AdjustBet(1, changeLevel: true);
            Assert.Equal(200, user.BetAmount);

            user.Exp = 15000;
            user.UpdateLevel();
            Assert.Equal(1000, root.Logic.GetMaxBet().BetAmount);
            user.SetBet(2500);
            root.Logic.AdjustBet();
            Assert.Equal(1000, user.BetAmount);
            root.Logic.AdjustBet(-1, changeLevel: true);
            Assert.Equal(100, user.BetAmount);
        });
    }

    // Autospin.
    [Fact]
    public void HoldingSpinAutospinsUntilATapStopsIt()
    {
        AtTheMachineInProcess(5, root =>
        {
            Do("hold " + UI + "SpinButton 1.5");
            Assert.Equal("ui_button_no_chrome_yellow", Sprite(UI + "SpinButtonArt"));
            Do("wait 20");
            Assert.True(UserManager.Instance.User.Exp >= 300);

            Do("click " + UI + "SpinButton");
            Do("wait 15");
            Assert.Equal("ui_button_no_chrome_green", Sprite(UI + "SpinButtonArt"));
            double exp = UserManager.Instance.User.Exp;
            Do("wait 30");
            Assert.Equal(exp, UserManager.Instance.User.Exp);
        });
    }

    // The paytable.
    [Fact]
    public void TheMenusHelpShowsTheMachinesPaysUntilPlayClosesIt()
    {
        using HostSession game = AtTheMachine("GoldOrchard");
        game.Click(Find(game, "/MenuButtonSM"));
        game.Click(Find(game, "/MenuDialog/HelpButton"));

        string pays = Find(game, "/IndividualMachineInfoDialog/GoldOrchard_reward_physical(Clone)/Pays");
        Dictionary<string, TreeNode> tree = game.Tree();
        Assert.Equal("2", tree[pays + "/Cherry3"].Text);
        Assert.Equal("5", tree[pays + "/Bell3"].Text);
        // Three Sevens pay the progressive jackpot.
        Assert.Equal("Jackpot", tree[pays + "/Seven3"].Text);
        Assert.DoesNotContain(tree.Keys, k => k.EndsWith("/MenuDialog"));

        game.Click(Find(game, "/GoldOrchard_reward_physical(Clone)/PlayButton"));
        Assert.DoesNotContain(game.Tree().Keys, k => k.Contains("IndividualMachineInfoDialog"));
    }

    // Level up.
    [Fact]
    public void EnoughExperienceRaisesTheLevelAndOpensItsBets()
    {
        using HostSession game = AtTheMachine();
        game.Click(UI + "BetAddButton");
        for (int i = 0; i < 40 && game.Text(UI + "LevelUI/LevelText") == "1"; i++)
        {
            game.Do("hold " + UI + "SpinButton 1.5");
            game.Wait(30);
        }
        Assert.Equal("2", game.Text(UI + "LevelUI/LevelText"));
        Assert.Equal("Next: $15,000", game.Text(UI + "LevelUI/NextLevel"));

        // Stopped, and past any free spins: level 2 opens the bet of 500, one step above 200. The
        // player declines the e-mail the level up may ask for.
        game.Click(UI + "SpinButton");
        game.Wait(30);
        game.DeclineEmailRequest();
        for (int i = 0; i < 30 && game.Text(UI + "FreeSpinButtonText") != null; i++)
        {
            game.Wait(10);
        }
        game.Click(UI + "BetSubtractButton");
        game.Click(UI + "BetAddButton");
        game.Click(UI + "BetAddButton");
        Assert.Equal("$500", game.Text(UI + "BetDisplay"));
    }

    // The level from experience (GameConfig's table) and its grants, as a spin and the level-up
    // operation reach them.
    [Fact]
    public void TheLevelComesFromTheExperienceTableAndEachLevelReachedGrantsItsCreditsOnce()
    {
        AtTheMachineInProcess(5, root =>
        {
            User user = UserManager.Instance.User;
            user.Exp = 4800;
            root.Logic.Spin();
            Assert.Equal(1, user.Level.LevelNum);
            root.Logic.Spin();
            Assert.Equal(2, user.Level.LevelNum);
            double credits = user.Credits;
            Assert.True(new ShowLevelUpOperation(root.MainMachineView).ShouldShow);
            Assert.Equal(credits + 2000, user.Credits);
            Assert.False(new ShowLevelUpOperation(root.MainMachineView).ShouldShow);

            // Two levels at once (3 at 15,000, 4 at 40,000): both grants.
            user.Exp = 39900;
            root.Logic.Spin();
            Assert.Equal(4, user.Level.LevelNum);
            credits = user.Credits;
            Assert.True(new ShowLevelUpOperation(root.MainMachineView).ShouldShow);
            Assert.Equal(credits + 3000 + 5000, user.Credits);
        });
    }

    // Machine mastery.
    [Fact]
    public void TheBiggestWinOnAMachineSetsItsMasteryLevel()
    {
        InProcess("GoldOrchard", () =>
        {
            const string Widget = "PersistedElements/UICamera/SlotMachineUI/ClassicMachineSpecificUI(Clone)/MasteryWidget/";
            // The game's QA seed: three bells on the line, 500.
            SlotLogic.OverwriteSeed(254);
            Do("click PersistedElements/UICamera/SlotMachineUI/ClassicMachineSpecificUI(Clone)/SpinButton");
            Do("wait 20");

            // Bronze's thresholds, two of them passed.
            Assert.Equal("500", GameObject.Find(Widget + "BiggestWinText").GetComponent<tk2dTextMesh>().text);
            Assert.Equal(new[] { "$100", "$300", "$1,000" }, new[] { "Level1", "Level2", "Level3" }.Select(l => GameObject.Find(Widget + l).GetComponent<tk2dTextMesh>().text));
            MachineMasteryLevel mastery = UserManager.Instance.GetMasteryLevelForMachine("GoldOrchard");
            Assert.Equal("Bronze", mastery.Name);
            Assert.Equal(2, mastery.Level);
            // The toaster shows the tier reached, its levels passed lit.
            const string Toaster = "PersistedElements/UICamera/SlotMachineUI/ClassicMachineSpecificUI(Clone)/MasteryToaster/";
            Assert.NotNull(GameObject.Find(Toaster + "Bronze/Level2/StateAchieved"));
            Assert.NotNull(GameObject.Find(Toaster + "Bronze/Level3/StateUnachieved"));
            Assert.Null(GameObject.Find(Toaster + "Silver"));
        });
    }

    // The trials of the high roller machine (MegaWheel): its HUD's achievement button opens
    // them; a trial opens its info, a slot with none says it is locked, Rules opens the help that
    // leads back to them, and Play to the game.
    [Fact]
    public void TheHighRollerMachinesAchievementButtonOpensItsTrialsTheirInfoRulesAndPlay()
    {
        const string Trials = "AchievementDialog(Clone)/";
        using HostSession game = BonusGameTests.Open("MegaWheel");
        Assert.Equal("ui_highroller_reel_bg", game.Tree()[UI + "MachineHUD"].Sprite);
        game.Click(UI + "AchievementUI/AchievementButton");
        game.Click(Trials + "Slot1");
        game.Wait(1);
        game.Click(HostSession.Dialogs + "AchievementInfo/CloseButton");
        game.Click(Trials + "Slot2");
        Assert.Equal("Complete the current open trials to unlock more and gain rewards!", game.Text(Trials + "LockedDialog/LockedText"));
        game.Click(Trials + "LockedDialog/LockedCloseButton");

        game.Click(Trials + "RulesButton");
        game.Wait(1);
        Assert.DoesNotContain(Trials + "PlayButton", game.Tree().Keys);
        game.Click(HostSession.Dialogs + "LoadingPanel/PlayButton");
        game.Click(Trials + "PlayButton");
        Dictionary<string, TreeNode> tree = game.Tree();
        Assert.DoesNotContain(Trials + "PlayButton", tree.Keys);
        Assert.True(tree[UI + "SpinButton"].Button);
        Assert.DoesNotContain("Exception", game.Log);
    }

    // Progressive jackpots.
    [Fact]
    public void ThreeSevensWinTheProgressiveShownAndItsMeterStartsAgain()
    {
        InProcess("GoldOrchard", () =>
        {
            const string Classic = "PersistedElements/UICamera/SlotMachineUI/ClassicMachineSpecificUI(Clone)/";
            const string Meter = "GoldOrchard/Progressives/Progressive1";
            User user = UserManager.Instance.User;
            double credits = user.Credits;
            double shown = Number(GameObject.Find(Meter).GetComponent<tk2dTextMesh>().text);
            Do("wait 5");
            Assert.True(Number(GameObject.Find(Meter).GetComponent<tk2dTextMesh>().text) > shown);

            // The game's QA seed: three sevens on the line.
            SlotLogic.OverwriteSeed(1217);
            shown = Number(GameObject.Find(Meter).GetComponent<tk2dTextMesh>().text);
            Do("click " + Classic + "SpinButton");
            Do("wait 20");

            // The meter went on growing while the reels spun, a few credits a second.
            Assert.InRange(user.Credits - credits + 100, shown, shown + 20);
            Assert.Equal(Math.Round(user.Credits - credits + 100).ToString("#,###0"), GameObject.Find(Classic + "WinDisplay").GetComponent<tk2dTextMesh>().text);
            Assert.InRange(Number(GameObject.Find(Meter).GetComponent<tk2dTextMesh>().text), 5000, 5100);
        });
    }

    // A progressive won at a bet it pays under ten times is no big win; the machine takes the next
    // spin.
    [Fact]
    public void AProgressiveWonAtTheTopBetLeavesTheMachineReadyForTheNextSpin()
    {
        InProcess("GoldOrchard", () =>
        {
            const string Classic = "PersistedElements/UICamera/SlotMachineUI/ClassicMachineSpecificUI(Clone)/";
            User user = UserManager.Instance.User;
            // A player whose level opens the bet of 2,500.
            user.Exp = 200000;
            user.UpdateLevel();
            Do("click " + Classic + "BetMaxButton");
            Assert.Equal(2500, user.BetAmount);

            // The game's QA seed: three sevens on the line.
            SlotLogic.OverwriteSeed(1217);
            Do("click " + Classic + "SpinButton");
            Do("wait 20");
            double credits = user.Credits;
            Do("click " + Classic + "SpinButton");
            Do("wait 20");
            Assert.NotEqual(credits, user.Credits);
        });
    }

    // A multi-machine screen.
    [Fact]
    public void TheMultiMachineScreenChargesTheBetOnEachMachineAndPaysTheirWinsTogether()
    {
        using HostSession game = AtTheMachine("OrchardTrio");
        const string Multi = "PersistedElements/UICamera/SlotMachineUI/MultiMachineSpecificUI(Clone)/";
        Dictionary<string, double> pays = new Dictionary<string, double> { { "Cherry", 200 }, { "Lemon", 300 }, { "Bell", 500 }, { "Seven", 2000 } };
        double won = 0;
        for (int spin = 0; spin < 15 && won == 0; spin++)
        {
            double credits = Number(game.Text(Multi + "CreditDisplay"));
            // The reels spin for half a second of the clock on the wall.
            game.Click(Multi + "SpinButton");
            Thread.Sleep(600);
            game.Wait(5);

            // Each machine pays three of a kind on its middle row (a reel's third tile from the
            // top): 2, 3, 5 or 20 times the bet of 100.
            foreach (string machine in game.Do("tree").Split("\n  Machine").Skip(1))
            {
                string[] middle = machine.Split("\n    Reel").Skip(1).Select(reel => Regex.Matches(reel, @"\[symbol_(\w+)\]")[2].Groups[1].Value).ToArray();
                won += middle.Distinct().Count() == 1 ? pays[middle[0]] : 0;
            }
            // A win rolls up on the credit meter at a bet a second, ten seconds at most.
            game.Wait(won > 0 ? 10 : 0);
            Assert.Equal(credits - 3 * 100 + won, Number(game.Text(Multi + "CreditDisplay")));
        }
        Assert.Equal(won, Number(game.Text(Multi + "WinDisplay")));
    }

    // A tap ends the screen's autospin; that tap's spin, stopped at once by a second tap, is
    // the last: none follows of itself.
    [Fact]
    public void TheMultiMachineScreenSpinsNoMoreOnceATapHasEndedItsAutospin()
    {
        const string Spin = "PersistedElements/UICamera/SlotMachineUI/MultiMachineSpecificUI(Clone)/SpinButton";
        InProcess("OrchardTrio", () =>
        {
            User user = UserManager.Instance.User;
            double exp = user.Exp;
            // Held: a spin, then autospin. The reels spin for half a second of the clock on the
            // wall, then stop; the tap comes while autospin waits for its next spin.
            Do("hold " + Spin + " 1.5");
            Thread.Sleep(600);
            Do("wait 1.65");
            Do("click " + Spin);
            Do("click " + Spin);
            Do("wait 2");
            // Two spins of the three machines at the bet of 100.
            Assert.Equal(exp + 2 * 3 * 100, user.Exp);
        });
    }

    // A partner's web slot.
    [Fact]
    public void APartnersWebGamePlaysOnThePlayersBalanceAndTheLobbyShowsWhatItLeaves()
    {
        InProcess("PartnerOrchard", () =>
        {
            WebViewObject web = UnityEngine.Object.FindObjectOfType<WebViewObject>();
            Assert.Equal("https://partner.example/games/partner-orchard", web.Url);
            Assert.True(web.Visible);
            User user = UserManager.Instance.User;
            double credits = user.Credits;

            // The partner's site takes a bet of 500 from the player's balance on the game's server.
            using (HttpClient partner = new HttpClient())
            {
                string customer = Environment.GetEnvironmentVariable("GAME_SERVER_URL") + "/1/customers/" + user.UserID;
                Assert.Equal(credits, JsonDocument.Parse(partner.GetStringAsync(customer).Result).RootElement.GetProperty("credits").GetDouble());
                partner.PutAsync(customer + "/addCredits", new StringContent("{ \"credits\": -500, \"token\": \"bet-1\" }", Encoding.UTF8, "application/json")).Wait();
            }
            Until(() => user.Credits == credits - 500);
            Do("click HTML5SlotLoader/HTML5SpecificUI/LobbyButton");
            Until(() => GameObject.Find("Lobby/CreditView/CreditText") != null);
            Do("wait 5");

            Assert.Equal((credits - 500).ToString("#,###0"), GameObject.Find("Lobby/CreditView/CreditText").GetComponent<tk2dTextMesh>().text);
            Assert.Equal(500, user.Exp);
        },
        // The player collects the day's bonus (a balance the game's server has not seen); the card
        // opens the game once the server has listed the partner's games.
        () =>
        {
            Do("click " + HostSession.Dialogs + "GDPRComplianceDialog/AcceptButton");
            Do("click " + HostSession.Dialogs + "FBConnectDialogue/Guest");
            Do("wait 7");
            Do("click " + HostSession.Dialogs + "DailyBonusDialog/CollectButton");
            Do("wait 10");
            Until(() => ThirdPartyManager.Instance.IsThirdPartyGameReady("partner-orchard"));
        });
    }

    // Machine events.
    [Fact]
    public void QualifyingSpinsCollectTheEventsTokensUntilItsRoundPays()
    {
        using HostSession game = AtTheMachine("GoldOrchard");
        const string Classic = "PersistedElements/UICamera/SlotMachineUI/ClassicMachineSpecificUI(Clone)/";
        Assert.Equal("0/3", game.Text(Classic + "MachineEventTopResourceText"));

        // A bet under the event's least collects nothing; its info offers the least, 200.
        game.Click(Classic + "SpinButton");
        game.Wait(10);
        Assert.Equal("0/3", game.Text(Classic + "MachineEventTopResourceText"));
        game.Click(Classic + "MachineEventTop");
        game.Click(Find(game, "/MachineEventInfoDialog/BetButton1"));
        Assert.Equal("200", game.Text(Classic + "BetDisplay"));

        // Three spins collect the tokens (a spin tapped while a progressive's celebration still holds
        // the machine is not taken).
        for (int spin = 0; spin < 6 && !game.Tree().Keys.Any(k => k.EndsWith("/MachineEventPreBonusDialog")); spin++)
        {
            game.Do("click " + Classic + "SpinButton");
            game.Wait(10);
        }
        Assert.Equal("3", game.Text(Find(game, "/MachineEventPreBonusDialog/CollectedText")));
        double credits = Number(game.Text(Classic + "CreditDisplay"));
        game.Click(Find(game, "/MachineEventPreBonusDialog/OkButton"));

        // The raffle's one winning ticket: 10 times the bet.
        Assert.Equal("2,000", game.Text(Find(game, "/MachineEventWinDialog/WinText")));
        game.Click(Find(game, "/MachineEventWinDialog/OkButton"));
        game.Wait(10);
        Assert.Equal(credits + 2000, Number(game.Text(Classic + "CreditDisplay")));
        Assert.Equal("0/3", game.Text(Classic + "MachineEventTopResourceText"));
    }
}
