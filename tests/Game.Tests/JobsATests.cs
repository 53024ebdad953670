using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using GameServer;
using UnityEngine;
using Xunit;

// Group A's jobs (startup and lobby), played through the start as a player plays them.
public class JobsATests
{
    const string Dialogs = "PersistedElements/Dialogs/";
    const string Cards = "Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/";
    const string Card = Cards + "SingleCardPrefab(Clone)";
    const string MachineUI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";

    [Fact]
    public void ANewPlayerReachesTheLobbyAndAReturningOneStartsWithTheCreditsSaved()
    {
        string data;
        string credits;
        using (HostSession game = new HostSession())
        {
            data = game.DataFolder;
            game.Wait(15);
            Assert.Equal("20,000", game.Text("Lobby/CreditView/CreditText"));
            Assert.Equal("Level 1", game.Text("Lobby/LevelView/LevelText"));
            Assert.Equal("Five reels of fruit", game.Text(Card + "/DescriptionText"));
            game.Click("Lobby/VideoTab");
            game.Wait(1);
            game.Click(Cards + "TallCardPrefab(Clone)");
            game.Wait(10);
            game.Click(MachineUI + "SpinButton");
            game.Wait(10);
            credits = game.Text(MachineUI + "CreditDisplay");
            Assert.Equal("$100/$5,000", game.Text(MachineUI + "LevelUI/ExpCount"));
        }
        using (HostSession game = new HostSession(data))
        {
            game.Wait(15);
            Assert.Equal(credits, game.Text("Lobby/CreditView/CreditText"));
            Assert.Equal("$100/$5,000", game.Text("Lobby/LevelView/ExpCount"));
        }
    }

    [Fact]
    public void TheLobbyGreetsANewPlayerWithConsentThenConnectThenTheDailyBonus()
    {
        using HostSession game = new HostSession();
        game.Wait(15);
        Dictionary<string, TreeNode> tree = game.Tree();
        Assert.True(tree[Dialogs + "GDPRComplianceDialog/AcceptButton"].Button);
        Assert.DoesNotContain(Dialogs + "FBConnectDialogue", tree.Keys);
        game.Click(Dialogs + "GDPRComplianceDialog/AcceptButton");
        game.Wait(1);
        game.Click(Dialogs + "FBConnectDialogue/Guest");
        game.Wait(6);
        Assert.Equal("DAY 1", game.Text(Dialogs + "DailyBonusDialog/StreakText"));
        Assert.Equal("5,000", game.Text(Dialogs + "DailyBonusDialog/TotalText"));
        game.Click(Dialogs + "DailyBonusDialog/CollectButton");
        game.Wait(10);
        Assert.Equal("25,000", game.Text("Lobby/CreditView/CreditText"));
    }

    [Fact]
    public void TheLobbyFiltersScrollsAndKeepsFavouritesAndItsCarouselOpensAMachine()
    {
        using HostSession game = new HostSession();
        game.Wait(15);
        game.Click("Lobby/VideoTab");
        game.Wait(1);
        string tree = game.Do("tree");
        Assert.DoesNotContain("Five reels of fruit", tree);
        Assert.Contains("Flowers in bloom", tree);
        Assert.Equal(4, tree.Split("Coming soon").Length - 1);
        game.Click(Cards + "TallCardPrefab(Clone)/FavoritesButton");
        // Scrolled to the end, the last column comes into view and the first leaves.
        game.Do("scroll Lobby/ScrollArea 1");
        game.Wait(1);
        tree = game.Do("tree");
        Assert.DoesNotContain("Flowers in bloom", tree);
        Assert.Equal(5, tree.Split("Coming soon").Length - 1);

        game.Click("Lobby/FavoritesTab");
        game.Wait(1);
        tree = game.Do("tree");
        Assert.Contains("Flowers in bloom", tree);
        Assert.DoesNotContain("Coming soon", tree);
        game.Click("Lobby/ClassicTab");
        game.Wait(1);
        tree = game.Do("tree");
        Assert.Contains("Five reels of fruit", tree);
        Assert.DoesNotContain("Flowers in bloom", tree);

        Assert.Equal("Orchard", game.Text("Lobby/Carousel/ScrollArea/Banners/MachineBanner(Clone)/MachineName"));
        game.Click("Lobby/Carousel/ClickableArea");
        game.Wait(10);
        Assert.Contains("Orchard/Reels/Reel1", game.Tree().Keys);
    }

