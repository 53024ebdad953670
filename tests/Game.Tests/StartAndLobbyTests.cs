/*
 * Drives the game through its start, its lobby and its machines, checking texts, sprites and which
 * scene paths exist. Most tests open a HostSession and steer it with waits, clicks and lookups by
 * scene path. Tests that must read or change live objects go through InProcess instead. InProcess
 * starts the game host in this process on a new temporary folder and feeds text commands to
 * GameHost.Execute, returning each command's captured output. Paths are built from the three
 * prefixes below, and a "#n" after a name picks one of several clones with that name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using GameServer;
using UnityEngine;
using Xunit;

// Startup and the lobby, played through the start as a player plays them.
[Collection("Engine")]
public class StartAndLobbyTests
{
    /// <summary>
    /// Prefix shared by every dialog path checked below, from the start-up greetings to the
    /// level-up and event dialogs.
    /// </summary>
    const string Dialogs = "PersistedElements/Dialogs/";
    /// <summary>
    /// Prefix of the cards on the lobby's page; the tests add the card prefab's clone name, with
    /// "#1" or "#2" to pick among cards of the same prefab.
    /// </summary>
    const string Cards = "Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/";
    /// <summary>
    /// Prefix of the open machine's controls: spin and bet buttons, the credit display and the
    /// level counter.
    /// </summary>
    const string MachineUI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";

    /// <summary>
    /// Two sessions on one data folder: the first spins once so the credits move off the starting
    /// 20,000, and the second starts offline, so its credits and experience can only come from what
    /// the first saved.
    /// </summary>
    [Fact]
    public void ANewPlayerReachesTheLobbyAndAReturningOneStartsWithTheCreditsSaved()
    {
        // Declared outside both using blocks so the second session can reopen the folder the first
        // wrote and compare against its credits.
        string data;
        string credits;
        using (HostSession game = new HostSession())
        {
            data = game.DataFolder;
            game.Wait(15);
            // A new player starts with 20,000 credits at level 1.
            Assert.Equal("20,000", game.Text("Lobby/CreditView/CreditText"));
            Assert.Equal("Level 1", game.Text("Lobby/LevelView/LevelText"));
            // Do("tree") returns the scene as text; finding a card's caption in it shows that the
            // lobby laid out its cards.
            Assert.Contains("Five reels of fruit", game.Do("tree"));
            game.Click("Lobby/VideoTab");
            game.Wait(1);
            // The first-indexed tall card on the Video tab; the other tests show it opens Meadow.
            game.Click(Cards + "TallCardPrefab(Clone)#1");
            game.Wait(10);
            game.Click(MachineUI + "SpinButton");
            game.Wait(10);
            credits = game.Text(MachineUI + "CreditDisplay");
            // One spin has earned 100 of the 5,000 experience points the counter shows for the
            // next level.
            Assert.Equal("$100/$5,000", game.Text(MachineUI + "LevelUI/ExpCount"));
        }
        // The returning player starts with no network.
        using (HostSession game = new HostSession(data))
        {
            // Set before the first wait, so none of this start runs with the network.
            game.Do("offline");
            game.Wait(15);
            Assert.Equal(credits, game.Text("Lobby/CreditView/CreditText"));
            // The lobby shows the same 100 of 5,000 that the machine showed in the first session.
            Assert.Equal("$100/$5,000", game.Text("Lobby/LevelView/ExpCount"));
            // The session's log must hold no exception from an offline start on saved data.
            Assert.DoesNotContain("Exception", game.Log);
        }
    }

    /// <summary>
    /// Closes each greeting in the order it queues; every click removes the dialog in front so the
    /// next one can show, and the waits give it time to appear.
    /// </summary>
    [Fact]
    public void TheLobbyGreetsANewPlayerWithTheUpdateConsentConnectTheDailyBonusNotificationsASisterAppTheSaleAndTheUpdateAgain()
    {
        using HostSession game = new HostSession();
        game.Wait(15);
        // The update offer is the first dialog a new player sees.
        Assert.Equal("A new version is out: update for 50,000 credits!", game.Text(Dialogs + "ForceUpdateDialogue/ModalText"));
        game.Click(Dialogs + "ForceUpdateDialogue/CloseDialogueButton");
        Dictionary<string, TreeNode> tree = game.Tree();
        // Consent comes before the connect dialog: its accept button is live while the connect
        // dialog is not yet in the tree.
        Assert.True(tree[Dialogs + "GDPRComplianceDialog/AcceptButton"].Button);
        Assert.DoesNotContain(Dialogs + "FBConnectDialogue", tree.Keys);
        game.Click(Dialogs + "GDPRComplianceDialog/AcceptButton");
        game.Wait(1);
        // Signing in as a guest leads on to the first day's bonus.
        game.Click(Dialogs + "FBConnectDialogue/Guest");
        game.Wait(6);
        Assert.Equal("DAY 1", game.Text(Dialogs + "DailyBonusDialog/StreakText"));
        // The first day's bonus is 5,000.
        Assert.Equal("5,000", game.Text(Dialogs + "DailyBonusDialog/TotalText"));
        game.Click(Dialogs + "DailyBonusDialog/CollectButton");
        game.Wait(10);
        // 20,000 starting credits plus the 5,000 bonus make 25,000.
        Assert.Equal("25,000", game.Text("Lobby/CreditView/CreditText"));
        Assert.Equal("Would you like to get extra rewards through notifications?", game.Text(Dialogs + "GenericYesNoDialog/BodyText"));
        game.Click(Dialogs + "GenericYesNoDialog/YesButton");
        // Read with no wait after the yes: the sister app's dialog is expected in the tree at
        // once.
        Assert.Equal("Image", game.Tree()[Dialogs + "XPromoDialog/CrossPromoSprite"].Sprite);
        game.Click(Dialogs + "XPromoDialog/XButton");
        game.Wait(1);
        // The sale that began as the lobby opened: half again the credits, for two days.
        tree = game.Tree();
        Assert.Equal("50%", tree[Dialogs + "SaleDialogB/PercentageDiscount"].Text);
        // Two days are 48 hours, and the waits so far add up to 33, under a minute, so the timer
        // still reads 47:59 and some seconds.
        Assert.StartsWith("47:59:", tree[Dialogs + "SaleDialogB/SaleTimer"].Text);
        game.Click(Dialogs + "SaleDialogB/CloseButton");
        game.Wait(1);
        // With the sale closed, the update offer comes back as a generic dialog.
        Assert.Equal("Install Update?", game.Text(Dialogs + "GenericDialog/TitleText"));
    }

    /// <summary>
    /// Measures what is laid out by splitting the tree dump on a caption: the count is the number
    /// of pieces minus one, so a caption seen four times splits the text into five pieces.
    /// </summary>
    [Fact]
    public void TheLobbyFiltersScrollsAndKeepsFavouritesAndItsCarouselOpensAMachine()
    {
        using HostSession game = new HostSession();
        game.Wait(15);
        // The whole lobby, its promo cards laid out as their images come: each machine's card once.
        game.Do("scroll Lobby/ScrollArea 0.2");
        game.Wait(1);
        // Each machine's card appears once, even after the promo images arrive and the page is
        // laid out again.
        Assert.Equal(1, game.Do("tree").Split("Stars cast the line").Length - 1);
        // The Classic tab's VIP card, used again on the Video tab, leaves its tier behind.
        game.Click("Lobby/ClassicTab");
        game.Wait(1);
        game.Click("Lobby/VideoTab");
        game.Wait(1);
        string tree = game.Do("tree");
        Assert.DoesNotContain("Five reels of fruit", tree);
        Assert.Contains("Flowers in bloom", tree);
        // Four teaser cards while the page is at its start; scrolled to the end there are five, as
        // the columns in view change.
        Assert.Equal(4, tree.Split("Coming soon").Length - 1);
        // No tier text: a card brought over from the Classic tab must not keep its VIP label.
        Assert.DoesNotContain("SILVER", tree);
        // Marks the first Video card as a favourite, which the Favourites tab must show below.
        game.Click(Cards + "TallCardPrefab(Clone)#1/FavoritesButton");
        // Scrolled to the end, the last column comes into view and the first leaves.
        game.Do("scroll Lobby/ScrollArea 1");
        game.Wait(1);
        tree = game.Do("tree");
        Assert.DoesNotContain("Flowers in bloom", tree);
        Assert.Equal(5, tree.Split("Coming soon").Length - 1);

        // Favourites show only the marked machine and none of the teasers.
        game.Click("Lobby/FavoritesTab");
        game.Wait(1);
        tree = game.Do("tree");
        Assert.Contains("Flowers in bloom", tree);
        Assert.DoesNotContain("Coming soon", tree);
        // The Classic tab shows its own machine and not the favourite from Video.
        game.Click("Lobby/ClassicTab");
        game.Wait(1);
        tree = game.Do("tree");
        Assert.Contains("Five reels of fruit", tree);
        Assert.DoesNotContain("Flowers in bloom", tree);

        // The carousel's banner names Orchard, and a tap on its click area opens that machine,
        // seen by its first reel in the tree.
        Assert.Equal("Orchard", game.Text("Lobby/Carousel/ScrollArea/Banners/MachineBanner(Clone)/MachineName"));
        game.Click("Lobby/Carousel/ClickableArea");
        game.Wait(10);
        Assert.Contains("Orchard/Reels/Reel1", game.Tree().Keys);
    }

    /// <summary>
    /// Once the machine opens, the lobby's credit view is gone and the machine's display carries
    /// the same 20,000.
    /// </summary>
    [Fact]
    public void ATapOnAMachinesCardDownloadsItsBundleAndOpensTheMachine()
    {
        using HostSession game = new HostSession();
        game.Wait(15);
        game.Click("Lobby/VideoTab");
        game.Wait(1);
        game.Click(Cards + "TallCardPrefab(Clone)#1");
        game.Wait(10);
        Dictionary<string, TreeNode> tree = game.Tree();
        Assert.DoesNotContain("Lobby/CreditView/CreditText", tree.Keys);
        Assert.Equal("20,000", tree[MachineUI + "CreditDisplay"].Text);
        // A symbol sprite with the "symbol_" prefix on Meadow's first reel shows the machine's art
        // has loaded.
        Assert.StartsWith("symbol_", tree["Meadow/Reels/Reel1/Symbols/SimpleSymbol(Clone)/SymbolSprite"].Sprite);
    }

    /// <summary>
    /// Starts from HostSession.PlayerPastDailyBonus, so no start-up wait is taken before the first
    /// click.
    /// </summary>
    [Fact]
    public void OfflineATapOnAMachineNotYetDownloadedBringsThePlayerBackToTheLobbyWithTheLostConnectionDialogAndOnlineTheTapOpensIt()
    {
        using HostSession game = HostSession.PlayerPastDailyBonus();
        game.Click("Lobby/VideoTab");
        game.Wait(1);
        // Goes offline only after the tab is open, so only the machine's download meets the lost
        // connection.
        game.Do("offline");
        game.Click(Cards + "TallCardPrefab(Clone)");
        game.Wait(10);
        // The failed download leaves no reels and brings back the lobby's credit view and the
        // lost-connection dialog.
        Dictionary<string, TreeNode> tree = game.Tree();
        Assert.DoesNotContain("Meadow/Reels/Reel1", tree.Keys);
        Assert.Contains("Lobby/CreditView/CreditText", tree.Keys);
        Assert.Equal("Connection lost. The machine could not be downloaded.", tree[Dialogs + "LostConnectionDialog/Text"].Text);

        // The network is back before the dialog's action button closes it; the same card then
        // downloads and opens.
        game.Do("online");
        game.Click(Dialogs + "LostConnectionDialog/ActionButton");
        game.Wait(1);
        game.Click(Cards + "TallCardPrefab(Clone)");
        game.Wait(10);
        Assert.Contains("Meadow/Reels/Reel1", game.Tree().Keys);
    }

    /// <summary>
    /// The Video filter and the scroll near the end are set before the machine opens, and the
    /// menu's lobby button must bring both back.
    /// </summary>
    [Fact]
    public void TheMenusLobbyButtonLeavesTheMachineForTheLobbyAsTheFilterAndSwipeLeftIt()
    {
        using HostSession game = new HostSession();
        game.Wait(15);
        game.Click("Lobby/VideoTab");
        game.Wait(1);
        game.Do("scroll Lobby/ScrollArea 0.8");
        game.Click(Cards + "TallCardPrefab(Clone)#1");
        game.Wait(10);
        game.Click(MachineUI + "SpinButton");
        game.Wait(8);
        string credits = game.Text(MachineUI + "CreditDisplay");
        game.Click(MachineUI + "MenuButtonSM");
        game.Wait(1);
        game.Click(Dialogs + "MenuDialog/LobbyMenuButton");
        game.Wait(10);
        string tree = game.Do("tree");
        // The reels are checked in the tree's keys, and the cards in the text dump.
        Assert.DoesNotContain("Meadow/Reels", game.Tree().Keys);
        Assert.Contains("Flowers in bloom", tree);
        Assert.DoesNotContain("Five reels of fruit", tree);
        // The spin's result is carried back to the lobby's credit view.
        Assert.Equal(credits, game.Text("Lobby/CreditView/CreditText"));
        // The last column in view; a swipe to the start shows the first.
        Assert.Equal(5, tree.Split("Coming soon").Length - 1);
        game.Do("scroll Lobby/ScrollArea 0");
        game.Wait(1);
        Assert.Equal(4, game.Do("tree").Split("Coming soon").Length - 1);
    }

    /// <summary>
    /// Runs in process so the live user's saved strings can be changed between commands.
    /// </summary>
    [Fact]
    public void BackFromAMachineWithNoLobbyFilterSavedTheLobbyShowsItsCards()
    {
        // OpenMeadow leaves the machine open, so the filter is removed while the player is inside
        // it.
        InProcess(run =>
        {
            OpenMeadow(run);
            // No filter saved, as for a player whose data the admin page has reset.
            UserManager.Instance.User.Strings.Remove("LobbyFilter");
            run("click " + MachineUI + "MenuButtonSM");
            run("wait 1");
            run("click " + Dialogs + "MenuDialog/LobbyMenuButton");
            run("wait 10");
            // The lobby still lays out its cards, and the missing filter is written back as "All".
            Assert.Contains("SingleCardPrefab(Clone)", run("tree"));
            Assert.Equal("All", UserManager.Instance.User.GetString("LobbyFilter"));
        });
    }

    /// <summary>
    /// The locked machine is the big card on the Classic tab; its lock and the level shown on its
    /// back are checked before the player levels up.
    /// </summary>
    [Fact]
    public void ALockedMachineShowsItsLevelAndOpensFromTheToasterOnceThePlayerReachesIt()
    {
        // Summit's card is the big card on the Classic tab.
        const string Summit = Cards + "BigCardPrefab(Clone)";
        using HostSession game = HostSession.NewPlayerInLobby();
        game.Click("Lobby/ClassicTab");
        game.Wait(1);
        // A tap flips the locked card to show the level it needs, 2, and the machine does not
        // open.
        Assert.Equal("lobby_lock", game.Tree()[Summit + "/LockIcon"].Sprite);
        game.Click(Summit);
        game.Wait(1);
        Assert.Equal("2", game.Text(Summit + "/BackOfCard/LevelText2"));
        game.Wait(10);
        Assert.DoesNotContain("Summit/Reels/Reel1", game.Tree().Keys);

        // Level 2 comes with 5,000 points of play: Meadow at 200 a spin.
        game.Click("Lobby/VideoTab");
        game.Wait(1);
        game.Click(Cards + "TallCardPrefab(Clone)#1");
        game.Wait(10);
        // One raise of the bet; at 200 experience a spin, 5,000 points take 25 spins, within the
        // 40 allowed.
        game.Click(MachineUI + "BetAddButton");
        // Stops as soon as the level reads 2; the cap of 40 ends the loop if it never does.
        for (int i = 0; i < 40 && game.Text(MachineUI + "LevelUI/LevelText") != "2"; i++)
        {
            game.Click(MachineUI + "SpinButton");
            game.Wait(7);
        }
        // The toaster shown at the level-up opens Summit, which has just unlocked.
        game.Click("PersistedElements/UICamera/MachineUnlockedToaster/ClickArea");
        game.Wait(10);
        Assert.Contains("Summit/Reels/Reel1", game.Tree().Keys);
    }

    /// <summary>
    /// In the first session the player collects the bonus and reaches 25,000 (20,000 plus 5,000);
    /// the event's dialog appears only in the next session on the same data.
    /// </summary>
    [Fact]
    public void AnEventForPlayersOf25000CreditsGreetsThemWithItsDialogAndPromoCardAndPlaysItsMachine()
    {
        string data;
        using (HostSession game = new HostSession())
        {
            data = game.DataFolder;
            // Greet and ClosePrompts take any command runner; here it is the session's Do, while
            // in-process tests pass run.
            HostSession.Greet(game.Do);
            game.Wait(6);
            // Before the bonus the player is below 25,000 and no event dialog is in the tree.
            Assert.DoesNotContain("GameEventDialogMachine", game.Do("tree"));
            game.Click(Dialogs + "DailyBonusDialog/CollectButton");
            game.Wait(5);
            HostSession.ClosePrompts(game.Do);
        }
        using (HostSession game = new HostSession(data))
        {
            game.Wait(15);
            // The sister app's offer comes with each session.
            game.Click(Dialogs + "XPromoDialog/XButton");
            // With the promo closed, the event's dialog for Meadow is in front.
            Dictionary<string, TreeNode> tree = game.Tree();
            Assert.Equal("Meadow is in bloom", tree[Dialogs + "GameEventDialogMachine/ComingSoon"].Text);
            Assert.Equal("Image", tree[Dialogs + "GameEventDialogMachine/EventImage"].Sprite);
            // The event's promo card shows its image among the machines' cards, beside the lobby's two.
            Assert.Equal(3, game.Do("tree").Split('\n').Count(line => line.Trim() == "Image [Image]"));
            // The event's action button opens the event's machine, Meadow.
            game.Click(Dialogs + "GameEventDialogMachine/ActionButton");
            game.Wait(10);
            Assert.Contains("Meadow/Reels/Reel1", game.Tree().Keys);
        }
    }

    [Fact]
    public void TheLobbysPromoCardsShowTheComingMachinesTeaserAndOfferTheWatermarkWeeksMachine()
    {
        using HostSession game = HostSession.PlayerPastDailyBonus();
        // The promo cards lead the lobby: the watermark week's, then the coming machines' teaser.
        game.Click(Cards + "TallCardPrefab(Clone)#2");
        game.Wait(3);
        // The teaser card opens an image dialog, which only closes.
        Assert.Equal("Image", game.Tree()[Dialogs + "GenericImageDialog/EventImage"].Sprite);
        game.Click(Dialogs + "GenericImageDialog/CloseButton");
        // The watermark card opens a loader dialog, and its action button opens the PreFSWheel
        // machine.
        game.Click(Cards + "TallCardPrefab(Clone)#1");
        game.Wait(3);
        Assert.Equal("Image", game.Tree()[Dialogs + "GenericRandomMachineLoaderDialog/BGImage"].Sprite);
        game.Click(Dialogs + "GenericRandomMachineLoaderDialog/ActionButton");
        game.Wait(10);
        Assert.Contains("PreFSWheel/Reels/Reel1", game.Tree().Keys);
    }

    /// <summary>
    /// The start in this process, for what only a test's own calls can set: commands through
    /// Run, the engine and the server put back at the end.
    /// </summary>
    static void InProcess(Action<Func<string, string>> play, string server = null)
    {
        // Collects one command's output at a time; it is cleared before each command, so run
        // returns only that command's text.
        StringWriter screen = new StringWriter();
        // The console writer from before the run, passed to EndInProcess at the end.
        TextWriter console = Console.Out;
        // A server left by another test has none of the game's data.
        GameServerHost.Stop();
        // With null, no server runs after the stop; any other value, an empty one included, goes
        // to GameServerHost.Start.
        if (server != null)
        {
            GameServerHost.Start(server);
        }
        // Each run gets a new temporary data folder named by a fresh GUID, so no saved player
        // carries over between tests.
        GameHost.Start(Path.Combine(Path.GetTempPath(), "game-lobby-" + Guid.NewGuid().ToString("N")));
        try
        {
            // The runner the test receives: clear the writer, execute the command with it, return
            // what it wrote.
            play(command =>
            {
                screen.GetStringBuilder().Clear();
                GameHost.Execute(command, screen);
                return screen.ToString();
            });
        }
        finally
        {
            // Runs even when an assertion inside play throws.
            HostSession.EndInProcess(console);
        }
    }

    /// <summary>
    /// The opening of several in-process tests: waits out the start, opens the Video tab and taps
    /// the first-indexed tall card, which opens Meadow.
    /// </summary>
    static void OpenMeadow(Func<string, string> run)
    {
        run("wait 15");
        run("click Lobby/VideoTab");
        run("wait 1");
        run("click " + Cards + "TallCardPrefab(Clone)#1");
        run("wait 10");
    }

    [Fact]
    public void ANewPlayersSpinsWinUntilTheyAreAheadAndTheFirstLevelUpEndsTheirFirstTimeExperience()
    {
        InProcess(run =>
        {
            // The day's first bonus taken, as every new player does.
            HostSession.Greet(run);
            run("wait 7");
            run("click " + Dialogs + "DailyBonusDialog/CollectButton");
            OpenMeadow(run);
            User user = UserManager.Instance.User;
            // 20,000 starting credits plus the 5,000 bonus.
            Assert.Equal(25000, user.Credits);
            List<Spin> spins = new List<Spin>();
            // Records every spin through the machine root's observer, so a spin's options can be
            // compared with its result.
            UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>().OnSpinObserver += s => spins.Add(s);
            run("click " + MachineUI + "SpinButton");
            run("wait 10");
            // The first spin lands where the game scripts a win; scripted wins go on while the
            // player has 25,000 or less, and once ahead the player spins as anyone does.
            Assert.Equal(spins[0].SpinOptions.FinalPositionsOverride, spins[0].Result.FinalPositions);
            // The scripted spin pays out.
            Assert.True(spins[0].GetCreditsAwarded() > 0);
            // The scripted win does not end the first time experience; its flag is still unset.
            Assert.False(user.HasFlag("Ftue_Has_Ended"));

            // One raise of the bet, then up to 60 spins until the user reaches level 2.
            run("click " + MachineUI + "BetAddButton");
            for (int i = 0; i < 60 && user.Level.LevelNum < 2; i++)
            {
                run("click " + MachineUI + "SpinButton");
                run("wait 7");
            }
            // At least one spin ran with no scripted positions, so the player got ahead of 25,000
            // before leveling up.
            Assert.Contains(spins, s => s.SpinOptions.FinalPositionsOverride == null);
            // Counted before the banner closes; the click after it must add no spin.
            int count = spins.Count;
            // The level-up banner closes on its own.
            run("wait 5");
            run("click " + MachineUI + "SpinButton");
            run("wait 2");
            Assert.Equal(count, spins.Count);
            Assert.True(user.HasFlag("Ftue_Has_Ended"));
            // Searches both the queued and the open dialogs, since it may be in either; Single
            // requires exactly one level-up dialog.
            LevelUpDialog dialog = UnityEngine.Object.FindObjectOfType<UILogic>().DialogManager.GetQueuedDialogs()
                .Concat(UnityEngine.Object.FindObjectOfType<UILogic>().DialogManager.GetCurrentDialogs()).OfType<LevelUpDialog>().Single();
            Assert.Equal("Bet_Level_Up", dialog.name);
            Assert.Equal("Level 2", dialog.LevelText.text);

            // Its end doubles the lobby's hourly bonus for a day.
            run("click " + Dialogs + "Bet_Level_Up/OKButton");
            // Goes to the lobby by calling UILogic directly, not through the menu.
            UnityEngine.Object.FindObjectOfType<UILogic>().GotoLobby();
            run("wait 15");
            var dialogs = UnityEngine.Object.FindObjectOfType<UILogic>().DialogManager;
            // The end of the first time experience queues this news, and the config's hourly bonus
            // override reads 1000.
            GenericTextDialog news = dialogs.GetQueuedDialogs().Concat(dialogs.GetCurrentDialogs()).OfType<GenericTextDialog>().Single();
            Assert.Equal("You have double the Hourly Bonus for the next 24 hours", news.BodyText.text);
            Assert.Equal(1000, ConfigManager.Instance.GetHourlyBonusOverride());
        });
    }

    // Rules the jobs rest on.

    [Fact]
    public void ANewPlayersFirstSpinOnAMachineOfOneLineLandsItsScriptedWinOnTheLine()
    {
        InProcess(run =>
        {
            HostSession.Greet(run);
            run("wait 7");
            run("click " + Dialogs + "DailyBonusDialog/CollectButton");
            run("wait 15");
            // CardInView returns the path of the Mystery card as it is laid out, so the click
            // reaches it wherever it sits.
            run("click " + HostSession.CardInView(run, "Mystery"));
            run("wait 10");
            List<Spin> spins = new List<Spin>();
            UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>().OnSpinObserver += spins.Add;
            // This machine uses the classic UI, so its spin button lies under
            // ClassicMachineSpecificUI and not the default prefix.
            run("click PersistedElements/UICamera/SlotMachineUI/ClassicMachineSpecificUI(Clone)/SpinButton");
            run("wait 10");
            // Scripted positions are set even on a one-line machine, and the spin pays out.
            Assert.NotNull(spins[0].SpinOptions.FinalPositionsOverride);
            Assert.True(spins[0].GetCreditsAwarded() > 0);
        });
    }

    [Fact]
    public void WithoutTheServersConfigTheGameStartsOnItsOwnAndAMachineWithNoBundleLeavesForTheLobby()
    {
        // A server with none of the game's data: no config, no bundles.
        InProcess(run =>
        {
            // Even without the server's config, the start reaches the lobby and lays out its
            // cards.
            run("wait 15");
            Assert.Contains("Five reels of fruit", run("tree"));
            run("click Lobby/VideoTab");
            run("wait 1");
            run("click " + Cards + "TallCardPrefab(Clone)#1");
            run("wait 10");
            // No machine root: the tap opened no machine, and the lobby's Video cards are back in
            // the tree.
            Assert.Null(UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>());
            Assert.Contains("Flowers in bloom", run("tree"));
        }, server: "");
    }

    [Fact]
    public void TheLobbyPutsTwoSmallCardsToAColumnGivesTallAndBigCardsTheirOwnAndLeavesOutMachinesNotYetReleased()
    {
        InProcess(run =>
        {
            run("wait 15");
            // Kept so the finally can put the config's bundles back for any later code in this
            // run.
            List<BundleDescription> bundles = ConfigManager.Instance.Bundles;
            // F's release date is a day ahead, so the page leaves it out.
            ConfigManager.Instance.Bundles = new List<BundleDescription>
            {
                new BundleDescription { Name = "A" }, new BundleDescription { Name = "B" }, new BundleDescription { Name = "C" },
                new BundleDescription { Name = "D" }, new BundleDescription { Name = "E" },
                new BundleDescription { Name = "F", ReleaseDate = DateTime.UtcNow.AddDays(1).ToString("o") }, new BundleDescription { Name = "G" },
            };
            try
            {
                LobbyPage page = UnityEngine.Object.FindObjectOfType<LobbyPage>();
                // Seven items are passed, and F is dropped as unreleased.
                page.GeneratePage(new List<LobbyItem>
                {
                    new LobbyItem { Name = "A" }, new LobbyItem { Name = "B" }, new LobbyItem { Name = "C" },
                    new LobbyItem { Name = "D", Size = CardSize.Tall }, new LobbyItem { Name = "E", Size = CardSize.Big },
                    new LobbyItem { Name = "F" }, new LobbyItem { Name = "G" },
                });
                // A and B; C alone, closed by the tall D; D; E; G.
                Assert.Equal(5, page.Columns);
                // Columns count from zero: A and B are 0, C is 1, D is 2 and E is 3.
                Assert.Equal(2, page.GetColumnForMachine("D"));
                Assert.Equal(3, page.GetColumnForMachine("E"));
            }
            finally
            {
                ConfigManager.Instance.Bundles = bundles;
            }
        });
    }

    [Fact]
    public void AMachinesPaidLockHoldsAtAnyLevelUntilItIsBoughtWithKeysAndTooFewKeysSpendNothing()
    {
        InProcess(run =>
        {
            OpenMeadow(run);
            User user = UserManager.Instance.User;
            UILogic ui = UnityEngine.Object.FindObjectOfType<UILogic>();
            // A new card instance, filled in by hand and placed on no page.
            LobbyCard card = UnityEngine.Object.Instantiate(Resources.Load<LobbyCard>("LobbyCards/BigCardPrefab"));
            BundleDescription summit = ConfigManager.Instance.Bundles.Find(b => b.Name == "Summit");
            LobbyItem item = ConfigManager.Instance.LobbyLayout.Find(i => i.Name == "Summit");
            // Summit's own lobby entry locks it; an entry with level 1 opens it at the player's
            // level, and a cost of 2 Keys locks it again whatever the level.
            card.Populate(summit, item);
            Assert.True(card.CanShowLock());
            item = new LobbyItem { Name = "Summit", Level = 1 };
            card.Populate(summit, item);
            Assert.False(card.CanShowLock());
            card.Populate(summit, item, false, LobbyCard.CardState.Standard, new Resource { Name = "Keys", Count = 2 });
            Assert.True(card.CanShowLock());

            // One key against a cost of 2: nothing is spent, the key intro dialog is queued and
            // the lock stays.
            user.SetResource("Keys", 1);
            UnlockMachineDialog dialog = ui.DialogManager.CreateAndQueueDialog<UnlockMachineDialog>();
            dialog.Init(card);
            // A short wait lets the queued dialog set up before its button is clicked.
            run("wait 0.1");
            dialog.UnlockButton.SimulateClick();
            Assert.Equal(1, user.GetResource("Keys").Count);
            Assert.True(ui.DialogManager.HasDialogQueued(typeof(KeyIntroDialog)));
            Assert.True(card.CanShowLock());
            run("wait 1");
            // Closed so the next unlock dialog is not held behind it.
            UnityEngine.Object.FindObjectOfType<KeyIntroDialog>().Close();

            // With 3 keys, 2 are spent and 1 is left; the unlock count goes to 1, no token is
            // left, and the lock is gone.
            user.SetResource("Keys", 3);
            dialog = ui.DialogManager.CreateAndQueueDialog<UnlockMachineDialog>();
            dialog.Init(card);
            run("wait 0.1");
            dialog.UnlockButton.SimulateClick();
            Assert.Equal(1, user.GetResource("Keys").Count);
            Assert.Equal(0, user.GetResource("MachineUnlockToken").Count);
            Assert.Equal(1, user.GetResource("MachineUnlockCount").Count);
            Assert.False(card.CanShowLock());
        });
    }

    [Fact]
    public void AnEventsDialogComesBackOnlyFourHoursAfterThePlayerSawIt()
    {
        InProcess(run =>
        {
            run("wait 15");
            // 25,000 session credits meet the event's threshold.
            UserManager.Instance.SessionStartingCredits = 25000;
            LobbyOrthoLogic lobby = UnityEngine.Object.FindObjectOfType<LobbyOrthoLogic>();
            var dialogs = UnityEngine.Object.FindObjectOfType<UILogic>().DialogManager;
            // The lobby's greetings closed: an event's dialog waits a second for each one queued.
            dialogs.CloseAllDialogs();
            Func<bool> shown = () => dialogs.GetQueuedDialogs().Concat(dialogs.GetCurrentDialogs()).OfType<GameEventDialog>().Any();
            // Seen 3.9 hours ago, under four, so no event dialog after the wait.
            UserManager.Instance.User.Dates["Event_MeadowInBloom_DialogSeen"] = DateTime.Now.AddHours(-3.9);
            // QueueEventDialogs is a coroutine, so it is started on the lobby and runs during the
            // waits.
            lobby.StartCoroutine(lobby.QueueEventDialogs());
            run("wait 5");
            Assert.False(shown());
            // Seen 4.1 hours ago, past four, so the dialog is queued again.
            UserManager.Instance.User.Dates["Event_MeadowInBloom_DialogSeen"] = DateTime.Now.AddHours(-4.1);
            lobby.StartCoroutine(lobby.QueueEventDialogs());
            run("wait 5");
            Assert.True(shown());
        });
    }

    [Fact]
    public void AfterItsFirstDaysTheFirstTimeExperienceScriptsAWinOnlyForAPlayerWhoCannotAffordTheNextBet()
    {
        InProcess(run =>
        {
            OpenMeadow(run);
            User user = UserManager.Instance.User;
            // An install date ten days back puts the player past the first days.
            user.Stats.InstallDate = DateTime.UtcNow.AddDays(-10);
            List<Spin> spins = new List<Spin>();
            UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>().OnSpinObserver += s => spins.Add(s);
            // 5,000 credits can still pay the next bet, so no win is scripted for this player.
            user.Credits = 5000;
            // Past its days, a player still at its level is told first that it has ended.
            run("click " + MachineUI + "SpinButton");
            run("wait 2");
            // The first click brings the level-up dialog and no spin; it is closed before
            // spinning.
            Assert.Empty(spins);
            var dialogs = UnityEngine.Object.FindObjectOfType<UILogic>().DialogManager;
            dialogs.GetQueuedDialogs().Concat(dialogs.GetCurrentDialogs()).OfType<LevelUpDialog>().Single().Close();
            run("wait 1");
            run("click " + MachineUI + "SpinButton");
            run("wait 10");
            // 150 credits cannot pay the next bet, so the next spin is scripted.
            user.Credits = 150;
            run("click " + MachineUI + "SpinButton");
            run("wait 10");
            // The first spin ran unscripted; the second was scripted and paid out.
            Assert.Null(spins[0].SpinOptions.FinalPositionsOverride);
            Assert.NotNull(spins[1].SpinOptions.FinalPositionsOverride);
            Assert.True(spins[1].GetCreditsAwarded() > 0);
        });
    }
}
