/*
 * Shows and adjusts the lobby-dialog cooldown of the active sale. The timestamp is kept in the
 * user's SaleTimestamps under the sale key plus "_LobbyDialog". The buttons shift or expire that
 * timestamp, and each Draw recomputes the remaining time into the SaleInfo text area before
 * drawing the rows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Engine;

public class AdminSalesPage : AdminPage
{
    private const string SALES_TITLE = "Sales";
    private List<List<AdminElement>> Rows;
    private AdminElement SaleInfo;
    private string Cooldown;

    public AdminSalesPage(AdminController controller) : base(controller)
    {
        Rows = new List<List<AdminElement>>();
        SaleInfo = new AdminElement(AdminElementType.TEXT_AREA, string.Empty);
        Rows.Add(new List<AdminElement> { SaleInfo });
        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON, "Advance Cooldown 1hr", (element) =>
            {
                Sale Active = SaleManager.Instance.ActiveSale;
                if (Active != null)
                {
                    var Timestamps = UserManager.Instance.User.SaleTimestamps;
                    string TimestampKey = Active.Key + "_LobbyDialog";
                    // Both cooldown buttons act only if a timestamp already exists and never
                    // create one. Example: with a 4-hour cooldown and 1 hour elapsed, one press
                    // drops the remaining time from 180 to 120 minutes.
                    if (Timestamps.ContainsKey(TimestampKey))
                        Timestamps[TimestampKey] -= TimeSpan.FromHours(1);
                }
            }),
            new AdminElement(AdminElementType.BUTTON, "Expire Cooldown", (element) =>
            {
                Sale Active = SaleManager.Instance.ActiveSale;
                if (Active != null)
                {
                    var Timestamps = UserManager.Instance.User.SaleTimestamps;
                    string TimestampKey = Active.Key + "_LobbyDialog";
                    // Sets elapsed time equal to the cooldown at the moment of the press, so by
                    // the next Draw it is exceeded and the remaining time shows None.
                    if (Timestamps.ContainsKey(TimestampKey))
                        Timestamps[TimestampKey] = DateTime.UtcNow - Active.LobbyDialogCooldown;
                }
            })
        });
        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON, "Show Sales Dialog", (element) =>
            {
                Controller.UI.ShowSaleDialog();
            })
        });
    }

    protected override string GetTitle()
    {
        return SALES_TITLE;
    }

    protected override void Draw()
    {
        StringBuilder Blob = new StringBuilder();
        Sale Active = SaleManager.Instance.ActiveSale;
        if (Active != null)
        {
            string Cooldown = "None";
            var Timestamps = UserManager.Instance.User.SaleTimestamps;
            string TimestampKey = Active.Key + "_LobbyDialog";
            // The remaining time is shown only while elapsed time is at most the cooldown;
            // otherwise it stays None.
            if (Timestamps.ContainsKey(TimestampKey) &&
                DateTime.UtcNow - Timestamps[TimestampKey] <= Active.LobbyDialogCooldown)
            {
                // Minutes are truncated toward zero: a 2-hour cooldown stamped 30.5 minutes ago
                // shows 89 minutes.
                Cooldown = ((int)(Active.LobbyDialogCooldown - (DateTime.UtcNow - Timestamps[TimestampKey])).TotalMinutes).ToString() + " minutes";
            }
            Blob.Append("Active Sale: " + Active.Key + "\n");
            Blob.Append("Dialog Cooldown: " + Active.LobbyDialogCooldown.ToString() + "\n");
            Blob.Append("Dialog Cooldown Remaining: " + Cooldown);
        }
        else
        {
            Blob.Append("No active sale\n");
        }

        // SaleInfo is the element placed in the first row, so this text appears in the
        // DrawElements call below.
        SaleInfo.Text = Blob.ToString();
        
        DrawElements(Rows);
    }
}
