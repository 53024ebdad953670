/*
 * Builds an admin page of player-data debug controls. SetRows builds Rows once from the current
 * user, pairing text fields with buttons whose callbacks read the field text when pressed and
 * write straight into UserManager's user. Draw renders those rows with scrolling. Labels computed
 * in SetRows, such as the favorite package, the bump date and the no-ads time, are snapshots that
 * refresh only when SetRows runs again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Engine;
using UnityEngine;

public class AdminPlayerDataPage : AdminPage
{
    private const string PLAYER_DATA_TITLE_TEXT = "Player Data";
    /// <summary>
    /// One inner list per row of elements.
    /// </summary>
    private List<List<AdminElement>> Rows;
    private DateTime NoAdEndTime = DateTime.MinValue;
    /// <summary>
    /// Assigned only by its own button on this page.
    /// </summary>
    private bool PlayerDataUnlockAllMachines;
    private AdminElement PlayerData;
    private AdminController Controller;


    public AdminPlayerDataPage(AdminController controller) : base(controller)
    {
        Controller = controller;
        SetRows();
    }

    public void SetRows()
    {
        Rows = new List<List<AdminElement>>();

        PlayerData = new AdminElement(AdminElementType.TEXT_AREA, "Rocket ID: " + Talvirio.RocketNetwork.Id);        
        Rows.Add(new List<AdminElement>{PlayerData, new AdminElement(AdminElementType.BUTTON, "Test Review", (element) => { })});

        // The Turbo Spin callback captures this user object; the other buttons re-read
        // UserManager.Instance.User on each press.
        User user = UserManager.Instance.User;
        Rows.Add(new List<AdminElement> {new AdminElement(AdminElementType.TEXT_AREA, "Support ID: " + user.UserID)});
        Rows.Add(new List<AdminElement> {new AdminElement(AdminElementType.BUTTON, "Turbo Spin Toggle", (element) =>
        {
            if (user.TurboSpin)
                user.TurboSpin = false;
            else
                user.TurboSpin = true;

            Controller.State = AdminState.OFF;

        })});
        string mostRecent = user.GetMostCommonPackageName();
        // A null package name is shown as None.
        var packageText = new AdminElement(AdminElementType.LABEL, mostRecent == null ? "FavoritePackage: None" : "FavoritePackage: " + mostRecent);
        var userLevel = new AdminElement(AdminElementType.TEXT_FIELD, "20");
        Rows.Add(new List<AdminElement> {packageText});
        Rows.Add(new List<AdminElement> {userLevel, new AdminElement(AdminElementType.BUTTON, "Set User Level", (element) =>
        {
            int level = 0;
            // Only integers above 1 are applied: "20" calls SetLevelToBefore(20), while "1", "0"
            // or non-numeric text does nothing.
            if (int.TryParse(userLevel.Text, out level) &&
                level > 1)
            {
                UserManager.Instance.SetLevelToBefore(level);
                // The experience display is refreshed only when a slot machine UI is open.
                if (Controller.UI.CurrentSlotMachineUI != null)
                    Controller.UI.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, true);

            }
        })});

        var credits = new AdminElement(AdminElementType.TEXT_FIELD, "100000");
        Rows.Add(new List<AdminElement> {credits, new AdminElement(AdminElementType.BUTTON, "Set Credits", (element) =>
        {
            int creds = 0;
            // The parsed amount is added rather than assigned: with 50000 credits, the default
            // 100000 gives 150000, and a negative entry subtracts.
            if (int.TryParse(credits.Text, out creds))
            {
                UserManager.Instance.User.Credits += creds;
                if (Controller.UI.CurrentSlotMachineUI != null)
                    Controller.UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, true);
            }
        }), 
            new AdminElement(AdminElementType.BUTTON, "Reset Credits", (element) => {
            // Subtracting the current balance from itself leaves zero.
            double creds = UserManager.Instance.User.Credits;
            UserManager.Instance.User.Credits -= creds;
            if (Controller.UI.CurrentSlotMachineUI != null)
                Controller.UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, true);
        })});

        AdminElement vipPoints = new AdminElement(AdminElementType.TEXT_FIELD, "10000");
        Rows.Add(new List<AdminElement> {vipPoints, new AdminElement(AdminElementType.BUTTON, "Give VIP Points",(element) =>
        {
            double amount = Convert.ToDouble(vipPoints.Text);
            UserManager.Instance.AddVIPPoints(amount, "adminPanel");
        }), 
            new AdminElement(AdminElementType.BUTTON, "Reset VIP Points", (element) => {
            UserManager.Instance.User.SetResource("VIPPoints", 0);
        }) });

        AdminElement resourceName = new AdminElement(AdminElementType.TEXT_FIELD, "Water");
        AdminElement resourceAmount = new AdminElement(AdminElementType.TEXT_FIELD, "10");
        Rows.Add(new List<AdminElement> {resourceName, resourceAmount, new AdminElement(AdminElementType.BUTTON, "Set Resource", (element) =>
        {
            UserManager.Instance.User.GetResource(resourceName.Text).Count = Convert.ToDouble(resourceAmount.Text);
        })});


        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON, "Reset User", (element) => {
            // Reset
            UserManager.Instance.NewUser();
            UserManager.EnsureSetup(UserManager.Instance.User);
            // The bundle config is read from the Bundles text asset in Resources through an
            // in-memory stream over its bytes; a missing or non-text asset leaves bundles null.
            TextAsset bundles = Resources.Load("Bundles") as TextAsset;
            Stream reader = new MemoryStream(bundles.bytes);
            UserManager.Instance.User.LastBundleConfig = new BundleConfig(reader);
            UserManager.Instance.Save(true);
            // Flags are replaced with an empty dictionary after Save(true) has been called.
            UserManager.Instance.User.Flags = new Dictionary<string, bool>();
        }), 
            new AdminElement(AdminElementType.BUTTON, "Reset Hourly Bonus", (element) => {
            // Reset
            UserManager.Instance.User.LastCollection = DateTime.Now -
                TimeSpan.FromMinutes(UserManager.Instance.User.DailyBonusMinuteDuration) +
                TimeSpan.FromSeconds(3);
        })});

        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON, "Reset Rating Request", (element) => {
                 UserManager.Instance.User.GetResource("RatingSessionDays").Count = 4;
                 UserManager.Instance.User.Dates.Remove("LastRatingDate");
                 // The incentive key embeds GAME_VERSION, so only the entry for the current
                 // version is removed.
                 UserManager.Instance.User.Dates.Remove("RateAppIncentive" + PlatformConstants.GAME_VERSION);

        }), 
            new AdminElement(AdminElementType.BUTTON, "Unlock All Machines ("
            + (PlayerDataUnlockAllMachines ? "On" : "Off") + ")",
            (element) => {
            PlayerDataUnlockAllMachines = !PlayerDataUnlockAllMachines;
            // element is the pressed button itself, so its label is updated in place.
            element.Text = "Unlock All Machines ("
                + (PlayerDataUnlockAllMachines ? "On" : "Off") + ")";

        })});
        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON,
            "Consecutive Bonus +24hr", (element) => {
                    
                    DateTime? ConsecDailyBonusStamp = UserManager.Instance.User.GetDate("ConsecutiveDailyBonusLocal");
                    // With no stored date, nothing happens.
                    if (ConsecDailyBonusStamp != null)
                    {
                        // Subtracting from a nullable DateTime gives a nullable result; it is
                        // non-null here because of the check above.
                        ConsecDailyBonusStamp = ConsecDailyBonusStamp - TimeSpan.FromHours(24);
                        UserManager.Instance.User.SetDate("ConsecutiveDailyBonusLocal", ConsecDailyBonusStamp.Value);
                    }          
                                    
                }),
            new AdminElement(AdminElementType.BUTTON,
            "Consecutive Bonus +49hr", (element) => {

                    DateTime? ConsecDailyBonusStamp = UserManager.Instance.User.GetDate("ConsecutiveDailyBonusLocal");
                    if (ConsecDailyBonusStamp != null)
                    {
                        // Moves the stamp just over two days back: a stamp at 12:00 becomes 11:00
                        // two days earlier.
                        ConsecDailyBonusStamp = ConsecDailyBonusStamp - TimeSpan.FromHours(49);
                        UserManager.Instance.User.SetDate("ConsecutiveDailyBonusLocal", ConsecDailyBonusStamp.Value);
                    }

                }),
            new AdminElement(AdminElementType.BUTTON, "Consecutive Bonus Reset", (element) => {
                // Clears both the count resource and its stored timestamp.
                UserManager.Instance.User.GetResource("ConsecutiveDailyBonus").Count = 0;
                UserManager.Instance.User.Dates.Remove("ConsecutiveDailyBonusLocal");

            })});

        DateTime? lastBumpedAt = UserManager.Instance.User.GetDate("LastManagedUpperBandDailyBump");
        // Falls back to the current UTC time when no bump date is stored. The value is captured
        // once, so pressing twice writes the same result, one hour before the captured date, not
        // two.
        DateTime currentBumpDate = lastBumpedAt.HasValue ? lastBumpedAt.Value : DateTime.UtcNow;
        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON,
            "Push install date back 1 day", (element) => {
                // Each press moves the stored install date one more day back.
                UserManager.Instance.User.Stats.InstallDate = UserManager.Instance.User.Stats.InstallDate - TimeSpan.FromDays(1);
                }),
            new AdminElement(AdminElementType.BUTTON,
            "Force new daily session", (element) => {
                UserManager.Instance.User.Stats.LastPlayedDay = null;
                StatsManager.Instance.SessionStart();
                }),
        });

        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON,
            "Push Back Daily Bump - " + currentBumpDate, (element) => {
                UserManager.Instance.User.SetDate("LastManagedUpperBandDailyBump", currentBumpDate - TimeSpan.FromHours(1));
            })
        });

        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON,
                "Set Payer Status", (element) => {
                UserManager.Instance.User.Stats.PayerStatus = true;
                }),
            new AdminElement(AdminElementType.BUTTON,
                "Reset Payer Status", (element) => {
                    // Reset clears all three payer flags, while Set Payer Status sets only
                    // PayerStatus.
                    UserManager.Instance.User.Stats.PayerStatus = false;
                    UserManager.Instance.User.Stats.IsPayerInEra1 = false;
                    UserManager.Instance.User.Stats.IsPayerInEra2 = false;
                })
        });

        // Reset to DateTime.MinValue before the label is built, so the row shows that minimum
        // value.
        NoAdEndTime = DateTime.MinValue;
        Rows.Add(new List<AdminElement> {
            new AdminElement(AdminElementType.TEXT_AREA, "No Ads Until: " + NoAdEndTime)
        });
    }
    protected override string GetTitle()
    {
        return PLAYER_DATA_TITLE_TEXT;
    }

    protected override void Draw()
    {
        // Its rows run past the page's area, so they scroll.
        DrawElements(Rows, true);
    }
}
