/*
 * Plays the game's promotions and rewards as a player would: the advent calendar, return-reward
 * incentives and scheduled notifications, reward links, promo codes, the rating prompt, the
 * machine survey and CRM interventions. Most tests run inside the in-process engine through
 * InLobby, which hands them the UI, lobby and user objects. They drive the engine with Do command
 * strings such as "click", "wait", "pause", "type" and "open", and read labels back with Text. Two
 * tests start a separate HostSession instead, and one reopens a session on the same data folder to
 * check that a claim was saved. The "Engine" collection keeps these tests from running in parallel
 * with others in it, and process-wide state they change is restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Talvirio.Api;
using Talvirio.Api.Requests;
using Talvirio.Api.Responses;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static HostSession;
using static InProcess;

// The advent calendar, reminders and return rewards, reward links, promo codes,
// rating the app and the survey, CRM interventions, as a player runs them.
[Collection("Engine")]
public class CalendarAndPromotionTests
{
    /// <summary>
    /// The first cell of the calendar's grid. Appending "#2", as the two-day test does, addresses
    /// another cell of the same path.
    /// </summary>
    const string Calendar = Dialogs + "AdventCalendarDialog/CellGrids/CalendarCell(Clone)";
    const string Card = "Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/SingleCardPrefab(Clone)#1";
    /// <summary>
    /// Ends in a slash, as Promo does, so child names are appended directly.
    /// </summary>
    const string MachineUI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";
    const string Promo = Dialogs + "PromoCodeDialog/";

    /// <summary>The lobby entered again, past its terms, daily bonus and notifications' opt-in.</summary>
    static void BackToTheLobby()
    {
        // Reloading the loader scene runs the lobby's entry flow again, so dialogs chosen on
        // entry, such as a CRM intervention, are queued anew.
        UnityEngine.SceneManagement.SceneManager.LoadScene("LobbyLoader");
        // The waits give each dialog time to come up, and the clicks follow the order in which the
        // dialogs appear.
        Do("wait 15", "click " + Dialogs + "GDPRComplianceDialog/AcceptButton", "wait 7", "click " + Dialogs + "DailyBonusDialog/CollectButton", "wait 5",
            "click " + Dialogs + "GenericYesNoDialog/YesButton");
    }

    [Fact]
    public void AReturningPlayerOpensTodaysDoorOfTheAdventCalendarForItsCredits()
    {
        InLobby((ui, lobby, user) =>
        {
            // The remote config's calendar is for players past their first day; its doors count the
            // days from its start, its dates here moved on to start now.
            user.Stats.InstallDate = DateTime.UtcNow.AddDays(-1);
            GameEvent calendar = GameEventManager.Instance.GetEvent("AdventCalendar");
            DateRangeCondition dates = calendar.Conditions.OfType<DateRangeCondition>().Single();
            (dates.StartDate, dates.EndDate) = (DateTime.Now, DateTime.Now + (dates.EndDate - dates.StartDate));
            // Hours on (the calendar's start and the player's last sight of it as far back), the
            // lobby checks its events as at its start.
            void Later(double hours)
            {
                // Moving the start back by the given hours moves the calendar's day count forward
                // without waiting in real time.
                dates.StartDate = dates.StartDate.AddHours(-hours);
                // Before the dialog is first shown there is no seen date, so only an existing one
                // is moved.
                if (user.Dates.TryGetValue(calendar.GetDialogSeenKey(), out DateTime seen))
                {
                    user.Dates[calendar.GetDialogSeenKey()] = seen.AddHours(-hours);
                }
                // Re-queues the event dialogs, then waits up to three seconds for one to appear;
                // when none is expected, the timeout ends the wait.
                lobby.StartCoroutine(lobby.QueueEventDialogs());
                DateTime end = DateTime.Now.AddSeconds(3);
                Until(() => DateTime.Now > end || ui.DialogManager.GetCurrentDialogs().Count > 0);
            }
            // With no hours added, the lobby is at the start day, so today's door is door 1.
            Later(0);
            Assert.Equal("1", Text(Calendar + "/Today/TextMeshDay"));
            Assert.Equal("Advent Calendar", Text(Dialogs + "AdventCalendarDialog/TitleText"));
            double credits = user.Credits;
            Do("click " + Calendar, "wait 2");
            Assert.Equal("5000 free credits!", Text(Dialogs + "CalendarCollectDialog/TitleText"));
            Do("click " + Dialogs + "CalendarCollectDialog/ActionButton", "wait 10");
            // The first door pays 5,000, added both to the user's balance and to the lobby's
            // display.
            Assert.Equal(credits + 5000, user.Credits);
            Assert.Equal((credits + 5000).ToString("#,0"), Text("Lobby/CreditView/CreditText"));
            // Today's door open, the lobby shows the calendar no more today; the next day it opens
            // at the second door.
            Later(5);
            // Five hours on is still the first day, and that door is already open.
            Assert.False(ui.DialogManager.HasDialogQueued(typeof(AdventCalendarDialog)));
            // Twenty-nine hours in all since the start is the second day: its door pays 10,000, so
            // the total rises by 15,000.
            Later(24);
            Do("click " + Calendar + "#2", "wait 2");
            Assert.Equal("10000 free credits!", Text(Dialogs + "CalendarCollectDialog/TitleText"));
            Do("click " + Dialogs + "CalendarCollectDialog/ActionButton", "wait 10");
            Assert.Equal(credits + 15000, user.Credits);
        });
    }

    [Fact]
    public void TheGameKeepsItsRemindersScheduledAndAPlayerBackAfterOneIsDueGetsItsCredits()
    {
        InLobby((ui, lobby, user) =>
        {
            // A round in the machine and back to the lobby, where the hourly bonus is collected.
            Do("click " + Card, "wait 10");
            ui.GotoLobby();
            Do("wait 15");
            ui.DialogManager.CloseAllDialogs();
            Do("click Lobby/DailyBonusButton", "wait 1");
            // Collecting the hourly bonus leaves the install's return reward among the pending
            // incentives; its time is kept so it can be restored.
            Incentive day1 = user.PendingIncentives.Find(i => i is RetentionIncentive);
            DateTime due = day1.TargetTime;
            double credits = user.Credits;
            try
            {
                // Away until the install's first return reward is due, then back.
                Do("pause");
                // While paused, both the incentive and its matching notification are made due now,
                // so resuming processes them as a player's return.
                day1.TargetTime = DateTime.UtcNow;
                ELANManager.Notifications.Find(n => n.Id == 11000).DueUtc = DateTime.UtcNow;
                Do("resume", "wait 10");
                // The first return reward pays 500.
                Assert.Equal(credits + 500, user.Credits);
                Assert.Equal((credits + 500).ToString("#,0"), Text("Lobby/CreditView/CreditText"));
                // Still due: the other return rewards (days 2, 3, 5 and 7), the evening's credits,
                // the sale's next start and the hourly bonus, an hour on.
                Assert.Equal(4, ELANManager.Notifications.FindAll(n => n.Title == "You won 500 FREE bonus credits!").Count);
                Assert.Contains(ELANManager.Notifications, n => n.Title == "Free Credits! Hollywood Jackpot Slots, baby!");
                Assert.Contains(ELANManager.Notifications, n => n.Title == "A sale just started!");
                // The hourly bonus is rescheduled about an hour ahead; 58 minutes leaves slack for
                // the time the test takes.
                Assert.Contains(ELANManager.Notifications, n => n.Title == "Your credit bonus is ready to collect!" && n.DueUtc > DateTime.UtcNow.AddMinutes(58));
            }
            finally
            {
                // The install's rewards are the platform's own objects, shared by the process.
                day1.TargetTime = due;
                // Resetting Collected as well as the time lets a later test find the reward
                // unpaid.
                day1.Collected = false;
            }
        });
    }

    [Fact]
    public void ARewardLinkPaysItsCreditsOnceWithItsMessageAndAMachinesLinkFallsBackToTheLobby()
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
            // The starting balance plus the link's 5,000; the promo test reaches 35,000 after
            // 10,000 from the same start, which agrees.
            Assert.Equal("30,000", game.Text("Lobby/CreditView/CreditText"));
            // Mystery's bundle has no download address: its machine does not load, and the lobby
            // stays (the link is followed once).
            game.Do("open HollywoodClassic://LinkId/entermachine_Mystery");
            game.Wait(10);
            Assert.Equal("Connection lost. The machine could not be downloaded.", game.Text(Dialogs + "LostConnectionDialog/Text"));
            Assert.Equal("30,000", game.Text("Lobby/CreditView/CreditText"));
            // Split returns one more piece than there are matches, so 2 means the machine link was
            // logged exactly once.
            Assert.Equal(2, game.Log.Split("Deep-Link name: HollywoodClassic://LinkId/entermachine").Length);
            // The folder is kept so the second session starts from the same saved player.
            data = game.DataFolder;
        }
        using (HostSession game = new HostSession(data))
        {
            game.Wait(15);
            // Dismisses the prompts of a fresh start before the link is opened.
            ClosePrompts(game.Do);
            game.Do("open HollywoodClassic://LinkId/credits5000");
            game.Wait(3);
            // The claim from the first session was saved, so the same link is refused.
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
            // The promo dialog is reached from the machine's menu, which is why the test first
            // enters a machine.
            game.Click(MachineUI + "MenuButtonSM");
            game.Click(Dialogs + "MenuDialog/PromoCodeButton");
            game.Do("type " + Promo + "InputPage/InputBox WELCOME");
            game.Click(Promo + "InputPage/SubmitButton");
            game.Wait(3);
        }
        Submit();
        Assert.Equal("Welcome! Here are 10,000 free credits.", game.Text(Promo + "SuccessPage/SuccessText"));
        game.Click(Promo + "ClaimButton");
        game.Wait(10);
        // 25,000 plus the code's 10,000.
        Assert.Equal("35,000", game.Text(MachineUI + "CreditDisplay"));
        // The code is once only.
        Submit();
        Assert.Equal("Sorry! This code is invalid or was already claimed.", game.Text(Promo + "FailPage/FailText"));
        // A refused code shows no claim button, so nothing can be collected.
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
            // 500 from the hourly bonus and 10,000 for submitting the five-star rating.
            Assert.Equal(credits + 500 + 10000, user.Credits);
            Assert.Equal("Reward 20,000 Credits", Text(Dialogs + "RateAppDialog_Step2C/CreditTextField"));
            Do("click " + Dialogs + "RateAppDialog_Step2C/AcceptButton", "wait 10");
            // 500 + 10,000 + 20,000 gives the 30,500 shown in the lobby.
            Assert.Equal((credits + 30500).ToString("#,0"), Text("Lobby/CreditView/CreditText"));
            // Accepting opened exactly one URL, the store page.
            Assert.Equal("market://details?id=com.CalreTro.HollywoodClassic", Assert.Single(EngineHost.OpenedUrls));
            // Rated this version, the player is asked no more.
            Assert.False(lobby.CanShowRateApp());
            // The menu's row opens the store page too.
            Do("click Lobby/MenuButtonSM", "click " + Dialogs + "MenuDialog/RateAppButton");
            // The menu's row opens the same URL again, so the list holds it twice.
            Assert.Equal(new[] { EngineHost.OpenedUrls[0], EngineHost.OpenedUrls[0] }, EngineHost.OpenedUrls);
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

    // The rules the jobs rest on.

    [Fact]
    public void AnIncentivePaysOnceBetweenItsTimeAndItsExpiryAndNeverBeforeOrAfter()
    {
        InLobby((ui, lobby, user) =>
        {
            // Times are hours from now; the reward is credits only.
            Incentive Add(double targetHours, double expireHours, double credits)
            {
                Incentive incentive = new Incentive { TargetTime = DateTime.UtcNow.AddHours(targetHours), ExpireTime = DateTime.UtcNow.AddHours(expireHours),
                    Reward = new List<Resource> { new Resource { Name = "Credits", Count = credits } } };
                user.PendingIncentives.Add(incentive);
                return incentive;
            }
            // Only the first window contains now: early starts an hour ahead, and expired ended an
            // hour ago.
            Incentive due = Add(-1, 1, 100), early = Add(1, 2, 1000), expired = Add(-2, -1, 10000);
            double credits = user.Credits;
            // Pausing and resuming makes the game process its pending incentives.
            Do("pause", "resume");
            // Only the due incentive's 100 is paid; the expired one is dropped without paying.
            Assert.Equal(credits + 100, user.Credits);
            Assert.Contains(early, user.PendingIncentives);
            Assert.DoesNotContain(due, user.PendingIncentives);
            Assert.DoesNotContain(expired, user.PendingIncentives);
            // A second round pays nothing more: the due incentive is gone and the early one is
            // still not due.
            Do("pause", "resume");
            Assert.Equal(credits + 100, user.Credits);
        });
    }

    [Fact]
    public void TheCalendarsDoorsArePastOrTodayOrLockedByTheDaysSinceItsStartAndAPastOneUnopenedIsMissed()
    {
        InLobby((ui, lobby, user) =>
        {
            DateTime start = GameEventManager.Instance.GetEvent("AdventCalendar").GetNextStartDate();
            int[] Doors(double days)
            {
                // Closing first makes the new calendar the only dialog, at index 0.
                ui.DialogManager.CloseAllDialogs();
                ui.ShowAdventCalendarDialog(start.AddDays(days));
                AdventCalendarDialog calendar = (AdventCalendarDialog)ui.DialogManager.GetCurrentDialogs()[0];
                // The cells' states, in grid order.
                return Array.ConvertAll(calendar.CellGrids.GetComponentsInChildren<CalendarCell>(), c => c.CurrentState);
            }
            // Half a day in, the first door is today's and the others are still locked.
            Assert.Equal(new[] { CalendarCell.CellState.BUFF_ACTIVE_WITHOUT_CHECKMARK, CalendarCell.CellState.STATIC, CalendarCell.CellState.STATIC }, Doors(0.5));
            user.SetFlag("AdventCollectedOnDay1");
            // Two and a half days in, with only day 1 collected: day 1 is checked, day 2 is past
            // and unopened, and day 3 is today.
            Assert.Equal(new[] { CalendarCell.CellState.BUFF_ACTIVE_WITH_CHECKMARK, CalendarCell.CellState.INVALID_WITH_CHECKMARK, CalendarCell.CellState.BUFF_ACTIVE_WITHOUT_CHECKMARK }, Doors(2.5));
            // Showing the calendar flags the missed day 2 but not the collected day 1.
            Assert.True(user.HasFlag("AdventMissedOnDay2"));
            Assert.False(user.HasFlag("AdventMissedOnDay1"));
        });
    }

    [Fact]
    public void TheMachineSurveyFollowsAHundredSpinsPaysItsRatingOnceAndWaitsThreeDaysAfterADismissal()
    {
        InLobby((ui, lobby, user) =>
        {
            // Enters the machine, sets its spin count, then leaves; the result says whether
            // leaving queued the survey.
            bool SurveyOnLeaving(double spins)
            {
                Do("click " + Card, "wait 10");
                user.SetResource("Orchard_SpinCount", spins);
                ui.GotoLobby();
                Do("wait 10");
                return ui.DialogManager.HasDialogQueued(typeof(NPSDialog));
            }
            // 100 spins is not enough; it takes more than a hundred.
            Assert.False(SurveyOnLeaving(100));
            Assert.True(SurveyOnLeaving(101));
            Do("click " + Dialogs + "NPSDialog/XButton");
            // Right after the dismissal, the wait keeps the survey away.
            Assert.False(SurveyOnLeaving(150));
            // Stored as seconds since DateTime.MinValue, three days and one minute ago, just past
            // the wait.
            user.SetResource("NPSDismissedTime", DateTime.UtcNow.AddDays(-3).AddMinutes(-1).Subtract(DateTime.MinValue).TotalSeconds);
            Assert.True(SurveyOnLeaving(150));
            // A rating of 4 offers 3,000 credits.
            Do("click " + Dialogs + "NPSDialog/RadioButtons/Rate4/UIItem");
            Assert.Equal("Collect 3,000", Text(Dialogs + "NPSDialog/RewardText"));
            double credits = user.Credits;
            Do("click " + Dialogs + "NPSDialog/ActionButton");
            Assert.Equal(credits + 3000, user.Credits);
            // Once the survey has paid, it is not shown again.
            Assert.False(SurveyOnLeaving(200));
        });
    }

    [Fact]
    public void ALowRatingLeadsToTheSupportMailAndTheGameAsksAgainAWeekLaterFromTheThirdSession()
    {
        InLobby((ui, lobby, user) =>
        {
            user.SetResource("RatingSessionDays", 3);
            // Three stars lead to the step with the support mail instead of the store.
            Do("click Lobby/DailyBonusButton", "wait 1", "click Lobby/RateAppPostBonus", "wait 1", "click " + Dialogs + "RateAppDialog_Step1/Star3",
                "click " + Dialogs + "RateAppDialog_Step1/SubmitButton", "wait 1", "click " + Dialogs + "RateAppDialog_Step2B/SendEmailButton");
            // Exactly one URL was opened, and it is a mail link.
            Assert.StartsWith("mailto:", Assert.Single(EngineHost.OpenedUrls));
            Assert.False(lobby.CanShowRateApp());
            // A week after the last rating, only the session count still decides.
            user.SetDate("LastRatingDate", DateTime.UtcNow.AddDays(-7));
            user.SetResource("RatingSessionDays", 2);
            Assert.False(lobby.CanShowRateApp());
            user.SetResource("RatingSessionDays", 3);
            Assert.True(lobby.CanShowRateApp());
        });
    }

    [Fact]
    public void ARewardLinkInAnotherFormPaysAndAnUnknownOneIsRefusedWithTheServersWord()
    {
        InLobby((ui, lobby, user) =>
        {
            try
            {
                double credits = user.Credits;
                // The same reward, carried as a LinkId query parameter in a web link.
                Do("open https://promo.example/?LinkId=credits5000&source=mail");
                // Waits for the payment rather than a fixed time.
                Until(() => user.Credits > credits);
                Assert.Equal(credits + 5000, user.Credits);
                // An unknown LinkId, for which the server's message is shown.
                Do("open HollywoodClassic://LinkId/summer");
                // Back in the lobby, the day's bonus comes first.
                ui.DialogManager.CloseAllDialogs();
                Until(() => Text(Dialogs + "GenericDialog/BodyText") != null);
                Assert.Equal("This link is not valid.", Text(Dialogs + "GenericDialog/BodyText"));
                Assert.Equal(credits + 5000, user.Credits);
            }
            finally
            {
                // The app link URL is static and shared by the process, so it is cleared for the
                // tests that follow.
                Facebook.Unity.FB.AppLinkUrl = null;
            }
        });
    }

    [Fact]
    public void ADailyCodeIsRefusedWithinADayOfItsLastClaimAndAnUnknownCodeGetsTheErrorPage()
    {
        InLobby((ui, lobby, user) =>
        {
            // Submits a code from the machine's menu, waits for the fail page and checks that no
            // claim button appears. It then closes the dialog so the next call starts fresh, and
            // returns the failure text.
            string Submit(string code)
            {
                Do("click " + MachineUI + "MenuButtonSM", "click " + Dialogs + "MenuDialog/PromoCodeButton", "type " + Promo + "InputPage/InputBox " + code,
                    "click " + Promo + "InputPage/SubmitButton");
                Until(() => !string.IsNullOrEmpty(Text(Promo + "FailPage/FailText")));
                string fail = Text(Promo + "FailPage/FailText");
                Assert.Null(GameObject.Find(Promo + "ClaimButton"));
                Do("click " + Promo + "CloseButton", "wait 1");
                return fail;
            }
            Do("click " + Card, "wait 10");
            double credits = user.Credits;
            // Last claimed 23 hours ago, still within the day.
            user.Dates["PromoCodeDAILY"] = DateTime.UtcNow.AddHours(-23);
            Assert.Equal("Sorry! You have already claimed this promo code today.", Submit("DAILY"));
            // An unknown code gets the general error text rather than an "invalid" message.
            Assert.Equal("Sorry! Something went wrong with your promo code request. Please try again later.", Submit("SUMMER"));
            // Neither refusal paid anything.
            Assert.Equal(credits, user.Credits);
        });
    }

    [Fact]
    public void ACodeSentAsTheNetworkDropsGetsTheErrorPageOnceItsRetriesAreSpent()
    {
        InLobby((ui, lobby, user) =>
        {
            Do("click " + Card, "wait 10", "click " + MachineUI + "MenuButtonSM", "click " + Dialogs + "MenuDialog/PromoCodeButton",
                "type " + Promo + "InputPage/InputBox WELCOME");
            double credits = user.Credits;
            // The code goes out just as the device loses its network.
            GameObject.Find(Promo + "InputPage/SubmitButton").GetComponent<tk2dUIItem>().SimulateClick();
            EngineHost.Offline = true;
            // Thirty seconds leaves time for the retries to run out before the error page is
            // checked.
            Do("wait 30");
            Assert.Equal("Sorry! Something went wrong with your promo code request. Please try again later.", Text(Promo + "FailPage/FailText"));
            Assert.Equal(credits, user.Credits);
        });
    }

    [Fact]
    public void AnAnswerThatCannotBeReadOrNeverCameIsReportedOnceAsAFailure()
    {
        InLobby((ui, lobby, user) =>
        {
            List<ErrorResponse> errors = new List<ErrorResponse>();
            // Any success fails the test; both failure callbacks collect into the same list.
            TalvirioHandler handler = new TalvirioHandler(response => Assert.Fail("Read as a success"), errors.Add, errors.Add);
            // Only a 200 status maps to a response type, DeviceRegisterResponse.
            TalvirioStandardWrapper request = new TalvirioStandardWrapper(TalvirioVerb.Get, null,
                new Dictionary<int, Type> { { 200, typeof(DeviceRegisterResponse) } }, false, 10f);
            void Answer()
            {
                // A list of names where the device's registration is awaited.
                using UnityWebRequest connection = UnityWebRequest.Get("http://game/GenericNames.txt");
                connection.SendWebRequest();
                // The handler is given the connection right after sending.
                handler.OnResponse(request, connection);
            }
            Answer();
            EngineHost.Offline = true;
            Answer();
            // The first answer, whose body is not read as a DeviceRegisterResponse, is reported
            // with code 200; the offline one is reported with code 0. Each is reported once.
            Assert.Equal(new[] { 200, 0 }, errors.Select(error => error.Code));
        });
    }
}
