using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Engine;
using UnityEngine;
using Xunit;
using static HostSession;
using static InProcess;

// The daily streak bonus, the hourly bonus, symbol upgrades, rewarded video,
// interstitial ads, the mailbox, free play and the hot seat, as a player runs them.
[Collection("Engine")]
public class RewardsAdsAndMailTests
{
    const string Card = "Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/SingleCardPrefab(Clone)#1";
    const string MachineUI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";

    /// <summary>
    /// The data folder of a player past the first-time experience (ads wait for its end): the day's
    /// bonus collected, spins at 200 up to level 2, where the next tap of spin shows the
    /// experience's last dialog; the session has quit.
    /// </summary>
    static string PlayerPastFirstTimeExperience()
    {
        using HostSession game = PlayerPastDailyBonus();
        game.Click(Card);
        game.Wait(10);
        game.Click(MachineUI + "BetAddButton");
        for (int i = 0; i < 60 && game.Text(MachineUI + "LevelUI/LevelText") != "2"; i++)
        {
            game.Click(MachineUI + "SpinButton");
            game.Wait(7);
            game.PickTiles();
        }
        // The next tap that is taken (the level-up banner closes on its own; free spins play out;
        // the level's e-mail request is declined).
        for (int i = 0; i < 10 && !game.Tree().ContainsKey(Dialogs + "Bet_Level_Up"); i++)
        {
            game.Wait(5);
            game.DeclineEmailRequest();
            game.Click(MachineUI + "SpinButton");
            game.Wait(2);
        }
        Assert.Contains(Dialogs + "Bet_Level_Up", game.Tree().Keys);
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
        using HostSession game = PlayerPastDailyBonus();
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
        using HostSession game = new HostSession(PlayerPastFirstTimeExperience());
        game.Wait(15);
        ClosePrompts(game.Do);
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
        // Then the 4x video is offered: it pays four times the credits.
        game.Click(Dialogs + "GenericDialog/ActionButton");
        game.Wait(1);
        credits = double.Parse(game.Text("Lobby/CreditView/CreditText"), System.Globalization.NumberStyles.Number);
        Assert.Equal("Watch one more video for 4x the credits!", game.Text(Dialogs + "RewardVideoExtraBonus/Text"));
        game.Click(Dialogs + "RewardVideoExtraBonus/ActionButton");
        game.Wait(10);
        tree = game.Tree();
        Assert.Equal("You have recieved 4000 credits!", tree[Dialogs + "GenericDialog/BodyText"].Text);
        Assert.Equal((credits + 4000).ToString("#,0"), tree["Lobby/CreditView/CreditText"].Text);
    }

