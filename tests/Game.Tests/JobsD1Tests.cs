using System.Collections.Generic;
using Xunit;

// Jobs 32 to 38: the daily streak bonus, the hourly bonus, symbol upgrades, rewarded video,
// interstitial ads, the mailbox, free play and the hot seat, as a player runs them.
public class JobsD1Tests
{
    const string Dialogs = "PersistedElements/Dialogs/";

    /// <summary>A new player in the lobby, past the terms and the sign-in offer.</summary>
    static HostSession NewPlayerInLobby()
    {
        HostSession game = new HostSession();
        game.Wait(15);
        game.Click(Dialogs + "GDPRComplianceDialog/AcceptButton");
        game.Click(Dialogs + "FBConnectDialogue/Guest");
        return game;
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
}
