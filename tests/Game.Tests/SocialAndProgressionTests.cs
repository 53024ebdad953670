using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Engine;
using GameServer;
using Prime31;
using UnityEngine;
using Xunit;
using static ConfigData;

// Challenges, missions, VIP, chat, tournaments, the weekly leaderboard, the piggy bank,
// sweepstakes, scratchers and Facebook, played through the start as a player plays them.
[Collection("Engine")]
public class SocialAndProgressionTests
{
    const string Dialogs = "PersistedElements/Dialogs/";
    const string Card = "Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/SingleCardPrefab(Clone)#1";
    const string MachineUI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";

    /// <summary>
    /// A new player's game started in this process (where a test's own call reaches billing), in the
    /// lobby past its greetings (consent, connect as a guest, the daily bonus, the sale); Dispose puts
    /// back the output, the server, billing and the engine.
    /// </summary>
    sealed class InProcess : IDisposable
    {
        readonly TextWriter console = Console.Out;

        public InProcess()
        {
            // The chat's singleton outlives a game run in this process (earlier runs' windows, gone
            // now, listen to it; its SendBird runs on a window gone too): a new game gets a new one.
            typeof(ChatManager).GetField("m_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            GameHost.Start(Path.Combine(Path.GetTempPath(), "game-social-" + Guid.NewGuid().ToString("N")));
            HostSession.Greet(global::InProcess.Run);
            Do("wait 6");
            Do("click " + Dialogs + "DailyBonusDialog/CollectButton");
            Do("wait 10");
            HostSession.ClosePrompts(global::InProcess.Run);
        }

        public void Do(string command) => GameHost.Execute(command, TextWriter.Null);

        public string Text(string path) => GameObject.Find(path)?.GetComponent<tk2dTextMesh>()?.text;

        public void Dispose()
        {
            IAP.PaysPurchases = false;
            HostSession.EndInProcess(console);
        }
    }

    /// <summary>
    /// The text at the path once it is as wanted, waiting a tenth of a second at a time for at most
    /// ten seconds: the server answers in real time, not in the game's.
    /// </summary>
    static string Await(HostSession game, string path, Func<string, bool> wanted)
    {
        Stopwatch clock = Stopwatch.StartNew();
        string text;
        while (!wanted(text = game.Text(path)) && clock.Elapsed < TimeSpan.FromSeconds(10))
        {
            game.Wait(0.1);
        }
        return text;
    }

