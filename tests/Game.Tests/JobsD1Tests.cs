using System.Collections.Generic;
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
}
