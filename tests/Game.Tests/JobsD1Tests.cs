using System;
using System.Collections.Generic;
using System.IO;
using Engine;
using GameServer;
using UnityEngine;
using Xunit;

// Jobs 32 to 38: the daily streak bonus, the hourly bonus, symbol upgrades, rewarded video,
// interstitial ads, the mailbox, free play and the hot seat, as a player runs them.
public class JobsD1Tests
{
    const string Dialogs = "PersistedElements/Dialogs/";
    const string Card = "Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/SingleCardPrefab(Clone)";
    const string MachineUI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";

    /// <summary>A new player in the lobby, past the terms and the sign-in offer.</summary>
    static HostSession NewPlayerInLobby()
    {
        HostSession game = new HostSession();
        game.Wait(15);
        game.Click(Dialogs + "GDPRComplianceDialog/AcceptButton");
        game.Click(Dialogs + "FBConnectDialogue/Guest");
        return game;
    }

    /// <summary>
    /// The data folder of a player who collected the day's bonus and spun once, which ends the
    /// first-time flow (ads wait for its end); the session has quit.
    /// </summary>
    static string PlayerPastFirstSpin()
    {
        using HostSession game = NewPlayerInLobby();
        game.Wait(7);
        game.Click(Dialogs + "DailyBonusDialog/CollectButton");
        game.Wait(10);
        game.Click(Card);
        game.Wait(10);
        game.Click(MachineUI + "SpinButton");
        game.Wait(10);
        return game.DataFolder;
    }

    [Fact]
    public void ANewPlayerCollectsTheFirstDayOfTheDailyStreak()
    {
        using HostSession game = NewPlayerInLobby();
        game.Wait(7);
        Dictionary<string, TreeNode> tree = game.Tree();
        Assert.Equal("DAY 1", tree[Dialogs + "DailyBonusDialog/StreakText"].Text);
        Assert.Equal("x1", tree[Dialogs + "DailyBonusDialog/MultiplierText"].Text);
        Assert.Equal("5,000", tree[Dialogs + "DailyBonusDialog/TotalText"].Text);
        game.Click(Dialogs + "DailyBonusDialog/CollectButton");
        game.Wait(10);
        Assert.Equal("25,000", game.Text("Lobby/CreditView/CreditText"));
    }

    [Fact]
    public void TheHourlyBonusPaysOnceThenCountsDownToTheNext()
    {
        using HostSession game = NewPlayerInLobby();
        game.Wait(7);
        game.Click(Dialogs + "DailyBonusDialog/CollectButton");
        game.Wait(10);
        Assert.Equal("Ready", game.Text("Lobby/DailyBonusButton/Text"));
        game.Click("Lobby/DailyBonusButton");
        game.Wait(1);
        Dictionary<string, TreeNode> tree = game.Tree();
        Assert.Equal("+500 Credits", tree["FlyupText(Clone)"].Text);
        Assert.Equal("25,500", tree["Lobby/CreditView/CreditText"].Text);
        Assert.StartsWith("59:", tree["Lobby/DailyBonusButton/Text"].Text);
        game.Click("Lobby/DailyBonusButton");
        game.Wait(3);
        Assert.Equal("25,500", game.Text("Lobby/CreditView/CreditText"));
    }

    [Fact]
    public void ARewardedVideoPaysCreditsAndAnotherResetsTheHourlyBonus()
    {
        using HostSession game = new HostSession(PlayerPastFirstSpin());
        game.Wait(15);
        double credits = double.Parse(game.Text("Lobby/CreditView/CreditText"), System.Globalization.NumberStyles.Number);
        Assert.Equal("1,000", game.Text("Lobby/RewardedVideo/Button/CreditText"));
        game.Click("Lobby/RewardedVideo/Button");
        game.Wait(10);
        Dictionary<string, TreeNode> tree = game.Tree();
        Assert.Equal("You have recieved 1000 credits!", tree[Dialogs + "GenericDialog/BodyText"].Text);
        Assert.Equal((credits + 1000).ToString("#,0"), tree["Lobby/CreditView/CreditText"].Text);
        game.Click(Dialogs + "GenericDialog/ActionButton");
        game.Click("Lobby/DailyBonusButton");
        game.Wait(1);
        Assert.StartsWith("59:", game.Text("Lobby/DailyBonusButton/Text"));
        game.Click("Lobby/RewardVideoPostBonus");
        game.Wait(2);
        tree = game.Tree();
        Assert.Equal("You have reset your hourly bonus!", tree[Dialogs + "GenericDialog/BodyText"].Text);
        Assert.StartsWith("00:0", tree["Lobby/DailyBonusButton/Text"].Text);
    }

