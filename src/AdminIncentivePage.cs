/*
 * Incentives admin page. A text area shows the incentive state text, which Draw refreshes from
 * IncentiveManager.Instance.BuildStateText on every call. A row of buttons either asks
 * IncentiveManager to shift or recreate incentives, or moves the user's last-played stats six
 * hours into the past and saves the user.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class AdminIncentivePage : AdminPage
{
    private const string INCENTIVE_TITLE = "Incentives";

    private List<List<AdminElement>> Rows;
    private AdminElement IncentiveData;

    public AdminIncentivePage(AdminController controller) : base(controller)
    {
        Rows = new List<List<AdminElement>>();

        IncentiveData = new AdminElement(AdminElementType.TEXT_AREA);
        Rows.Add(new List<AdminElement>
        {
            IncentiveData
        });

        Rows.Add(new List<AdminElement>
            {
                new AdminElement(AdminElementType.BUTTON, "Shift all incentives by 1 hour", element =>
                {
                    // Both incentive buttons do nothing when IncentiveManager.Instance is null.
                    if (IncentiveManager.Instance != null)
                    {
                        IncentiveManager.Instance.AdminShift(TimeSpan.FromHours(1));
                    }
                }),
                new AdminElement(AdminElementType.BUTTON, "Add noon incentive", element =>
                {
                    if (IncentiveManager.Instance != null)
                    {
                        IncentiveManager.Instance.FlushAndCreateNoonIncentive();
                    }
                }),
                new AdminElement(AdminElementType.BUTTON, "Shift last played by 6 hours", element =>
                {
                    // LastPlayed and LastPlayedDay move back relative to their own values, but
                    // LastPossibleSessionEnd is set from the current UTC time. Pressing twice
                    // therefore moves the first two back by 12 hours, while the last ends up six
                    // hours before the latest press.
                    UserManager.Instance.User.Stats.LastPlayed -= TimeSpan.FromHours(6);
                    UserManager.Instance.User.Stats.LastPlayedDay -= TimeSpan.FromHours(6);
                    UserManager.Instance.User.Stats.LastPossibleSessionEnd = DateTime.UtcNow - TimeSpan.FromHours(6);
                    UserManager.Instance.Save(true);
                })
            }
        );
    }

    protected override string GetTitle()
    {
        return INCENTIVE_TITLE;
    }

    protected override void Draw()
    {
        IncentiveData.Text = IncentiveManager.Instance.BuildStateText();
        DrawElements(Rows);
    }
}