    [Fact]
    public void OpeningAMachineShowsAnInterstitialOnceTheFirstTimeExperienceIsBehind()
    {
        using HostSession game = new HostSession(PlayerPastFirstTimeExperience());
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
        using HostSession game = PlayerPastDailyBonus();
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

    [Fact]
    public void APlayerPastLevel1BackAfterABreakIsOfferedItsMailsLimitedTimeOffer()
    {
        const string Offer = Dialogs + "LimitedTimeOfferDialog/";
        InLobby((ui, lobby, user) =>
        {
            // At level 2 the local mail holds the offer; back after six hours away (as the admin's
            // incentives page shifts the session's end), the new session shows it.
            user.Exp = 5000;
            user.UpdateLevel();
            Do("pause");
            user.Stats.LastPossibleSessionEnd = DateTime.UtcNow.AddHours(-6);
            Do("resume", "wait 35");
            // The dialogs before it closed (the day's bonus, the doubled hourly bonus's news).
            for (int i = 0; i < 5 && !ui.DialogManager.GetCurrentDialogs().Any(d => d is LimitedTimeOfferDialog); i++)
            {
                ui.DialogManager.GetCurrentDialogs().ForEach(d => d.Close());
                Do("wait 1");
            }
            Do("wait 3");
            // Double the credits of its package.
            Assert.Equal((2 * PlatformConstants.PurchaseManager.GetPackageByName("Credits499").GetGrantValue("Credits")).ToString("#,0"), Text(Offer + "CreditsTextMesh"));
            Do("click " + Offer + "ActionButton", "wait 1");
            Assert.NotNull(GameObject.Find(Dialogs + "PurchaseExecutor"));
        });
    }

    [Fact]
    public void AWinOnSummitLandsInTheHotSeatAndALosingStreakOffersFreeSpinsAtTheBet()
    {
        const string Summit = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";
        InLobby((ui, lobby, user) =>
        {
            // A player at level 2, where Summit opens (the remote config's hot seat plays there); its
            // first tap of spin shows the first-time experience's last dialog.
            user.Exp = 5000;
            user.UpdateLevel();
            Do("click " + CardInView(InProcess.Run, "Summit"), "wait 10", "click " + Summit + "SpinButton", "wait 1");
            ui.DialogManager.CloseAllDialogs();
            // The game's QA seeds: a win of 300; then three losses.
            try
            {
                SlotLogic.OverwriteSeed(30);
                double credits = user.Credits;
                Do("click " + Summit + "SpinButton", "wait 20");
                // The level's e-mail request, which the spin queued first, declined.
                Do("click " + Dialogs + "EmailRequest/CloseButton", "click " + Dialogs + "EmailRequest/ForfeitConfirmationPage/ForfeitButton", "wait 1");
                Assert.Equal("+300", Text(Dialogs + "HotSeatDialog/BonusText"));
                // The win, the hot seat's as much again, and level 2's grant, paid with its first spin.
                Assert.Equal(credits - 100 + 300 + 300 + 2000, user.Credits);
                Do("click " + Dialogs + "HotSeatDialog/OKButton", "wait 5");
                Assert.Equal(user.Credits.ToString("#,0"), Text(Summit + "CreditDisplay"));

                // Down to 5,000 credits (free play's condition).
                user.Credits = 5000;
                SlotLogic.OverwriteSeed(1);
                for (int i = 0; i < 3; i++)
                {
                    Do("click " + Summit + "SpinButton", "wait 6");
                }
                Assert.Equal("5", Text(Dialogs + "FreePlayDialog/SpinCountTextMesh"));
                Assert.Equal(4700, user.Credits);
                Do("click " + Dialogs + "FreePlayDialog/ActionButton", "wait 3");
                Assert.Equal("5", Text(Summit + "MailboxFreespinUI/FreespinUI/Counter"));
                Do("wait 60");
                // Five spins at the bet of 100 that cost nothing; the hot seat waits out its day.
                Assert.Equal(4700, user.Credits);
                Assert.Equal(0, user.GetResource("mailFreespins").Count);
                Assert.Null(Text(Summit + "MailboxFreespinUI/FreespinUI/Counter"));
            }
            finally
            {
                SlotLogic.SeedOverwrite = 0;
            }
        });
    }

    // Free play goes on after the free spins one of its spins won: back on the reels, its next
    // spin waits for the last one's animations instead of being taken as a tap that skips them.
    [Fact]
    public void FreePlayGoesOnAfterTheFreeSpinsOneOfItsSpinsWon()
    {
        InLobby((ui, lobby, user) =>
        {
            // A player at level 2, past the first-time experience's scripted wins once its first
            // tap of spin has shown the experience's last dialog.
            user.Exp = 5000;
            user.UpdateLevel();
            Do("click " + Card, "wait 10", "click " + MachineUI + "SpinButton", "wait 1");
            ui.DialogManager.CloseAllDialogs();
            user.Credits = 5000;
            try
            {
                // The game's QA seeds: three losses, then three scatters on the first free spin.
                SlotLogic.OverwriteSeed(12);
                for (int i = 0; i < 3; i++)
                {
                    Do("click " + MachineUI + "SpinButton", "wait 6");
                }
                // The level's e-mail request, which its first spin queued, declined.
                Do("click " + Dialogs + "EmailRequest/CloseButton", "click " + Dialogs + "EmailRequest/ForfeitConfirmationPage/ForfeitButton");
                Do("click " + Dialogs + "FreePlayDialog/ActionButton");
                SlotLogic.OverwriteSeed(25);
                Do("wait 30");
                Assert.True(user.GetResource("FreeSpin").Count > 0);
                Do("wait 150");
                Assert.Equal(0, user.GetResource("mailFreespins").Count);
                Assert.Null(Text(MachineUI + "MailboxFreespinUI/FreespinUI/Counter"));
            }
            finally
            {
                SlotLogic.SeedOverwrite = 0;
            }
        });
    }

    // The rules the jobs rest on.

    [Fact]
    public void TheDailyStreakGrowsDayByDayWithWeeklyMilestonesAndStartsOverAfterAMissedDay()
    {
        InLobby((ui, lobby, user) =>
        {
            // Days since the last collect and the streak then: the day and multiplier offered.
            foreach ((int daysAgo, int streak, string day, string multiplier) in new[] { (1, 1, "DAY 2", "x2"), (1, 13, "DAY 14", "x14"),
                (1, 29, "DAY 30", "x30"), (2, 9, "DAY 1", "x1"), (1, 6, "DAY 7", "x7") })
            {
                ui.DialogManager.CloseAllDialogs();
                user.SetDate("ConsecutiveDailyBonusLocal", DateTime.Now.AddDays(-daysAgo));
                user.SetResource("ConsecutiveDailyBonus", streak);
                lobby.CheckForConsecutiveDailyBonus(ui);
                DailyBonusDialog dialog = (DailyBonusDialog)ui.DialogManager.GetCurrentDialogs()[0];
                Assert.Equal(day, dialog.StreakText.text);
                Assert.Equal(multiplier, dialog.MultiplierText.text);
            }
            // Day 7 collected: seven times the base of 5,000; nothing more is offered today.
            double credits = user.Credits;
            Do("wait 6", "click " + Dialogs + "DailyBonusDialog/CollectButton");
            Assert.Equal(credits + 35000, user.Credits);
            Assert.Equal(7, user.GetResource("ConsecutiveDailyBonus").Count);
            lobby.CheckForConsecutiveDailyBonus(ui);
            Assert.Empty(ui.DialogManager.GetCurrentDialogs());
        });
    }

    [Fact]
    public void TheHourlyBonusPaysItsAmountAndTheVIPShareOnceAnHour()
    {
        InLobby((ui, lobby, user) =>
        {
            double credits = user.Credits;
            user.LastCollection = DateTime.Now.AddMinutes(-59);
            lobby.CollectHourlyBonus();
            Assert.Equal(credits, user.Credits);
            user.LastCollection = DateTime.Now.AddMinutes(-61);
            lobby.CollectHourlyBonus();
            Assert.Equal(credits + 500, user.Credits);
            // An active override sets the amount; a Silver VIP gets 150% of it more.
            user.SetResource("VIPPoints", 500);
            HourlyBonusOverride bonus = new HourlyBonusOverride(DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1), 2000, 0, 24, false);
            ConfigManager.Instance.HourlyBonusOverrides.Add(bonus);
            try
            {
                user.LastCollection = DateTime.Now.AddMinutes(-61);
                lobby.CollectHourlyBonus();
                Assert.Equal(credits + 500 + 2000 + 3000, user.Credits);
            }
            finally
            {
                ConfigManager.Instance.HourlyBonusOverrides.Remove(bonus);
            }
        });
    }