    [Fact]
    public void OpeningAMachineShowsAnInterstitialOnceTheFirstSpinIsBehind()
    {
        using HostSession game = new HostSession(PlayerPastFirstSpin());
        game.Wait(15);
        game.Click(Card);
        game.Wait(10);
        Assert.Contains("slot_machine_load: ShowMoPubAdState", game.Log);
        Assert.Contains("slot_machine_load: ImpressionAdState", game.Log);
        Assert.NotNull(game.Text(MachineUI + "CreditDisplay"));
    }

    [Fact]
    public void TheMailboxListsTheMailAndCollectingAGiftPaysItAndClaimsIt()
    {
        using HostSession game = NewPlayerInLobby();
        game.Wait(7);
        game.Click(Dialogs + "DailyBonusDialog/CollectButton");
        game.Wait(10);
        Assert.Equal("3", game.Text("Lobby/Mailbox/InboxButton/Badge/Count"));
        game.Click("Lobby/Mailbox/InboxButton");
        game.Wait(3);
        string mailbox = game.Do("tree");
        Assert.Contains("Title \"A gift for you\"", mailbox);
        Assert.Contains("Title \"Free spins\"", mailbox);
        Assert.Contains("Title \"Coupon\"", mailbox);
        // The gift comes first; its button collects.
        game.Click(Dialogs + "MailboxDialog/ScrollArea/contentContainer/MailboxCell(Clone)/OKButton");
        game.Wait(10);
        Assert.Equal("35,000", game.Text("Lobby/CreditView/CreditText"));
        Assert.Equal("2", game.Text("Lobby/Mailbox/InboxButton/Badge/Count"));
        game.Click(Dialogs + "MailboxDialog/CloseButton");
        game.Click("Lobby/Mailbox/InboxButton");
        game.Wait(3);
        mailbox = game.Do("tree");
        Assert.DoesNotContain("A gift for you", mailbox);
        Assert.Contains("Title \"Free spins\"", mailbox);
    }

    static string Text(string path) => GameObject.Find(path)?.GetComponent<tk2dTextMesh>().text;

    [Fact]
    public void AWinLandsInTheHotSeatAndALosingStreakOffersFreeSpinsAtTheBet()
    {
        StringWriter screen = new StringWriter();
        TextWriter console = Console.Out;
        GameHost.Start(Path.Combine(Path.GetTempPath(), "game-d1-" + Guid.NewGuid().ToString("N")));
        try
        {
            foreach (string command in new[] { "wait 15", "click " + Dialogs + "GDPRComplianceDialog/AcceptButton",
                "click " + Dialogs + "FBConnectDialogue/Guest", "wait 7", "click " + Dialogs + "DailyBonusDialog/CollectButton",
                "wait 10", "click " + Card, "wait 10" })
            {
                GameHost.Execute(command, screen);
            }
            User user = UserManager.Instance.User;
            // A player down to 5,000 credits (free play's condition), with the remote config's
            // hot seat; the game's QA seeds: a win of 50, then three losses.
            user.Credits = 5000;
            HotSeatManager.Instance.ParseConfig(new Dictionary<string, object> { { "Chance", 1.0 }, { "WinMultiplier", 2.0 }, { "Cooldown", 60.0 } });
            SlotLogic.OverwriteSeed(5);
            GameHost.Execute("click " + MachineUI + "SpinButton", screen);
            GameHost.Execute("wait 8", screen);
            Assert.Equal("+100", Text(Dialogs + "HotSeatDialog/BonusText"));
            Assert.Equal(5050, user.Credits);
            GameHost.Execute("click " + Dialogs + "HotSeatDialog/OKButton", screen);

            SlotLogic.OverwriteSeed(12);
            for (int i = 0; i < 3; i++)
            {
                GameHost.Execute("click " + MachineUI + "SpinButton", screen);
                GameHost.Execute("wait 6", screen);
            }
            Assert.Equal("5", Text(Dialogs + "FreePlayDialog/SpinCountTextMesh"));
            Assert.Equal(4750, user.Credits);
            GameHost.Execute("click " + Dialogs + "FreePlayDialog/ActionButton", screen);
            GameHost.Execute("wait 3", screen);
            Assert.Equal("5", Text(MachineUI + "MailboxFreespinUI/FreespinUI/Counter"));
            GameHost.Execute("wait 60", screen);
            // Five spins at the bet of 100 that cost nothing and paid 200.
            Assert.Equal(4950, user.Credits);
            Assert.Equal(0, user.GetResource("mailFreespins").Count);
            Assert.Null(Text(MachineUI + "MailboxFreespinUI/FreespinUI/Counter"));
        }
        finally
        {
            SlotLogic.SeedOverwrite = 0;
            HotSeatManager.Instance.ParseConfig(new Dictionary<string, object> { { "Enabled", false } });
            Console.SetOut(console);
            GameServerHost.Stop();
            EngineHost.Reset();
        }
    }
}
