using System;
using System.Collections.Generic;
using System.IO;
using Engine;
using UnityEngine;
using Xunit;
using static HostSession;
using static InProcess;

// Jobs 39 to 44: the advent calendar, reminders and return rewards, reward links, promo codes,
// rating the app and the survey, CRM interventions, as a player runs them.
public class JobsD2Tests
{
    const string Calendar = Dialogs + "AdventCalendarDialog/CellGrids/CalendarCell(Clone)";
    const string Card = "Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/SingleCardPrefab(Clone)";
    const string MachineUI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";
    const string Promo = Dialogs + "PromoCodeDialog/";

    /// <summary>The lobby entered again, past its terms and daily bonus.</summary>
    static void BackToTheLobby()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("LobbyLoader");
        Do("wait 15", "click " + Dialogs + "GDPRComplianceDialog/AcceptButton", "wait 7", "click " + Dialogs + "DailyBonusDialog/CollectButton", "wait 5");
    }

    [Fact]
    public void AReturningPlayerOpensTodaysDoorOfTheAdventCalendarForItsCredits()
    {
        InLobby((ui, lobby, user) =>
        {
            // The remote config's calendar is for players past their first day.
            user.Stats.InstallDate = DateTime.UtcNow.AddDays(-1);
            BackToTheLobby();
            Assert.Equal("1", Text(Calendar + "/Today/TextMeshDay"));
            Assert.Equal("Advent Calendar", Text(Dialogs + "AdventCalendarDialog/TitleText"));
            double credits = user.Credits;
            Do("click " + Calendar, "wait 2");
            Assert.Equal("5000 free credits!", Text(Dialogs + "CalendarCollectDialog/TitleText"));
            Do("click " + Dialogs + "CalendarCollectDialog/ActionButton", "wait 10");
            Assert.Equal(credits + 5000, user.Credits);
            Assert.Equal((credits + 5000).ToString("#,0"), Text("Lobby/CreditView/CreditText"));
            // Today's door open, the lobby shows the calendar no more today.
            UnityEngine.SceneManagement.SceneManager.LoadScene("LobbyLoader");
            Do("wait 20");
            Assert.False(ui.DialogManager.HasDialogQueued(typeof(AdventCalendarDialog)));
        });
    }

    [Fact]
    public void TheGameSchedulesItsRemindersAndAPlayerBackAfterOneIsDueGetsItsCredits()
    {
        InLobby((ui, lobby, user) =>
        {
            // The return rewards of the install, 500 credits on days 1, 2, 3, 5 and 7, and the
            // evening's 2,000 credits, each a notification at its time.
            Assert.Equal(5, ELANManager.Notifications.FindAll(n => n.Title == "You won 500 FREE bonus credits!").Count);
            Assert.Contains(ELANManager.Notifications, n => n.Title == "Free Credits! Hollywood Jackpot Slots, baby!");
            Do("click Lobby/DailyBonusButton", "wait 1");
            Assert.Contains(ELANManager.Notifications, n => n.Title == "Your credit bonus is ready to collect!" && n.DueUtc > DateTime.UtcNow.AddMinutes(59));
            Incentive day1 = user.PendingIncentives.Find(i => i is RetentionIncentive);
            DateTime due = day1.TargetTime;
            double credits = user.Credits;
            try
            {
                // Away until the first day's reward is due, then back.
                Do("pause");
                day1.TargetTime = DateTime.UtcNow;
                Do("resume", "wait 10");
                Assert.Equal(credits + 500, user.Credits);
                Assert.Equal((credits + 500).ToString("#,0"), Text("Lobby/CreditView/CreditText"));
                Assert.Equal(4, user.PendingIncentives.FindAll(i => i is RetentionIncentive).Count);
            }
            finally
            {
                // The install's rewards are the platform's own objects, shared by the process.
                day1.TargetTime = due;
                day1.Collected = false;
            }
        });
    }

    [Fact]
    public void ARewardLinkPaysItsCreditsOnceWithItsMessage()
    {
        string data;
        using (HostSession game = PlayerPastDailyBonus())
        {
            game.Do("open HollywoodClassic://LinkId/credits5000");
            game.Wait(3);
            Dictionary<string, TreeNode> tree = game.Tree();
            Assert.Equal("Congratulations!", tree[Dialogs + "GenericDialog/TitleText"].Text);
            Assert.Equal("You collected 5,000 free credits!", tree[Dialogs + "GenericDialog/BodyText"].Text);
            game.Click(Dialogs + "GenericDialog/ActionButton");
            game.Wait(10);
            Assert.Equal("30,000", game.Text("Lobby/CreditView/CreditText"));
            data = game.DataFolder;
        }
        using (HostSession game = new HostSession(data))
        {
            game.Wait(15);
            game.Do("open HollywoodClassic://LinkId/credits5000");
            game.Wait(3);
            Assert.Equal("Sorry, you've already claimed this reward.", game.Text(Dialogs + "GenericDialog/BodyText"));
        }
    }

    [Fact]
    public void APromoCodeFromTheMenuPaysItsRewardOnceAndIsRefusedAfter()
    {
        using HostSession game = PlayerPastDailyBonus();
        game.Click(Card);
        game.Wait(10);
        void Submit()
        {
            game.Click(MachineUI + "MenuButton");
            game.Click(Dialogs + "MenuDialog/PromoCodeButton");
            game.Do("type " + Promo + "InputPage/InputBox WELCOME");
            game.Click(Promo + "InputPage/SubmitButton");
            game.Wait(3);
        }
        Submit();
        Assert.Equal("Welcome! Here are 10,000 free credits.", game.Text(Promo + "SuccessPage/SuccessText"));
        game.Click(Promo + "ClaimButton");
        game.Wait(10);
        Assert.Equal("35,000", game.Text(MachineUI + "CreditDisplay"));
        // The code is once only.
        Submit();
        Assert.Equal("Sorry! This code is invalid or was already claimed.", game.Text(Promo + "FailPage/FailText"));
        Assert.False(game.Tree().ContainsKey(Promo + "ClaimButton"));
    }

    [Fact]
    public void AFiveStarRatingFromTheLobbyPaysItsCreditsAndOpensTheStorePage()
    {
        InLobby((ui, lobby, user) =>
        {
            // A player in their third session, the hourly bonus just collected.
            user.SetResource("RatingSessionDays", 3);
            double credits = user.Credits;
            Do("click Lobby/DailyBonusButton", "wait 1", "click Lobby/RateAppPostBonus", "wait 1");
            Assert.Equal("Reward 10,000 Credits", Text(Dialogs + "RateAppDialog_Step1/CreditTextField"));
            Do("click " + Dialogs + "RateAppDialog_Step1/Star5", "click " + Dialogs + "RateAppDialog_Step1/SubmitButton", "wait 1");
            Assert.Equal(credits + 500 + 10000, user.Credits);
            Assert.Equal("Reward 20,000 Credits", Text(Dialogs + "RateAppDialog_Step2C/CreditTextField"));
            Do("click " + Dialogs + "RateAppDialog_Step2C/AcceptButton", "wait 10");
            Assert.Equal((credits + 30500).ToString("#,0"), Text("Lobby/CreditView/CreditText"));
            Assert.Equal("market://details?id=com.CalreTro.HollywoodClassic", Assert.Single(EngineHost.OpenedUrls));
            // Rated this version, the player is asked no more.
            Assert.False(lobby.CanShowRateApp());
        });
    }

    [Fact]
    public void APlayerLowOnCreditsIsTargetedWithABonusOnEnteringTheLobby()
    {
        InLobby((ui, lobby, user) =>
        {
            // The remote config's intervention for the cohort of players at 10,000 credits or less.
            user.Credits = 5000;
            BackToTheLobby();
            Assert.Equal("5,000", Text(Dialogs + "CRMDialog/BonusText"));
            Assert.Equal("THANKS!", Text(Dialogs + "CRMDialog/OKButton/Content"));
            double credits = user.Credits;
            Do("click " + Dialogs + "CRMDialog/OKButton", "wait 10");
            Assert.Equal((credits + 5000).ToString("#,0"), Text("Lobby/CreditView/CreditText"));
            // Once in the cooldown: the next entry targets no more.
            user.Credits = 5000;
            BackToTheLobby();
            Assert.False(ui.DialogManager.HasDialogQueued(typeof(InterventionDialog)));
        });
    }
}