    [Fact]
    public void WithTheBonusNotificationExperimentsOnAndNoNotificationConfigsTheDailyAndHourlyBonusesStillPay()
    {
        InLobby((ui, lobby, user) =>
        {
            UserManager.Instance.SetExperimentOverrideAdmin("DailyBonusNotif", 1);
            UserManager.Instance.SetExperimentOverrideAdmin("HourlyBonusNotif", 1);
            try
            {
                // Day 2 of the streak: twice the base of 5,000; then the hourly bonus of 500.
                user.SetDate("ConsecutiveDailyBonusLocal", DateTime.Now.AddDays(-1));
                user.SetResource("ConsecutiveDailyBonus", 1);
                lobby.CheckForConsecutiveDailyBonus(ui);
                double credits = user.Credits;
                Do("wait 6", "click " + Dialogs + "DailyBonusDialog/CollectButton");
                Assert.Equal(credits + 10000, user.Credits);
                user.LastCollection = DateTime.Now.AddMinutes(-61);
                lobby.CollectHourlyBonus();
                Assert.Equal(credits + 10500, user.Credits);
            }
            finally
            {
                UserManager.Instance.Experiments.Remove("DailyBonusNotif");
                UserManager.Instance.Experiments.Remove("HourlyBonusNotif");
            }
        });
    }