    [Fact]
    public void ATapOnAMachinesCardDownloadsItsBundleAndOpensTheMachine()
    {
        using HostSession game = new HostSession();
        game.Wait(15);
        game.Click("Lobby/VideoTab");
        game.Wait(1);
        game.Click(Cards + "TallCardPrefab(Clone)");
        game.Wait(10);
        Dictionary<string, TreeNode> tree = game.Tree();
        Assert.DoesNotContain("Lobby/CreditView/CreditText", tree.Keys);
        Assert.Equal("20,000", tree[MachineUI + "CreditDisplay"].Text);
        Assert.StartsWith("symbol_", tree["Meadow/Reels/Reel1/Symbols/SimpleSymbol(Clone)/SymbolSprite"].Sprite);
    }

    [Fact]
    public void TheMenusLobbyButtonLeavesTheMachineForTheLobbyAsTheFilterLeftIt()
    {
        using HostSession game = new HostSession();
        game.Wait(15);
        game.Click("Lobby/VideoTab");
        game.Wait(1);
        game.Click(Cards + "TallCardPrefab(Clone)");
        game.Wait(10);
        game.Click(MachineUI + "SpinButton");
        game.Wait(8);
        string credits = game.Text(MachineUI + "CreditDisplay");
        game.Click(MachineUI + "MenuButton");
        game.Wait(1);
        game.Click(Dialogs + "MenuDialog/LobbyMenuButton");
        game.Wait(10);
        string tree = game.Do("tree");
        Assert.DoesNotContain("Meadow/Reels", game.Tree().Keys);
        Assert.Contains("Flowers in bloom", tree);
        Assert.DoesNotContain("Five reels of fruit", tree);
        Assert.Equal(credits, game.Text("Lobby/CreditView/CreditText"));
    }

    [Fact]
    public void ALockedMachineShowsItsLevelAndOpensFromTheToasterOnceThePlayerReachesIt()
    {
        const string Summit = Cards + "BigCardPrefab(Clone)";
        using HostSession game = new HostSession();
        game.Wait(15);
        game.Click("Lobby/ClassicTab");
        game.Wait(1);
        Assert.Equal("lobby_lock", game.Tree()[Summit + "/LockIcon"].Sprite);
        game.Click(Summit);
        game.Wait(1);
        Assert.Equal("2", game.Text(Summit + "/BackOfCard/LevelText2"));
        game.Wait(10);
        Assert.DoesNotContain("Summit/Reels/Reel1", game.Tree().Keys);

        // Level 2 comes with 5,000 points of play: Meadow at 200 a spin.
        game.Click("Lobby/VideoTab");
        game.Wait(1);
        game.Click(Cards + "TallCardPrefab(Clone)");
        game.Wait(10);
        game.Click(MachineUI + "BetAddButton");
        for (int i = 0; i < 40 && game.Text(MachineUI + "LevelUI/LevelText") != "2"; i++)
        {
            game.Click(MachineUI + "SpinButton");
            game.Wait(7);
        }
        game.Click("PersistedElements/UICamera/MachineUnlockedToaster/ClickArea");
        game.Wait(10);
        Assert.Contains("Summit/Reels/Reel1", game.Tree().Keys);
    }

