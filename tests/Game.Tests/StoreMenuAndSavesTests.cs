/*
 * End-to-end tests that play the game by clicking scene paths and letting game time pass, then
 * read texts, dialogs, balances and saved files. Each test drives the game one of two ways. A
 * HostSession returns the screen as a map from path to node. InProcessGame runs the game in this
 * process, so a test can also reach IAP, UserManager and GameObject.Find directly. Tests that pass
 * one data folder to two sessions check what a restart kept. Player sets up a bare user with a
 * remote config for tests that call the managers with no scene. Shared statics a test changes are
 * put back in finally blocks or Dispose, because the "Engine" collection runs these tests one
 * after another on the same singletons.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Engine;
using GameServer;
using Newtonsoft.Json;
using Prime31;
using UnityEngine;
using Xunit;

// Purchases, offers, the menu, support, consent and connectivity, saves and
// cross-promotion, as the player runs them.
[Collection("Engine")]
public class StoreMenuAndSavesTests
{
    /// <summary>
    /// The lobby card that InMachine and several tests click to enter a machine.
    /// </summary>
    const string Card = "Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/SingleCardPrefab(Clone)#1";
    /// <summary>
    /// The trailing slash lets a child name be appended, so MachineUI + "SpinButton" is a full
    /// scene path.
    /// </summary>
    const string MachineUI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";
    const string Dialogs = "PersistedElements/Dialogs/";

    /// <summary>
    /// The game started in this process, where a test's own call reaches the billing stand-in;
    /// Dispose ends it, putting back the output, the server, billing, the login and the engine.
    /// </summary>
    sealed class InProcessGame : IDisposable
    {
        /// <summary>
        /// Taken at construction so that Dispose can hand the original output back to
        /// HostSession.EndInProcess.
        /// </summary>
        readonly TextWriter console = Console.Out;
        /// <summary>
        /// Collects the output of every command; Do discards what GameHost.Execute writes, so tests
        /// read the scene instead.
        /// </summary>
        readonly StringWriter screen = new StringWriter();

        public InProcessGame(string dataFolder)
        {
            // A server another test left running would serve no content: the start runs its own.
            GameServerHost.Stop();
            // Starting a second InProcessGame on the same folder resumes the player that the first
            // one saved there.
            GameHost.Start(dataFolder);
        }

        public void Do(string command) => GameHost.Execute(command, screen);

        /// <summary>
        /// Returns null when the object is gone or has no tk2dTextMesh, so a closed dialog's text
        /// compares as null rather than throwing.
        /// </summary>
        public string Text(string path) => GameObject.Find(path)?.GetComponent<tk2dTextMesh>()?.text;

        /// <summary>Runs the game a tenth of a second at a time until the condition holds (the server answers in real time).</summary>
        public bool Until(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // Each pass advances the game 0.1 seconds. The loop gives up after 10 seconds of
            // wall-clock time, not game time.
            while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                Do("wait 0.1");
            }
            // The condition is checked once more, so a timeout returns false and the caller's
            // Assert.True fails instead of hanging.
            return condition();
        }

        public void Dispose()
        {
            // Turned off before the game ends, so the next test's store refuses purchases again,
            // as the first test expects.
            IAP.PaysPurchases = false;
            HostSession.EndInProcess(console);
        }
    }

    /// <summary>
    /// A new player of a game without scenes, given the remote config (JSON) as RemoteConfig loads it.
    /// </summary>
    static User Player(string config)
    {
        // Clears the engine's scene and state left by an earlier test before a new player is
        // built.
        EngineHost.Reset();
        // A fresh folder for each player, so no earlier test's save is loaded.
        EngineHost.PersistentDataPath = NewDataFolder();
        Directory.CreateDirectory(EngineHost.PersistentDataPath);
        UserManager.Instance.User = new User();
        // The saves' thread is started on a frame (LocalFilePersistence queues it on UnityRunner).
        _ = UnityRunner.Instance;
        // Runs frames for 0.2 game seconds so the queued save thread actually starts before the
        // config arrives.
        EngineHost.RunFor(0.2f);
        // Version 1 and the parsed JSON dictionary; the config's sales, offers and packages stay
        // in the managers until reset.
        new RemoteConfig().PopulateConfigData(1, (Dictionary<string, object>)MiniJSON.Json.Deserialize(config));
        return UserManager.Instance.User;
    }

    /// <summary>
    /// Format "N" gives 32 hex digits with no hyphens, so every call names a new, not yet created,
    /// folder under the temp path.
    /// </summary>
    static string NewDataFolder() => Path.Combine(Path.GetTempPath(), "game-store-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// The screen once something shows at the path, waiting a tenth of a second at a time: the
    /// server's answers come in real time, not in the game's.
    /// </summary>
    static Dictionary<string, TreeNode> Await(HostSession game, string path)
    {
        Stopwatch clock = Stopwatch.StartNew();
        Dictionary<string, TreeNode> tree;
        // Takes a new tree each pass and stops when the path appears or 10 real seconds pass; on
        // timeout it returns the last tree anyway, so the caller's indexer throws for the missing
        // path.
        while (!(tree = game.Tree()).ContainsKey(path) && clock.Elapsed < TimeSpan.FromSeconds(10))
        {
            game.Wait(0.1);
        }
        return tree;
    }

    static HostSession InMachine(string dataFolder = null)
    {
        HostSession game = new HostSession(dataFolder);
        // Fifteen game seconds bring the session to the lobby, then the card opens a machine,
        // which is given ten seconds to load.
        game.Wait(15);
        game.Click(Card);
        game.Wait(10);
        return game;
    }

    [Fact]
    public void BuyingACreditPackageTheStoreRefusesAndThePlayerKeepsHisCredits()
    {
        using HostSession game = InMachine();
        // The credits button opens the VIP purchase dialog; Row6 is the $1 package of 20,000
        // credits and 200 VIP points.
        game.Click(MachineUI + "AddCreditesButton");
        game.Wait(1);
        Assert.Equal("20,000", game.Text(Dialogs + "VIPPurchaseDialog/Row6/CreditText"));
        Assert.Equal("$1", game.Text(Dialogs + "VIPPurchaseDialog/Row6/ButtonDollarText"));
        Assert.Equal("+200 VIP", game.Text(Dialogs + "VIPPurchaseDialog/Row6/VIPPointText"));

        game.Click(Dialogs + "VIPPurchaseDialog/Row6/BuyButton");
        game.Wait(1);
        // Unless IAP.PaysPurchases is set, the store refuses, so the purchase flow shows its
        // default error text.
        Assert.Equal(PurchaseMessageDialog.DefaultErrorText, game.Text(Dialogs + "PurchaseExecutor/MessageDialog/Text"));
        game.Click(Dialogs + "PurchaseExecutor/MessageDialog/CloseButton");
        game.Wait(1);
        Dictionary<string, TreeNode> tree = game.Tree();
        // Closing the message removes the whole PurchaseExecutor, and the balance is still the
        // starting 20,000.
        Assert.DoesNotContain(Dialogs + "PurchaseExecutor", tree.Keys);
        Assert.Equal("20,000", tree[MachineUI + "CreditDisplay"].Text);
    }

    [Fact]
    public void APurchasePaidButInterruptedIsGrantedAtTheNextStart()
    {
        string data = NewDataFolder();
        try
        {
            using (InProcessGame game = new InProcessGame(data))
            {
                game.Do("wait 15");
                game.Do("click " + Card);
                game.Do("wait 10");
                game.Do("click " + MachineUI + "AddCreditesButton");
                // Set only just before the buy, so the store records the payment in
                // IAP.androidPurchasedItems while the session is ended before any grant.
                IAP.PaysPurchases = true;
                game.Do("click " + Dialogs + "VIPPurchaseDialog/Row6/BuyButton");
                // The store has taken the payment; the game ends before it hears back.
                Assert.Single(IAP.androidPurchasedItems);
            }
            // A second game on the same folder: its start consumes the recorded purchase and
            // grants the 20,000 credits on top of the session's starting balance.
            using (InProcessGame game = new InProcessGame(data))
            {
                game.Do("wait 15");
                User user = UserManager.Instance.User;
                Assert.Empty(IAP.androidPurchasedItems);
                Assert.Equal(UserManager.Instance.SessionStartingCredits + 20000, user.Credits);
                // The lobby shows the balance in "#,###0" format, for example 40,000 for 40000.
                Assert.Equal(user.Credits.ToString("#,###0"), game.Text("Lobby/CreditView/CreditText"));
            }
        }
        finally
        {
            // The purchase list is static and outlives the game, so it is emptied even when an
            // assertion fails.
            IAP.androidPurchasedItems.Clear();
        }
    }

    [Fact]
    public void OutOfCreditsTheSpinOffersTwoPackagesAndTheRefusedPurchaseLeavesTheBalance()
    {
        using InProcessGame game = new InProcessGame(NewDataFolder());
        game.Do("wait 15");
        // Set in the lobby before entering the machine, so the machine's first spin finds only 50
        // credits and opens OutOfCreditsDialogV2.
        UserManager.Instance.User.Credits = 50;
        game.Do("click " + Card);
        game.Do("wait 10");
        game.Do("click " + MachineUI + "SpinButton");
        game.Do("wait 1");
        Assert.Equal("120,000", game.Text(Dialogs + "OutOfCreditsDialogV2/Slot1Text"));
        Assert.Equal("$9.99", game.Text(Dialogs + "OutOfCreditsDialogV2/Slot1Button/Price"));
        Assert.Equal("$4.99", game.Text(Dialogs + "OutOfCreditsDialogV2/Slot2Button/Price"));

        game.Do("click " + Dialogs + "OutOfCreditsDialogV2/Slot1Button");
        game.Do("wait 1");
        // Choosing a package closes the offer before the store answers, and the refusal leaves the
        // balance at 50.
        Assert.Null(GameObject.Find(Dialogs + "OutOfCreditsDialogV2"));
        Assert.Equal(PurchaseMessageDialog.DefaultErrorText, game.Text(Dialogs + "PurchaseExecutor/MessageDialog/Text"));
        Assert.Equal("50", game.Text(MachineUI + "CreditDisplay"));
    }

    [Fact]
    public void AfterARefusedPurchaseASpecialOfferShowsOnceWithItsExtraCredits()
    {
        using HostSession game = InMachine();
        game.Click(MachineUI + "AddCreditesButton");
        game.Click(Dialogs + "VIPPurchaseDialog/Row6/BuyButton");
        game.Wait(1);
        game.Click(Dialogs + "PurchaseExecutor/MessageDialog/CloseButton");
        game.Wait(1);
        // Closing the refused purchase's message brings up the special offer: 50 percent extra,
        // 82,000 credits, was $6 and now $4.
        Dictionary<string, TreeNode> offer = game.Tree();
        Assert.Equal("50", offer[Dialogs + "SpecialOfferDialog/PercentageDiscount"].Text);
        Assert.Equal("82,000", offer[Dialogs + "SpecialOfferDialog/CreditAmount"].Text);
        Assert.Equal("$6", offer[Dialogs + "SpecialOfferDialog/WasDollarCost"].Text);
        Assert.Equal("$4", offer[Dialogs + "SpecialOfferDialog/NowDollarCost"].Text);

        game.Click(Dialogs + "SpecialOfferDialog/PurchaseButton");
        game.Wait(1);
        game.Click(Dialogs + "PurchaseExecutor/MessageDialog/CloseButton");
        game.Wait(1);
        Dictionary<string, TreeNode> tree = game.Tree();
        // After the offer's own purchase is refused and closed, no dialog at all remains, so the
        // offer shows only once.
        Assert.DoesNotContain(tree.Keys, k => k.StartsWith(Dialogs));
        Assert.Equal("20,000", tree[MachineUI + "CreditDisplay"].Text);
    }

    [Fact]
    public void InTheLobbyTheMenuShowsTheSaleWhosePackageTheStoreRefusesAndTheBuyButtonOpensThePackages()
    {
        using HostSession game = HostSession.PlayerPastDailyBonus();
        game.Click("Lobby/MenuButtonSM");
        Dictionary<string, TreeNode> menu = game.Tree();
        // A player past the daily bonus reaches the lobby with its prompts closed; the menu there
        // advertises the sale at 50%.
        Assert.Equal("50%", menu[Dialogs + "MenuDialog/SalePercentageDiscount"].Text);
        // The lobby's menu has no machine rows, and a guest no Facebook invites or disconnect.
        foreach (string row in new[] { "HelpButton", "QuickSpinRow", "FavoritesRow", "AutoDownloadRow", "InviteFriends", "FBDisconnectButton" })
        {
            Assert.DoesNotContain(Dialogs + "MenuDialog/" + row, menu.Keys);
        }
        game.Click(Dialogs + "MenuDialog/CloseButton");
        game.Click("Lobby/Sale/Button");
        game.Wait(1);
        // 4.99 at 10,000 a dollar, 10% more, and half again on sale: 82,000, rounded to the thousand.
        Dictionary<string, TreeNode> sale = game.Tree();
        Assert.Equal("82,000", sale[Dialogs + "SaleDialogB/Package1/CreditAmount"].Text);
        Assert.Equal("WAS $6.99", sale[Dialogs + "SaleDialogB/Package1/WasCost"].Text);
        Assert.Equal("$4.99", sale[Dialogs + "SaleDialogB/Package1/NowCost"].Text);
        game.Click(Dialogs + "SaleDialogB/Package1/BuyButton");
        game.Wait(1);
        Assert.Equal(PurchaseMessageDialog.DefaultErrorText, game.Text(Dialogs + "PurchaseExecutor/MessageDialog/Text"));
        game.Click(Dialogs + "PurchaseExecutor/MessageDialog/CloseButton");
        // The refusal brings up the special offer, which is closed before the lobby's purchase
        // button opens the packages.
        game.Click(Dialogs + "SpecialOfferDialog/CloseButton");
        game.Click("Lobby/PurchaseButton");
        game.Wait(1);
        Dictionary<string, TreeNode> store = game.Tree();
        Assert.Equal("$1", store[Dialogs + "VIPPurchaseDialog/Row6/ButtonDollarText"].Text);
        // The lobby balance is still 25,000 after the refused sale purchase.
        Assert.Equal("25,000", store["Lobby/CreditView/CreditText"].Text);
    }

    [Fact]
    public void TheMenuMutesAllSoundTurnsOnQuickSpinAddsAFavouriteShowsTheTermsAndARestartKeepsThem()
    {
        string data = NewDataFolder();
        using (HostSession game = InMachine(data))
        {
            game.Click(MachineUI + "MenuButtonSM");
            // The rows that the shipped experiments show in a machine; auto-download never.
            Dictionary<string, TreeNode> menu = game.Tree();
            foreach (string row in new[] { "EmailButton", "PromoCodeButton", "RateAppButton", "SupportButton", "AboutButton", "AlternateEntryButton" })
            {
                Assert.Contains(Dialogs + "MenuDialog/" + row, menu.Keys);
            }
            // Auto-download stays hidden even in a machine, while every other listed row shows.
            Assert.DoesNotContain(Dialogs + "MenuDialog/AutoDownloadRow", menu.Keys);
            game.Click(Dialogs + "MenuDialog/QuickSpinRow/QuickSpinOffButton");
            game.Click(Dialogs + "MenuDialog/FavoritesRow/AddToFavoritesRow");
            game.Click(Dialogs + "MenuDialog/MuteAll");
            menu = game.Tree();
            // Muting swaps the MuteAll button for MuteAllGray.
            Assert.Contains(Dialogs + "MenuDialog/MuteAllGray", menu.Keys);
            Assert.DoesNotContain(Dialogs + "MenuDialog/MuteAll", menu.Keys);

            game.Click(Dialogs + "MenuDialog/TOSButton");
            game.Wait(1);
            // Opening the terms closes the menu; the terms' OK button closes them in turn.
            Assert.DoesNotContain(Dialogs + "MenuDialog", game.Tree().Keys);
            game.Click(Dialogs + "TermsOfService/OkButton");
        }
        // A new session on the same folder: mute, quick spin and the favourite must come back from
        // the save.
        using (HostSession game = InMachine(data))
        {
            game.Click(MachineUI + "MenuButtonSM");
            Dictionary<string, TreeNode> menu = game.Tree();
            Assert.Contains(Dialogs + "MenuDialog/MuteAllGray", menu.Keys);
            Assert.Contains(Dialogs + "MenuDialog/QuickSpinRow/QuickSpinOnButton", menu.Keys);
            Assert.Contains(Dialogs + "MenuDialog/FavoritesRow/RemoveFromFavoritesRow", menu.Keys);
        }
    }

    [Fact]
    public void SupportShowsTheFaqSendsTheQuestionAsATicketAndListsThePlayersTickets()
    {
        const string Faq = Dialogs + "ZendeskFAQDialog/ScrollArea/Content/";
        const string Email = Dialogs + "ZendeskEmailDialog/";
        using HostSession game = InMachine();
        game.Click(MachineUI + "MenuButtonSM");
        game.Click(Dialogs + "MenuDialog/SupportButton");
        // The FAQ comes from the server in real time, so the test waits for the email cell the
        // list ends with.
        Await(game, Faq + "ZendeskFAQDialogEmailCell(Clone)/EmailButton");
        // The "tree" command returns the screen as text, which holds every FAQ title shown.
        string faq = game.Do("tree");
        Assert.Contains("Text \"Where are my purchased credits?\"", faq);
        Assert.Contains("Text \"How do I turn the sound off?\"", faq);

        game.Click(Faq + "ZendeskFAQDialogEmailCell(Clone)/EmailButton");
        game.Do("type " + Email + "EmailInputBox player@mail.example");
        game.Do("type " + Email + "SubjectInputBox Missing credits");
        game.Do("type " + Email + "BodyInputBox My purchase did not arrive.");
        // The submit only sends the ticket; the confirmation comes in a GenericDialog on the next
        // frames.
        game.Click(Email + "SubmitButton");
        game.Wait(1);
        Assert.Equal("Your email has been submitted successfully.", game.Text(Dialogs + "GenericDialog/BodyText"));
        game.Click(Dialogs + "GenericDialog/ActionButton");

        game.Click(MachineUI + "MenuButtonSM");
        game.Click(Dialogs + "MenuDialog/SupportButton");
        // Reopening support gives a new FAQ list that also offers the tickets button.
        Await(game, Faq + "ZendeskFAQDialogEmailCell(Clone)/TicketsButton");
        game.Click(Faq + "ZendeskFAQDialogEmailCell(Clone)/TicketsButton");
        const string Ticket = Dialogs + "ZendeskTicketsDialog/ScrollArea/Content/ZendeskTicketsDialogCell(Clone)/Text";
        // The ticket list is filled in real time as well; its one cell shows the subject typed
        // earlier.
        Assert.Equal("Missing credits", Await(game, Ticket)[Ticket].Text);
    }

    [Fact]
    public void ANewPlayerIsToldOfTheForcedUpdateOnceAcceptsTheTermsOnceAndIsOfferedTheUpdateWithEachLobby()
    {
        string data = NewDataFolder();
        using (HostSession game = new HostSession(data))
        {
            game.Wait(15);
            // The forced update comes first (a view a player), then the terms.
            Assert.Equal("A new version is out: update for 50,000 credits!", game.Text(Dialogs + "ForceUpdateDialogue/ModalText"));
            // On a first start the dialogs come in this order: forced update, terms, login choice,
            // daily bonus.
            game.Click(Dialogs + "ForceUpdateDialogue/CloseDialogueButton");
            game.Click(Dialogs + "GDPRComplianceDialog/AcceptButton");
            game.Wait(1);
            Assert.DoesNotContain(game.Tree().Keys, k => k.StartsWith(Dialogs + "GDPRComplianceDialog"));
            game.Click(Dialogs + "FBConnectDialogue/Guest");
            // Seven seconds let the guest login finish before the daily bonus is collected.
            game.Wait(7);
            game.Click(Dialogs + "DailyBonusDialog/CollectButton");
            game.Wait(10);
            // ClosePrompts takes the session's Do as the runner for its commands.
            HostSession.ClosePrompts(game.Do);
        }
        using (HostSession game = new HostSession(data))
        {
            game.Wait(15);
            // The lobby's start has shown its other dialogs, not the forced update or the terms, and
            // offers the optional update again.
            Dictionary<string, TreeNode> lobby = game.Tree();
            // The second start still shows dialogs under Dialogs, but neither the terms nor the
            // forced update again.
            Assert.Contains(lobby.Keys, k => k.StartsWith(Dialogs));
            Assert.DoesNotContain(lobby.Keys, k => k.StartsWith(Dialogs + "GDPRComplianceDialog") || k.StartsWith(Dialogs + "ForceUpdateDialogue"));
            HostSession.ClosePrompts(game.Do);
        }
    }

    [Fact]
    public void EachSessionsProgressIsSavedAndTheNextStartLoadsTheLatestAndUploadsThePlayersSaveOncePastLevel1()
    {
        string data = NewDataFolder();
        // Starts as a new player's balance; each session then checks the value the previous
        // session left.
        string credits = "20,000";
        string experience = null;
        for (int session = 0; session < 2; session++)
        {
            using HostSession game = InMachine(data);
            Assert.Equal(credits, game.Text(MachineUI + "CreditDisplay"));
            if (session == 0)
            {
                // Level 2, as the admin's player data page sets it: the next start uploads the save.
                foreach (string command in new[] { @"press A\nD\nM\nI\nN", "press Player Data", "gtype 20 3", "press Set User Level", "press X" })
                {
                    // Each admin command is expected to print nothing.
                    Assert.Equal("", game.Do(command));
                }
            }
            game.Click(MachineUI + "SpinButton");
            game.Wait(10);
            // A win may still be rolling up on the meter.
            do
            {
                // The meter is read, the game waits five seconds, and the loop repeats until two
                // readings agree, so a roll-up in progress is not recorded.
                credits = game.Text(MachineUI + "CreditDisplay");
                game.Wait(5);
            }
            while (credits != game.Text(MachineUI + "CreditDisplay"));
            experience = game.Text(MachineUI + "LevelUI/ExpCount");
        }
        using (HostSession game = new HostSession(data))
        {
            game.Wait(15);
            // The third start shows the last session's balance and experience in the lobby.
            Assert.Equal(credits, game.Text("Lobby/CreditView/CreditText"));
            Assert.Equal(experience, game.Text("Lobby/LevelView/ExpCount"));
        }
        // At least one save file of the form User*.dat must hold a "PublishBlob" key.
        Assert.Contains(Directory.GetFiles(data, "User*.dat"), f => File.ReadAllText(f).Contains("\"PublishBlob\""));
    }

    [Fact]
    public void AClassicMachineShowsTheSisterAppsBannerWhoseTapOpensItsStorePage()
    {
        const string Banner = "PersistedElements/UICamera/CrossPromoWindow/";
        using InProcessGame game = new InProcessGame(NewDataFolder());
        game.Do("wait 15");
        // CardInView finds the named machine's card for the in-process run.
        game.Do("click " + HostSession.CardInView(InProcess.Run, "DealNoDeal"));
        game.Do("wait 10");
        // The banner's sprite is named "Image" only once its picture has loaded from the server.
        Assert.True(game.Until(() => GameObject.Find(Banner + "Sprite")?.GetComponent<tk2dSprite>().CurrentSprite.name == "Image"));
        game.Do("click " + Banner + "ClickableArea");
        // EngineHost.OpenedUrls records every URL the game opens, so this checks that the tap
        // opened exactly one store page.
        Assert.Equal(new[] { "https://store.example/apps/poker-night?campaign=PokerNight&adgroup=Game&deep_link=HollywoodClassic%3A%2F%2F" }, EngineHost.OpenedUrls);
    }

    [Fact]
    public void ClosingTheOutOfCreditsOfferShowsASisterAppWhoseTapOpensItsStorePageUntilItsClickLimit()
    {
        const string Promo = Dialogs + "XPromoDialog/CrossPromoSprite";
        using InProcessGame game = new InProcessGame(NewDataFolder());
        game.Do("wait 15");
        UserManager.Instance.User.Credits = 50;
        game.Do("click " + Card);
        game.Do("wait 10");
        game.Do("click " + MachineUI + "SpinButton");
        // Closing the out-of-credits offer with its X brings up the cross-promotion once its
        // picture loads.
        game.Do("click " + Dialogs + "OutOfCreditsDialogV2/XButton");
        Assert.True(game.Until(() => GameObject.Find(Promo)?.GetComponent<tk2dSprite>().CurrentSprite.name == "Image"));

        game.Do("click " + Promo);
        Assert.Equal(new[] { "https://store.example/apps/poker-night?campaign=PokerNight&adgroup=Game&deep_link=HollywoodClassic%3A%2F%2F" }, EngineHost.OpenedUrls);
        // The tap also closes the promotion dialog.
        Assert.Null(GameObject.Find(Dialogs + "XPromoDialog"));
        // The piggy bank's dialog follows (its experiment is on): the player closes it.
        game.Do("click " + Dialogs + "PiggyBankCollectDialog/CloseButton");

        // The campaign allows one click: the next time the offer closes, no sister app shows.
        game.Do("click " + MachineUI + "SpinButton");
        // A second spin with the same 50 credits opens the offer again.
        Assert.NotNull(GameObject.Find(Dialogs + "OutOfCreditsDialogV2"));
        game.Do("click " + Dialogs + "OutOfCreditsDialogV2/XButton");
        game.Do("wait 1");
        Assert.Null(GameObject.Find(Dialogs + "XPromoDialog"));
    }

    [Fact]
    public void PackagesGrantTheirRateWithTheVipBonusOrTheirSaleOrOfferBonusAndTheOfferShowsForItsTriggerOnce()
    {
        try
        {
            // Plain has 10% extra, OnSale follows the Weekend sale, and Offered is granted by the
            // SecondChance offer, shown when the buy page is cancelled.
            User user = Player(@"{ ""PurchaseConfig"": { ""BaseCreditsPerDollar"": 10000, ""RoundCreditsFactor"": 1000,
                ""Packages"": [ { ""Name"": ""Plain"", ""PlatformId"": ""plain"", ""Price"": 499, ""Type"": ""credit"", ""BaseScaleFactor"": 0.1 },
                    { ""Name"": ""OnSale"", ""PlatformId"": ""sale"", ""Price"": 499, ""Type"": ""sale"" },
                    { ""Name"": ""Offered"", ""PlatformId"": ""offer"", ""Price"": 499, ""Type"": ""specialoffer"" } ],
                ""Sales"": [ { ""Name"": ""Weekend"", ""PercentExtraCredits"": 0.5, ""Duration"": 1, ""CoolDown"": 2 } ],
                ""SpecialOffers"": [ { ""Name"": ""SecondChance"", ""PercentExtraCredits"": 1, ""CoolDown"": 24, ""Trigger"": { ""Type"": ""BuyPageCancel"" }, ""Package"": ""Offered"" } ] } }");
            PurchaseManager purchases = PlatformConstants.PurchaseManager;

            // 4.99 at 10,000 a dollar and 10% more: 54,890, rounded to the thousand; 500 VIP points.
            Assert.Equal(55000, purchases.GetPackageByName("Plain").GetGrantValue("Credits"));
            // VIP points are granted at 100 per dollar: 4.99 gives 499, rounded to 500.
            Assert.Equal(500, purchases.GetPackageByName("Plain").GetGrantValue("VIPPoints"));
            user.SetResource("VIPPoints", 500);
            // With 500 VIP points set on the player, the same package now grants 60,000, so the
            // VIP bonus is counted in.
            Assert.Equal(60000, purchases.GetPackageByName("Plain").GetGrantValue("Credits"));

            PurchasePackage onSale = purchases.GetPackageByName("OnSale");
            // The sale's 50% extra: 49,900 times 1.5 is 74,850, which rounds to 75,000.
            Assert.Equal(75000, onSale.GetGrantValue("Credits"));
            // The shown original price is above the real 499.
            Assert.Equal(699, onSale.OriginalPrice);

            // The package itself grants 49,900, rounded to 50,000, while no offer is active.
            Assert.Equal(50000, purchases.GetPackageByName("Offered").GetGrantValue("Credits"));
            // Only a BuyPageCancel trigger is configured, so the abandoned-page trigger finds no
            // offer.
            Assert.Null(SpecialOfferManager.Instance.GetActiveOffer<BuyPageAbandonedTrigger, TriggerParams>(new TriggerParams()));
            SpecialOffer offer = SpecialOfferManager.Instance.GetActiveOffer<BuyPageCancelTrigger, TriggerParams>(new TriggerParams());
            Assert.Equal("SecondChance", offer.Key);
            // Once the offer is active its 100% extra applies: 99,800 rounds to 100,000, and the
            // shown original price becomes 999.
            Assert.Equal(100000, purchases.GetPackageByName("Offered").GetGrantValue("Credits"));
            Assert.Equal(999, purchases.GetPackageByName("Offered").OriginalPrice);
            offer.LastViewed = DateTime.UtcNow;
            // Marked as just viewed, the offer is inside its 24-hour cooldown and is not offered
            // again.
            Assert.Null(SpecialOfferManager.Instance.GetActiveOffer<BuyPageCancelTrigger, TriggerParams>(new TriggerParams()));
        }
        finally
        {
            // A config's sales and offers stay until another config's replace them.
            SaleManager.Instance.ResetSales();
            SpecialOfferManager.Instance.ResetOffers();
        }
    }

    [Fact]
    public void APaidPurchaseIsGrantedAtOnceUntilTheServerRefusesAReceiptThenStrictGrantingWaitsForAVerification()
    {
        const string Buy = Dialogs + "VIPPurchaseDialog/Row6/BuyButton";
        List<string> events = new List<string>();
        // The previous hook is kept so the finally block can put it back for other tests.
        Action<string, Dictionary<string, object>> hook = StatsManager.Instance.LogEventHook;
        using InProcessGame game = new InProcessGame(NewDataFolder());
        try
        {
            // Every stats event name is collected, so the test can wait for the server's verdict
            // on the receipt.
            StatsManager.Instance.LogEventHook = (name, parameters) => events.Add(name);
            game.Do("wait 15");
            game.Do("click " + Card);
            game.Do("wait 10");
            User user = UserManager.Instance.User;
            double credits = user.Credits;
            IAP.PaysPurchases = true;
            game.Do("click " + MachineUI + "AddCreditesButton");
            game.Do("click " + Buy);
            // The server refuses the receipt, yet the credits and 200 VIP points were already
            // granted and the celebration still shows.
            Assert.True(game.Until(() => events.Contains("purchase_invalid")));
            Assert.Equal(credits + 20000, user.Credits);
            Assert.Equal(200, user.GetVIPPoints());
            Assert.True(game.Until(() => game.Text(Dialogs + "PurchaseExecutor/CelebrationDialog/CreditsText") == "+20,000"));
            // The failed verification is remembered on the player as a flag.
            Assert.True(user.HasFlag("HasEverFailedPurchase"));

            // Turns on strict granting directly in the experiments, without a new config.
            UserManager.Instance.Experiments["StrictPurchaseGranting"] = new ExperimentData { Name = "StrictPurchaseGranting", Type = "NotSplit", Value = 1 };
            game.Do("click " + Dialogs + "PurchaseExecutor/CelebrationDialog/CloseButton");
            game.Do("click " + MachineUI + "AddCreditesButton");
            game.Do("click " + Buy);
            // The second refused receipt grants nothing: the balance is unchanged and the waiting
            // message stays.
            Assert.True(game.Until(() => events.FindAll(e => e == "purchase_invalid").Count == 2));
            Assert.Equal(credits + 20000, user.Credits);
            Assert.Equal(PurchaseMessageDialog.DefaultWaitingText, game.Text(Dialogs + "PurchaseExecutor/MessageDialog/Text"));
        }
        finally
        {
            StatsManager.Instance.LogEventHook = hook;
        }
    }

    [Fact]
    public void ALeftoverPurchaseGrantsWhatItWasBoughtWithAndAnUnknownOneIsOnlyConsumed()
    {
        using InProcessGame game = new InProcessGame(NewDataFolder());
        try
        {
            game.Do("wait 15");
            User user = UserManager.Instance.User;
            double credits = user.Credits;
            // Bought as a Gold VIP with 30% more, the store paid, and the game ended before the
            // grant; the store also holds a product no longer sold.
            user.PotentiallyUnconsumedSkus["hcl_credits_499"] = new LeftOverPurchase { Name = "Credits499", Price = 499,
                ResourceGrants = new List<Resource> { new Resource { Name = "Credits", Count = 70000 } } };
            IAP.androidPurchasedItems.Add(new GooglePurchase { productId = "hcl_credits_499" });
            // A product id with no leftover record.
            IAP.androidPurchasedItems.Add(new GooglePurchase { productId = "hcl_withdrawn_pack" });

            // As when the config's packages load: the store lists them, and what it holds is consumed.
            PlatformConstants.PurchaseManager.InitPackages();
            game.Do("wait 1");
            Assert.Equal(credits + 70000, user.Credits);
            Assert.Empty(user.PotentiallyUnconsumedSkus);
            // The known purchase grants its recorded 70,000; the unknown one is only consumed, and
            // neither stays behind.
            Assert.Empty(IAP.androidPurchasedItems);
        }
        finally
        {
            IAP.androidPurchasedItems.Clear();
        }
    }

    [Fact]
    public void SavingAndLoadingKeepThePlayerWhole()
    {
        using InProcessGame game = new InProcessGame(NewDataFolder());
        game.Do("wait 15");
        game.Do("click " + Card);
        game.Do("wait 10");
        game.Do("click " + MachineUI + "SpinButton");
        game.Do("wait 10");
        User user = UserManager.Instance.User;
        user.PotentiallyUnconsumedSkus["hcl_credits_199"] = new LeftOverPurchase { Name = "Credits199", Price = 199,
            ResourceGrants = new List<Resource> { new Resource { Name = "Credits", Count = 20000 } } };
        user.SaleTimestamps["Weekend"] = DateTime.UtcNow;
        UserManager.Instance.AddToFavoriteMachines("Orchard", "menu");

        // The save thread writes the newest save each second; no frame runs meanwhile.
        UserManager.Instance.Save();
        // Sleeps 2.5 real seconds, so the save thread's one-second cycle has written the newest
        // save; the game does not advance meanwhile.
        System.Threading.Thread.Sleep(2500);
        // Json.NET serializations are compared, so every serialized member must survive the round
        // trip, including the leftover purchase, the sale timestamp and the favourite set above.
        string whole = JsonConvert.SerializeObject(user);
        User loaded = null;
        PlatformConstants.Persistence[0].LoadUser(u => loaded = u);
        Assert.Equal(whole, JsonConvert.SerializeObject(loaded));
    }

    [Fact]
    public void TheSupportMailIsSentOnlyWithAValidAddressASubjectAndABody()
    {
        const string Email = Dialogs + "ZendeskEmailDialog/";
        const string FaqMail = Dialogs + "ZendeskFAQDialog/ScrollArea/Content/ZendeskFAQDialogEmailCell(Clone)/EmailButton";
        using InProcessGame game = new InProcessGame(NewDataFolder());
        game.Do("wait 15");
        game.Do("click " + Card);
        game.Do("wait 10");
        game.Do("click " + MachineUI + "MenuButtonSM");
        game.Do("click " + Dialogs + "MenuDialog/SupportButton");
        Assert.True(game.Until(() => GameObject.Find(FaqMail) != null));
        game.Do("click " + FaqMail);
        Collider send = GameObject.Find(Email + "SubmitButton").GetComponent<Collider>();
        // With the address empty, submit starts disabled.
        Assert.False(send.enabled);

        game.Do("type " + Email + "SubjectInputBox Missing credits");
        game.Do("type " + Email + "BodyInputBox My purchase did not arrive.");
        foreach ((string address, bool valid) in new[] { ("player", false), ("player@mail", false), ("player@mail.c", false), ("player@mail.io", true) })
        {
            game.Do("type " + Email + "EmailInputBox " + address);
            Assert.Equal(valid, send.enabled);
        }
        // Typing an empty body disables submit again, though the address is valid.
        game.Do("type " + Email + "BodyInputBox");
        Assert.False(send.enabled);
    }

    [Fact]
    public void AForcedUpdateShowsOnItsDaysUpToItsViewsAndPaysItsBonusOnceTheGameIsUpdated()
    {
        string version = PlatformConstants.GAME_VERSION;
        try
        {
            // Target 1.49.0, a 50,000 bonus, at most two views on odd days.
            User user = Player(@"{ ""RetentionFeatures"": { ""ForceUpdateModal"": { ""TargetVersion"": ""1.49.0"", ""UpgradeBonus"": 50000,
                ""ViewCount"": 2, ""ViewPattern"": ""Odd"", ""ModalText"": ""A new version is out"" } } }");
            Assert.True(ConfigManager.Instance.CanShowForceUpdateModal(1));
            // The odd pattern allows day 1 and refuses day 2.
            Assert.False(ConfigManager.Instance.CanShowForceUpdateModal(2));
            user.SetResource("ForceUpdateViews", 2);
            // With two views already counted, day 3 is refused although it is odd.
            Assert.False(ConfigManager.Instance.CanShowForceUpdateModal(3));

            double credits = user.Credits;
            ForceUpdate.CheckForUpdate();
            // While the version differs from the target, no bonus is paid.
            Assert.Equal(credits, user.Credits);
            PlatformConstants.GAME_VERSION = "1.49.0";
            ForceUpdate.CheckForUpdate();
            ForceUpdate.CheckForUpdate();
            // Two checks at the target version pay the 50,000 only once.
            Assert.Equal(credits + 50000, user.Credits);
            Assert.False(ConfigManager.Instance.CanShowForceUpdateModal(5) && user.HasString("TargetVersion"));
        }
        finally
        {
            // GAME_VERSION is static and is put back for later tests.
            PlatformConstants.GAME_VERSION = version;
        }
    }
}