    [Fact]
    public void ASymbolUpgradeChargesItsLevelsCostAndStopsShortOfTokensOrAtTheTop()
    {
        EngineHost.Reset();
        User user = UserManager.Instance.User = new User();
        SlotConfig config = new SlotConfig(Encoding.UTF8.GetBytes("{ \"Name\": \"Hourly\", \"Symbols\": [ { \"Name\": \"Cherry\" } ], \"SymbolUpgradeCosts\": [ 10, 20, 0 ] }"));
        // Tokens given, then the level and tokens after an upgrade.
        foreach ((int tokens, int level, int left) in new[] { (25, 1, 15), (15, 1, 15), (25, 2, 5), (100, 2, 100) })
        {
            user.SetResource("UpgradeTokens", tokens);
            UserManager.Instance.UpgradeSymbol(config.Symbols[0], config, "SymbolUpgradeDialog");
            Assert.Equal(level, user.GetResource("HourlyCherry").Count);
            Assert.Equal(left, user.GetResource("UpgradeTokens").Count);
        }
    }

    [Fact]
    public void ARewardedVideoPaysOnlyWhenWatchedToTheEndAsItsAdUnitRewards()
    {
        // One listener for the ad events, as in a process that starts the game once.
        MoPubManager.OnRewardedVideoReceivedRewardEvent = null;
        MoPubManager.OnRewardedVideoClosedEvent = null;
        InLobby((ui, lobby, user) =>
        {
            string[] units = AdPlatformConstants.GetConfig<MoPubConfig>().RewardedVideoAdUnits;
            user.SetFlag("Ftue_Has_Ended");
            AdManager.Instance.MoPubListener.LoadRewardedVideos("lobby");
            Do("wait 1");
            double credits = user.Credits;
            MoPubAndroid.WatchedToEnd = false;
            try
            {
                AdManager.Instance.MoPubListener.ShowRewardedVideo("lobby", units[0]);
                Do("wait 1");
            }
            finally
            {
                MoPubAndroid.WatchedToEnd = true;
            }
            Assert.Equal(credits, user.Credits);
            // Closed, the unit loads again; watched, it pays its credits.
            AdManager.Instance.MoPubListener.ShowRewardedVideo("lobby", units[0]);
            Do("wait 1");
            Assert.Equal(credits + 1000, user.Credits);
            // The daily bonus unit makes the hourly bonus due three seconds later.
            user.LastCollection = DateTime.Now;
            AdManager.Instance.MoPubListener.ShowRewardedVideo("lobby", units[1]);
            Do("wait 1");
            Assert.InRange((DateTime.Now - user.LastCollection).TotalSeconds, 3590, 3600);
        });
    }

    [Fact]
    public void AnInterstitialShowsOnlyToANonPayerPastTheFtueWhoseAdUnitFilled()
    {
        EngineHost.Reset();
        User user = UserManager.Instance.User = new User();
        AdStateMachine ads = new AdStateMachine();
        ads.TriggerPlacement("slot_machine_load", "unit");
        Assert.IsType<IdleAdState>(ads.CurrentState);
        user.SetFlag("Ftue_Has_Ended");
        user.Stats.PayerStatus = true;
        ads.TriggerPlacement("slot_machine_load", "unit");
        Assert.IsType<IdleAdState>(ads.CurrentState);
        user.Stats.PayerStatus = false;
        user.AdUnitLoadMap["unit"] = true;
        ads.TriggerPlacement("slot_machine_load", "unit");
        Assert.IsType<ShowMoPubAdState>(ads.CurrentState);
        MoPubManager.OnInterstitialShownEvent("unit", "Interstitial");
        Assert.IsType<IdleAdState>(ads.CurrentState);
        // The ad shown is spent: the next placement waits for the unit to fill again.
        ads.TriggerPlacement("slot_machine_load", "unit");
        Assert.IsType<AttemptFillAdState>(ads.CurrentState);
    }