    [Fact]
    public void AnEventForPlayersOf25000CreditsGreetsThemWithItsDialogAndPromoCardAndPlaysItsMachine()
    {
        string data;
        using (HostSession game = new HostSession())
        {
            data = game.DataFolder;
            game.Wait(15);
            game.Click(Dialogs + "GDPRComplianceDialog/AcceptButton");
            game.Wait(1);
            game.Click(Dialogs + "FBConnectDialogue/Guest");
            game.Wait(6);
            Assert.DoesNotContain("GameEventDialogMachine", game.Do("tree"));
            game.Click(Dialogs + "DailyBonusDialog/CollectButton");
            game.Wait(5);
        }
        using (HostSession game = new HostSession(data))
        {
            game.Wait(15);
            Dictionary<string, TreeNode> tree = game.Tree();
            Assert.Equal("Meadow is in bloom", tree[Dialogs + "GameEventDialogMachine/ComingSoon"].Text);
            Assert.Equal("Image", tree[Dialogs + "GameEventDialogMachine/EventImage"].Sprite);
            // The event's promo card shows its image among the machines' cards.
            Assert.Contains(game.Do("tree").Split('\n'), line => line.Trim() == "Image [Image]");
            game.Click(Dialogs + "GameEventDialogMachine/ActionButton");
            game.Wait(10);
            Assert.Contains("Meadow/Reels/Reel1", game.Tree().Keys);
        }
    }

    [Fact]
    public void ANewPlayersSpinsWinUntilTheyAreAheadAndTheFirstLevelUpEndsTheirFirstTimeExperience()
    {
        StringWriter screen = new StringWriter();
        TextWriter console = Console.Out;
        // A server left by another test has none of the game's data.
        GameServerHost.Stop();
        GameHost.Start(Path.Combine(Path.GetTempPath(), "game-ftue-" + Guid.NewGuid().ToString("N")));
        try
        {
            GameHost.Execute("wait 15", screen);
            GameHost.Execute("click Lobby/VideoTab", screen);
            GameHost.Execute("wait 1", screen);
            GameHost.Execute("click " + Cards + "TallCardPrefab(Clone)", screen);
            GameHost.Execute("wait 10", screen);
            // The first-time experience runs for the players the experiment puts in it.
            UserManager.Instance.SetExperimentOverrideAdmin("FtueForceWin", 1);
            User user = UserManager.Instance.User;
            List<Spin> spins = new List<Spin>();
            UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>().OnSpinObserver += s => spins.Add(s);
            GameHost.Execute("click " + MachineUI + "SpinButton", screen);
            GameHost.Execute("wait 10", screen);
            // The first spin lands where the game scripts a win; scripted wins go on while the
            // player has 20,000 or less, and once ahead the player spins as anyone does.
            Assert.Equal(spins[0].SpinOptions.FinalPositionsOverride, spins[0].Result.FinalPositions);
            Assert.True(spins[0].GetCreditsAwarded() > 0);
            Assert.False(user.HasFlag("Ftue_Has_Ended"));

            GameHost.Execute("click " + MachineUI + "BetAddButton", screen);
            for (int i = 0; i < 60 && user.Level.LevelNum < 2; i++)
            {
                GameHost.Execute("click " + MachineUI + "SpinButton", screen);
                GameHost.Execute("wait 7", screen);
            }
            Assert.Contains(spins, s => s.SpinOptions.FinalPositionsOverride == null);
            int count = spins.Count;
            GameHost.Execute("click " + MachineUI + "SpinButton", screen);
            GameHost.Execute("wait 2", screen);
            Assert.Equal(count, spins.Count);
            Assert.True(user.HasFlag("Ftue_Has_Ended"));
            LevelUpDialog dialog = UnityEngine.Object.FindObjectOfType<UILogic>().DialogManager.GetQueuedDialogs()
                .Concat(UnityEngine.Object.FindObjectOfType<UILogic>().DialogManager.GetCurrentDialogs()).OfType<LevelUpDialog>().Single();
            Assert.Equal("Bet_Level_Up", dialog.name);
            Assert.Equal("Level 2", dialog.LevelText.text);
        }
        finally
        {
            UserManager.Instance.Experiments.Remove("FtueForceWin");
            Console.SetOut(console);
            GameServerHost.Stop();
            EngineHost.Reset();
        }
    }
}
