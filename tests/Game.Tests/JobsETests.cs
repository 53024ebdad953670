using System;
using Xunit;

// Group E's jobs (challenges, missions, VIP, chat, tournaments, the weekly leaderboard, the piggy
// bank, sweepstakes, scratchers, Facebook), played through the start as a player plays them.
public class JobsETests
{
    const string Dialogs = "PersistedElements/Dialogs/";
    const string Card = "Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/SingleCardPrefab(Clone)";
    const string MachineUI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";

    /// <summary>
    /// A new player in the lobby, past its greetings: consent, connect (as a guest), the daily bonus.
    /// </summary>
    static HostSession NewPlayerInLobby()
    {
        HostSession game = new HostSession();
        game.Wait(15);
        game.Click(Dialogs + "GDPRComplianceDialog/AcceptButton");
        game.Wait(1);
        game.Click(Dialogs + "FBConnectDialogue/Guest");
        game.Wait(6);
        game.Click(Dialogs + "DailyBonusDialog/CollectButton");
        game.Wait(10);
        return game;
    }

    static double Credits(string shown) => double.Parse(shown, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);

    [Fact]
    public void ATimedChallengeCountsTheSpinsOnAMachineAndPaysItsRewardOnCollect()
    {
        using HostSession game = NewPlayerInLobby();
        game.Click("Lobby/ChallengeButton");
        game.Wait(1);
        Assert.Equal("Spin 5 times", game.Text(Dialogs + "TimedChallengeDialog/ChallengeText"));
        Assert.Equal("5,000 Credits!", game.Text(Dialogs + "TimedChallengeDialog/PrizeText"));
        Assert.Equal("0 / 5", game.Text(Dialogs + "TimedChallengeDialog/BarValueText"));
        game.Click(Dialogs + "TimedChallengeDialog/OkButton");
        game.Click(Card);
        game.Wait(10);
        for (int i = 0; i < 5; i++)
        {
            game.Click(MachineUI + "SpinButton");
            game.Wait(8);
        }
        Assert.Equal("100%", game.Text(MachineUI + "ChallengeProgressPercent"));
        double credits = Credits(game.Text(MachineUI + "CreditDisplay"));

        game.Click(MachineUI + "ChallengeUI");
        game.Wait(1);
        Assert.Equal("Collect", game.Text(Dialogs + "TimedChallengeDialog/OKButtonText"));
        game.Click(Dialogs + "TimedChallengeDialog/OkButton");
        game.Wait(10);
        Assert.Equal(credits + 5000, Credits(game.Text(MachineUI + "CreditDisplay")));
        Assert.False(game.Tree().ContainsKey(MachineUI + "ChallengeUI"));
    }
}