    [Fact]
    public void TheInboxTappedOverTheCouponsStoreListsTheMailOnceTheStoreCloses()
    {
        InLobby((ui, lobby, user) =>
        {
            const string Mailbox = Dialogs + "MailboxDialog/";
            Do("click Lobby/Mailbox/InboxButton", "wait 3");
            // The coupon's Apply opens the store; the mailbox tapped over it is built while it waits.
            Do("click " + Mailbox + "ScrollArea/contentContainer/MailboxCell(Clone)#3/OKButton", "wait 1");
            Do("click Lobby/Mailbox/InboxButton", "wait 3", "click " + Dialogs + "VIPPurchaseDialog/CloseButton", "wait 1");
            Assert.Equal(new[] { "A gift for you", "Free spins", "Coupon" },
                Array.ConvertAll(GameObject.Find(Mailbox + "ScrollArea/contentContainer").GetComponentsInChildren<MailboxCellStyled>(), c => c.Title.text));
        });
    }

    [Fact]
    public void AClaimOrHideTheServerTakesWithNoContentClearsItsNoteAndKeepsTheMailOut()
    {
        InLobby((ui, lobby, user) =>
        {
            MailboxManager mailbox = MailboxManager.Instance;
            mailbox.RequestMail();
            Until(() => !mailbox.IsInitializing());
            List<Mail> mail = new List<Mail>(mailbox.GetMail());
            Assert.Equal(3, mail.Count);
            Mail gift = mail.Find(m => m.Type == Mail.MailType.FreeCredits);
            Mail coupon = mail.Find(m => m.Type == Mail.MailType.Coupon);
            // A claim as the mail's cell makes it: the note stays until the server takes it.
            user.Strings["Mailbox_" + gift.TalvirioId] = "claim";
            mailbox.ClaimMail(gift);
            Until(() => !user.Strings.ContainsKey("Mailbox_" + gift.TalvirioId));
            Assert.False(user.Strings.ContainsKey("Mailbox_" + gift.TalvirioId));
            // A hide noted but never sent goes with the next fetch, which leaves the mail out.
            user.Strings["Mailbox_" + coupon.TalvirioId] = "hide";
            mailbox.RequestMail();
            Until(() => !user.Strings.ContainsKey("Mailbox_" + coupon.TalvirioId));
            Assert.Equal(Mail.MailType.FreeSpins, Assert.Single(mailbox.GetMail()).Type);
            Assert.False(user.Strings.ContainsKey("Mailbox_" + coupon.TalvirioId));
        });
    }

    [Fact]
    public void FreePlayIsOfferedToALowPlayerAfterThreeLossesInARowOnceADay()
    {
        InLobby((ui, lobby, user) =>
        {
            // At a machine, which free play's blacklist is looked up for.
            Do("click " + Card, "wait 10");
            FreePlayManager freePlay = FreePlayManager.Instance;
            void Spins(params double[] wins)
            {
                foreach (double won in wins)
                {
                    freePlay.OnSpinResult(100, won);
                }
            }
            Spins(50, 0, 0, 0);
            Assert.False(ui.DialogManager.HasDialogQueued(typeof(FreePlayDialog)));
            user.Credits = 5000;
            Spins(50, 0, 0, 20, 0, 0);
            Assert.False(ui.DialogManager.HasDialogQueued(typeof(FreePlayDialog)));
            Spins(0);
            Assert.True(ui.DialogManager.HasDialogQueued(typeof(FreePlayDialog)));
            ui.DialogManager.CloseAllDialogs();
            freePlay.TriggerFreePlay(5, 100);
            Assert.Equal(5, user.GetResource("mailFreespins").Count);
            user.SetResource("mailFreespins", 0);
            Spins(0, 0, 0);
            Assert.False(ui.DialogManager.HasDialogQueued(typeof(FreePlayDialog)));
            Spins(50);
        });
    }
}