    static double Credits(string shown) => double.Parse(shown, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// The campaign's first stage, finished: its mission's machine, a spin, back in the lobby.
    /// </summary>
    static void FinishFirstStage(HostSession game)
    {
        game.Click("Lobby/Missions/MissionButton");
        game.Wait(1);
        game.Click(Dialogs + "MissionSelectDialog/MissionSelectWidgetRoot/MissionSelectWidget(Clone)/SelectButton");
        game.Wait(10);
        game.Click("PersistedElements/UICamera/SlotMachineUI/MissionMachineSpecificUI(Clone)/SpinButton");
        game.Wait(20);
        HostSession.ClosePrompts(game.Do);
    }

    [Fact]
    public void ATimedChallengeCountsTheSpinsOnAMachineAndPaysItsRewardOnCollect()
    {
        using HostSession game = HostSession.PlayerPastDailyBonus();
        // The challenge is for players past the campaign's first stage.
        Assert.False(game.Tree().ContainsKey("Lobby/ChallengeButton"));
        FinishFirstStage(game);
        game.Click("Lobby/ChallengeButton");
        game.Wait(1);
        Assert.Equal("Spin 5 times", game.Text(Dialogs + "TimedChallengeDialog/ChallengeText"));
        Assert.Equal("5,000 Credits!", game.Text(Dialogs + "TimedChallengeDialog/PrizeText"));
        Assert.Equal("0 / 5", game.Text(Dialogs + "TimedChallengeDialog/BarValueText"));
        game.Click(Dialogs + "TimedChallengeDialog/OkButton");
        game.Click(Card);
        game.Wait(10);
        // The game's QA seed's plain wins (the first-time experience's draw may land the tiles'
        // pick game, which takes the next tap).
        BonusGameTests.Seed(game, 5);
        // A spin's progress slides in at the top.
        game.Click(MachineUI + "SpinButton");
        game.Wait(3);
        Dictionary<string, TreeNode> toaster = game.Tree();
        Assert.Equal("Spin 5 times", toaster["ChallengeToaster(Clone)/TitleText"].Text);
        Assert.Matches("^[1-5] / 5$", toaster["ChallengeToaster(Clone)/BarValueText"].Text);
        game.Wait(5);
        // Five spins, fewer where free spins come (they count too); then the free spins' end.
        for (int i = 1; i < 5 && game.Text(MachineUI + "ChallengeProgressPercent") != "100%"; i++)
        {
            game.Click(MachineUI + "SpinButton");
            game.Wait(8);
        }
        game.Wait(120);
        // The spin that completes it opens its dialog; where free spins completed it, the next spin.
        if (game.Text(Dialogs + "TimedChallengeDialog/OKButtonText") == null)
        {
            game.Click(MachineUI + "SpinButton");
            game.Wait(8);
        }
        Assert.Equal("Collect", Await(game, Dialogs + "TimedChallengeDialog/OKButtonText", t => t == "Collect"));
        double credits = Credits(game.Text(MachineUI + "CreditDisplay"));
        game.Click(Dialogs + "TimedChallengeDialog/OkButton");
        game.Wait(10);
        // Free spins the last spin brought may add their wins.
        Assert.True(Credits(game.Text(MachineUI + "CreditDisplay")) >= credits + 5000);
        Assert.False(game.Tree().ContainsKey(MachineUI + "ChallengeUI"));
    }

    // The server may put a player in the randomized challenges' experiment where the config has no
    // section for it: there are no challenges to draw then, and the machine's spins play on.
    [Fact]
    public void ARandomizedChallengesExperimentWithoutItsConfigLeavesTheSpinsPlaying()
    {
        using InProcess game = new InProcess();
        User user = UserManager.Instance.User;
        UserManager.Instance.Experiments["RandomizeChallenges"] = new ExperimentData { Name = "RandomizeChallenges", Type = "NotSplit", Value = 1 };
        try
        {
            // A player at level 2, past the first-time experience's scripted wins once its first
            // tap of spin has shown the experience's last dialog.
            user.Exp = 5000;
            user.UpdateLevel();
            game.Do("click " + Card);
            game.Do("wait 10");
            game.Do("click " + MachineUI + "SpinButton");
            game.Do("wait 1");
            UnityEngine.Object.FindObjectOfType<UILogic>().DialogManager.CloseAllDialogs();
            double credits = user.Credits;
            // The game's QA seed: a loss; the bet of 100 is spent and level 2's grant paid with it.
            SlotLogic.OverwriteSeed(12);
            game.Do("click " + MachineUI + "SpinButton");
            game.Do("wait 6");
            Assert.Equal(credits - 100 + 2000, user.Credits);
            Assert.Empty(ChallengeManager.Instance.GetChallenges());
        }
        finally
        {
            SlotLogic.SeedOverwrite = 0;
            UserManager.Instance.Experiments.Remove("RandomizeChallenges");
        }
    }

    [Fact]
    public void AMissionPickedInTheLobbyPlaysOnItsMachineToTheGoalAndItsStagePaysThenTheNextStageIsOffered()
    {
        const string Select = Dialogs + "MissionSelectDialog/";
        using HostSession game = HostSession.PlayerPastDailyBonus();
        double credits = Credits(game.Text("Lobby/CreditView/CreditText"));
        game.Click("Lobby/Missions/MissionButton");
        game.Wait(1);
        Assert.Equal("Collect cherries", game.Text(Select + "Description"));
        Assert.Equal("+10,000", game.Text(Select + "CreditReward"));
        Assert.Equal("+5", game.Text(Select + "EnergyReward"));
        game.Click(Select + "MissionSelectWidgetRoot/MissionSelectWidget(Clone)/SelectButton");
        game.Wait(10);
        // A cherry in every reel's window: one spin reaches the goal of three, and the machine goes
        // back to the lobby.
        game.Click("PersistedElements/UICamera/SlotMachineUI/MissionMachineSpecificUI(Clone)/SpinButton");
        game.Wait(20);
        HostSession.ClosePrompts(game.Do);
        Assert.Equal("5", game.Text("Lobby/Missions/Energy"));
        Assert.True(Credits(game.Text("Lobby/CreditView/CreditText")) >= credits - 200 + 10000);

        game.Click("Lobby/Missions/MissionButton");
        game.Wait(1);
        Assert.Equal("Win credits", game.Text(Dialogs + "MissionCompleteDialog/Description"));
        Assert.Equal("+20,000", game.Text(Dialogs + "MissionCompleteDialog/CreditReward"));
    }

    [Fact]
    public void TheCampaignsChainsMissionBreaksItsChainsAndThenItsUnlockedMachineIsFreeToPlay()
    {
        const string Mission = "PersistedElements/UICamera/SlotMachineUI/MissionMachineSpecificUI(Clone)/";
        using InProcess game = new InProcess();
        User user = UserManager.Instance.User;
        // Past the first two stages: the second unlocks its machine for free play.
        StageManager.Instance.SkipToStage(3, false);
        game.Do("click Lobby/Missions/MissionButton");
        game.Do("wait 1");
        Assert.Equal("Break the chains", game.Text(Dialogs + "MissionCompleteDialog/Description"));
        game.Do("click " + Dialogs + "MissionCompleteDialog/MissionSelectWidgetRoot/MissionSelectWidget(Clone)/SelectButton");
        game.Do("wait 10");
        double credits = user.Credits;
        // A chain on each reel's middle row breaks where a cherry lands: three of them end the mission.
        // (The challenge that a player past the first stage is offered is put aside.)
        int breaks = 0;
        for (int i = 0; i < 30 && StageManager.Instance.GetActiveStage() != null; i++)
        {
            UnityEngine.Object.FindObjectOfType<UILogic>().DialogManager.CloseAllDialogs();
            game.Do("click " + Mission + "SpinButton");
            for (int t = 0; t < 16; t++)
            {
                game.Do("wait 0.5");
                breaks = Math.Max(breaks, UnityEngine.Object.FindObjectsOfType<Transform>().Count(c => c.name == "ChainBreak(Clone)"));
            }
        }
        game.Do("wait 10");
        Assert.Null(StageManager.Instance.GetActiveStage());
        Assert.True(breaks > 0);
        Assert.True(user.Credits > credits + 30000 - 30 * 200);
        HostSession.ClosePrompts(global::InProcess.Run);
        game.Do("click Lobby/Missions/MissionButton");
        game.Do("wait 1");
        Assert.NotNull(GameObject.Find(Dialogs + "MissionFreePlayDialog/MissionSelectWidgetRoot/MissionSelectWidget(Clone)"));
    }

    const string VIPCard = "Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/TallCardPrefab(Clone)#1";

    /// <summary>
    /// The machine for Silver members and up (in the lobby's Classic tab) offers the tier; the store is paid.
    /// </summary>
    static void BuyVIPTier(InProcess game)
    {
        game.Do("click Lobby/ClassicTab");
        game.Do("wait 1");
        game.Do("click " + VIPCard);
        Assert.Equal("SILVER VIP!", game.Text(Dialogs + "VIPEducationDialog/TitleText"));
        Assert.Equal("+10%", game.Text(Dialogs + "VIPEducationDialog/CreditPurchases"));
        Assert.Equal("ONLY $4.99", game.Text(Dialogs + "VIPEducationDialog/Price"));
        IAP.PaysPurchases = true;
        game.Do("click " + Dialogs + "VIPEducationDialog/BuyButton");
        game.Do("wait 3");
        Assert.Equal("+500 VIP", game.Text(Dialogs + "PurchaseExecutor/CelebrationDialog/VIPText"));
        game.Do("click " + Dialogs + "PurchaseExecutor/CelebrationDialog/CloseButton");
        game.Do("wait 6");
    }

    /// <summary>
    /// A machine (a spin in it, if asked), then the menu's way back: the lobby opens again.
    /// </summary>
    static void ReopenLobby(InProcess game, bool spin = false)
    {
        game.Do("click " + Card);
        game.Do("wait 10");
        if (spin)
        {
            // The game's QA seed: a loss, once the credits are past the first-time experience's
            // scripted wins (whose draw may land the tiles' pick game).
            UserManager.Instance.User.Credits += 10000;
            SlotLogic.OverwriteSeed(12);
            game.Do("click " + MachineUI + "SpinButton");
            game.Do("wait 10");
            SlotLogic.SeedOverwrite = 0;
        }
        game.Do("click " + MachineUI + "MenuButtonSM");
        game.Do("click " + Dialogs + "MenuDialog/LobbyMenuButton");
        game.Do("wait 10");
    }

    [Fact]
    public void ABoughtVIPTierRaisesThePlayersStatusAndUnlocksTheVIPMachine()
    {
        using InProcess game = new InProcess();
        game.Do("click Lobby/VIPCardButton");
        Assert.Equal("Bronze", game.Text(Dialogs + "VIPMemberDialog/LevelName"));
        Assert.Equal("...of 500", game.Text(Dialogs + "VIPMemberDialog/PointsTargetText"));
        game.Do("click " + Dialogs + "VIPMemberDialog/CloseButton");
        game.Do("wait 2");

        BuyVIPTier(game);
        Assert.Equal("Silver", game.Text(Dialogs + "VIPMemberDialog/LevelName"));
        Assert.Equal("500", game.Text(Dialogs + "VIPMemberDialog/PointsText"));
        game.Do("click " + Dialogs + "VIPMemberDialog/CloseButton");
        game.Do("wait 2");

        game.Do("click " + VIPCard);
        game.Do("wait 10");
        Assert.NotNull(GameObject.Find("Cherries/Reels"));
    }

    [Fact]
    public void APayingPlayersVIPChatSignsInAndShowsTheMessageSent()
    {
        const string Chat = "PersistedElements/Chat/ChatUI(Clone)/";
        using InProcess game = new InProcess();
        BuyVIPTier(game);
        game.Do("click " + Dialogs + "VIPMemberDialog/CloseButton");
        // The lobby offers the chat to payers as it opens.
        ReopenLobby(game);

        game.Do("click Lobby/VIPChatButton");
        game.Do("wait 3");
        ChatUI chat = UnityEngine.Object.FindObjectOfType<UILogic>().ChatUI;
        Assert.True(chat.IsChatOpen());
        Assert.Equal("Admin", chat.PublicChatPage.MessageTextArea.GetMessages()[0].UserName.text);
        game.Do("type " + Chat + "UserNameInput Ann");
        game.Do("click " + Chat + "SignInButton");
        game.Do("type " + Chat + "PublicChatPage/ChatMessageInput Hello all");
        game.Do("click " + Chat + "PublicChatPage/ChatMessageButton");
        game.Do("wait 2");
        ChatMessage sent = chat.PublicChatPage.MessageTextArea.GetMessages()[1];
        Assert.Equal("Ann", sent.UserName.text);
        Assert.Equal("Hello all", sent.Message.text);
    }

    [Fact]
    public void SpinsInAMachineRankThePlayerInTheRealTimeTournamentOfItsBet()
    {
        const string Window = "PersistedElements/UICamera/YoloTournamentWindow(Clone)/";
        using HostSession game = HostSession.PlayerPastDailyBonus();
        game.Click(Card);
        game.Wait(15);
        Assert.Equal("1-999", Await(game, Window + "TitleText", t => t != null));
        Assert.Equal("0", game.Text(Window + "PlayerAmount"));
        // The game's QA seed's plain wins (the first-time experience's draw may land the tiles'
        // pick game, which takes the next tap).
        BonusGameTests.Seed(game, 5);
        for (int i = 0; i < 2; i++)
        {
            game.Click(MachineUI + "SpinButton");
            game.Wait(8);
        }
        // Alone in the round: first, its pool a tenth of the bets (free spins bet too).
        Assert.Equal("1", Await(game, Window + "PlayerAmount", t => t == "1"));
        Assert.Equal("You", game.Text(Window + "PlayerContainer1/PlayerName"));
        Assert.Equal("1", game.Text(Window + "PlayerContainer1/RankValue"));
        Assert.True(Credits(Await(game, Window + "PrizePoolValue", t => t != null && Credits(t) >= 20)) >= 20);

        // Its tab opens and closes the board; a machine of this kind has no classic game to shift.
        game.Click(Window + "OpenTab");
        game.Click(Window + "OpenTab");
        game.Wait(1);
        Assert.DoesNotContain("Exception", game.Log);
    }

    [Fact]
    public void ATournamentUpdateDueAfterTheMachinesWindowHasGoneIsDropped()
    {
        using InProcess game = new InProcess();
        game.Do("click " + Card);
        game.Do("wait 15");
        // The main thread's queue runs an action a frame: work queued ahead holds the next poll's updates back.
        for (int i = 0; i < 300; i++)
        {
            UnityRunner.QueueActionStatic(() => { });
        }
        game.Do("wait 6");
        game.Do("click " + MachineUI + "MenuButtonSM");
        game.Do("click " + Dialogs + "MenuDialog/LobbyMenuButton");
        game.Do("wait 20");
        Assert.DoesNotContain("RTTournamentManager", HostSession.LogIn(EngineHost.PersistentDataPath));
    }

    [Fact]
    public void TheWeeklyLeaderboardShowsANewPlayerUnrankedWithTheWeeksTimeLeft()
    {
        using HostSession game = HostSession.PlayerPastDailyBonus();
        // The button shows once the board has come.
        Assert.Equal("---", Await(game, "Lobby/WeeklyLeaders/Button/Rank", t => t != null));
        string left = game.Text("Lobby/WeeklyLeaders/Button/Timer/Text");
        Assert.Matches("^([0-9]+ Day [0-9]+ Hr|[0-9]{2}:[0-9]{2}:[0-9]{2}|[0-9]{2}:[0-9]{2})$", left);
        game.Click("Lobby/WeeklyLeaders/Button");
        Assert.Equal("Unranked", Await(game, Dialogs + "LeadersDialog/PlayerRank", t => t != null));
        Assert.Equal("0", game.Text(Dialogs + "LeadersDialog/PlayerScore"));
        game.Click(Dialogs + "LeadersDialog/OKButton");
        Assert.False(game.Tree().ContainsKey(Dialogs + "LeadersDialog"));
    }
    [Fact]
    public void BetsFillThePiggyBankAndBreakingItPaysItsCreditsAndEmptiesIt()
    {
        const string Piggy = Dialogs + "PiggyBankCollectDialog/";
        using InProcess game = new InProcess();
        ReopenLobby(game, true);
        HostSession.ClosePrompts(global::InProcess.Run);
        double credits = Credits(game.Text("Lobby/CreditView/CreditText"));

        // Half of each bet while the bank holds under 10,000.
        game.Do("click Lobby/PiggyBank/Button");
        double bank = Credits(game.Text(Piggy + "DescriptionText"));
        Assert.True(bank >= 50 && bank % 50 == 0);
        Assert.Equal("Break Now for $2.99", game.Text(Piggy + "BreakPrice"));
        IAP.PaysPurchases = true;
        game.Do("click " + Piggy + "OkButton");
        game.Do("wait 3");
        game.Do("click " + Dialogs + "PurchaseExecutor/CelebrationDialog/CloseButton");
        game.Do("wait 6");
        Assert.Equal(credits + bank, Credits(game.Text("Lobby/CreditView/CreditText")));
        game.Do("click Lobby/PiggyBank/Button");
        Assert.Equal("0", game.Text(Piggy + "DescriptionText"));
    }

    [Fact]
    public void TheRewardsProgramRefusesAWrongAccountNumberAndLinksAMembersAccountWithItsTierPointsAndComps()
    {
        const string Marquee = Dialogs + "MarqueeDialog/";
        using HostSession game = HostSession.PlayerPastDailyBonus();
        void Link(string account)
        {
            game.Click("Lobby/Marquee/Button");
            game.Click(Marquee + "IntroPage/OKButton");
            game.Do("type " + Marquee + "LoginPage/AccountNumberInput " + account);
            game.Do("type " + Marquee + "LoginPage/BirthdayInput 01311985");
            game.Click(Marquee + "LoginPage/OKButton");
        }
        Link("999999");
        Assert.Equal("Invalid Account", Await(game, Marquee + "FailPage/Title", t => t != null));
        game.Click(Marquee + "FailPage/OKButton");
        Link("100200300");
        Assert.Equal("Your account is linked!", Await(game, Marquee + "SuccessPage/Text", t => t != null));
        game.Click(Marquee + "SuccessPage/OKButton");
        Dictionary<string, TreeNode> account = game.Tree();
        Assert.Equal("100200300", account[Marquee + "AccountPage/AccountNumber"].Text);
        Assert.Equal("Gold", account[Marquee + "AccountPage/TierLevel"].Text);
        Assert.Equal("12,500", account[Marquee + "AccountPage/TierPoints"].Text);
        Assert.EndsWith("25.50", account[Marquee + "AccountPage/MarqueeComps"].Text);
        // Linking pays 50,000 credits.
        game.Wait(10);
        Assert.Equal("75,000", game.Text("Lobby/CreditView/CreditText"));
    }

    [Fact]
    public void APayerGivesTheSweepstakesAnEmailAndSpinsForTicketsOnTopOfItsTickets()
    {
        const string Intro = Dialogs + "SweepstakesIntroWithEmail/";
        using InProcess game = new InProcess();
        // The sweepstakes are for the piggy bank's buyers, offered as the lobby opens.
        ReopenLobby(game, true);
        HostSession.ClosePrompts(global::InProcess.Run);
        game.Do("click Lobby/PiggyBank/Button");
        IAP.PaysPurchases = true;
        game.Do("click " + Dialogs + "PiggyBankCollectDialog/OkButton");
        game.Do("wait 3");
        game.Do("click " + Dialogs + "PurchaseExecutor/CelebrationDialog/CloseButton");
        ReopenLobby(game);
        game.Do("type " + Intro + "EmailInputBox ann@mail.example");
        game.Do("click " + Intro + "SubmitButton");
        HostSession.ClosePrompts(global::InProcess.Run);
        Assert.NotNull(GameObject.Find(Dialogs + "SweepstakesThankYou"));
        game.Do("click " + Dialogs + "SweepstakesThankYou/CloseButton");
        // Five tickets for the e-mail, one a spin.
        game.Do("click " + Card);
        game.Do("wait 10");
        game.Do("click " + MachineUI + "SpinButton");
        // The toaster counts up to the total as the spin ends, for a few seconds.
        string tickets = null;
        for (int i = 0; i < 20 && tickets != "6"; i++)
        {
            game.Do("wait 0.5");
            tickets = game.Text("PersistedElements/UICamera/TicketsAwardedToaster/Tickets");
        }
        Assert.Equal("6", tickets);
        // The menu offers the postcard entry, and no e-mail row once the e-mail is given.
        game.Do("click " + MachineUI + "MenuButtonSM");
        Assert.Null(GameObject.Find(Dialogs + "MenuDialog/EmailButton"));
        game.Do("click " + Dialogs + "MenuDialog/AlternateEntryButton");
        Assert.Equal("For Washington State Residents Only", game.Text(Dialogs + "GenericScrollingTextDialog/TitleText"));
    }

    [Fact]
    public void APayerIsGivenAScratchCardAndScratchingItPaysItsPrize()
    {
        const string Generic = Dialogs + "GenericDialog/";
        using InProcess game = new InProcess();
        // The VIP members' event gives a card, and its news opens with the lobby.
        BuyVIPTier(game);
        game.Do("click " + Dialogs + "VIPMemberDialog/CloseButton");
        ReopenLobby(game);
        Assert.Equal("A free card for our VIP members!", game.Text(Generic + "BodyText"));
        game.Do("click " + Generic + "XButton");
        HostSession.ClosePrompts(global::InProcess.Run);
        double credits = Credits(game.Text("Lobby/CreditView/CreditText"));
        game.Do("click Lobby/Scratcher/Button");
        Assert.Equal("You have 1 LuckyCard to scratch.", game.Text(Generic + "BodyText"));
        game.Do("click " + Generic + "ActionButton");
        game.Do("wait 2");
        Assert.Equal("5,000 Credits", game.Text(Generic + "BodyText"));
        game.Do("click " + Generic + "ActionButton");
        game.Do("wait 5");
        Assert.Equal(credits + 5000, Credits(game.Text("Lobby/CreditView/CreditText")));
        // With none left, the event sells more: its package's three cards.
        game.Do("click Lobby/Scratcher/Button");
        Assert.Equal("Get more LuckyCard to scratch!", game.Text(Generic + "BodyText"));
        game.Do("click " + Generic + "ActionButton");
        game.Do("wait 3");
        game.Do("click " + Dialogs + "PurchaseExecutor/CelebrationDialog/CloseButton");
        game.Do("wait 2");
        game.Do("click Lobby/Scratcher/Button");
        Assert.Equal("You have 3 LuckyCard to scratch.", game.Text(Generic + "BodyText"));
    }
    [Fact]
    public void APlayerSignedInWithFacebookHasTheDailyBonusDoubled()
    {
        const string Bonus = Dialogs + "DailyBonusDialog/";
        using HostSession game = new HostSession();
        game.Wait(15);
        game.Click(Dialogs + "ForceUpdateDialogue/CloseDialogueButton");
        game.Click(Dialogs + "GDPRComplianceDialog/AcceptButton");
        game.Wait(1);
        double credits = Credits(game.Text("Lobby/CreditView/CreditText"));
        game.Click(Dialogs + "FBConnectDialogue/FBLogin");
        game.Wait(6);
        Assert.Equal("5,000", game.Text(Bonus + "BonusText"));
        Assert.Equal("+5,000", game.Text(Bonus + "FacebookBonusText"));
        Assert.Equal("10,000", game.Text(Bonus + "TotalText"));
        game.Click(Bonus + "CollectButton");
        game.Wait(10);
        Assert.Equal(credits + 10000, Credits(game.Text("Lobby/CreditView/CreditText")));
    }
    // The rules under the jobs, configured through RemoteConfig as the game loads them and driven by
    // the calls the game's machines and dialogs make.

    static User NewPlayer(Dictionary<string, object> config, bool experiments = false)
    {
        EngineHost.Reset();
        EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "rules-e-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(EngineHost.PersistentDataPath);
        UserManager.Instance.User = new User();
        _ = UnityRunner.Instance;
        EngineHost.RunFor(0.2f);
        RemoteConfig remote = new RemoteConfig();
        remote.PopulateConfigData(1, config);
        if (experiments)
        {
            remote.UpdateGameFromConfig();
        }
        return UserManager.Instance.User;
    }

    [Fact]
    public void ThePiggyBankFillsAtEachTiersRateUpToItsTopCutoffThenIsFull()
    {
        // The shipped config's bank: half of a bet under 10,000, a tenth under 50,000, then nothing
        // (its last tier, with no cutoff, leaves the bank uncapped and full).
        EngineHost.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        User user = NewPlayer(Util.LoadDeserializedConfigObjectFromApp("Config"), true);
        PiggyBankManager piggy = PiggyBankManager.Instance;
        piggy.OnBet(100);
        Assert.Equal(50, user.MoneyInThePiggyBank);
        user.MoneyInThePiggyBank = 9990;
        piggy.OnBet(100);
        Assert.Equal(10040, user.MoneyInThePiggyBank);
        piggy.OnBet(100);
        Assert.Equal(10050, user.MoneyInThePiggyBank);
        user.MoneyInThePiggyBank = 49995;
        piggy.OnBet(100);
        Assert.Equal(50005, user.MoneyInThePiggyBank);
        Assert.True(piggy.IsPiggyBankFull());
        piggy.OnBet(100);
        Assert.Equal(50005, user.MoneyInThePiggyBank);
    }

    [Fact]
    public void SweepstakesTicketsComeOnceForAnEmailByTheTierOfAPurchasesPriceAndOnEveryNthSpin()
    {
        SweepstakesMananger sweeps = SweepstakesMananger.Instance;
        sweeps.Sweepstakes = null;
        try
        {
            NewPlayer(D("Sweepstakes", L(D("Name", "Draw", "CreditAmount", 1000L,
                "Start", "2020-01-01", "End", "2099-12-31", "Drawing", "2100-01-01", "TicketsAwardedAfterEmailCollected", 5L,
                "AwardTicketsOnPurchase", L(D("MinDollar", 1L, "MaxDollar", 4L, "TicketsReward", 1L), D("MinDollar", 5L, "MaxDollar", 100L, "TicketsReward", 2L)),
                "AwardTicketsOnSpin", D("SpinCount", 10L, "Reward", 1L)))));

            sweeps.LogEmailCollected("ann@mail.example", "test");
            sweeps.LogEmailCollected("ann@mail.example", "test");
            Assert.Equal(5, sweeps.GetActiveSweepstakesCount());
            // 4.99 rounds up to the second tier: twice 4.99, rounded up.
            sweeps.LogPurchase(499);
            Assert.Equal(15, sweeps.GetActiveSweepstakesCount());
            sweeps.LogPurchase(299);
            Assert.Equal(18, sweeps.GetActiveSweepstakesCount());
            Assert.False(sweeps.IsSpinLimitReachedForReward(9));
            Assert.True(sweeps.IsSpinLimitReachedForReward(20));
            Assert.Equal(1, sweeps.GetSweepstakesEntriesForSpin("Orchard"));
        }
        finally
        {
            sweeps.Sweepstakes = null;
        }
    }

    [Fact]
    public void AScratcherEventGivesItsFreeCardsOnceAndACardOpensOnlyWhileHeld()
    {
        User user = NewPlayer(D("ScratcherConfig", D(
            "Scratchers", L(D("Key", "Gold", "Prizes", L(D("Weight", 0L, "Name", "Credits", "Count", 1L), D("Weight", 1L, "Name", "Credits", "Count", 700L)))),
            "Events", L(D("Name", "Fest", "Scratchers", L("Gold"), "FreeGrants", L(D("Scratcher", "Gold", "Count", 1L)))))));
        double credits = user.Credits;

        ScratcherEventManager.Instance.CheckForFreeGrants();
        ScratcherEventManager.Instance.CheckForFreeGrants();
        Assert.Equal(1, user.GetResource("Scratcher_Gold").Count);
        Assert.Equal(700, ScratcherManager.Instance.OpenScratcher("Gold").Count);
        Assert.Equal(credits + 700, user.Credits);
        Assert.Null(ScratcherManager.Instance.OpenScratcher("Gold"));
        Assert.Equal(credits + 700, user.Credits);
    }
}
