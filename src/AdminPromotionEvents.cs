/*
 * Builds an admin page that lists promotion events on demand. The constructor lays out a row with
 * a heading and a button, plus a second row holding a single text area. The button's callback
 * fills that text area with the active and the next scheduled events from GameEventManager. Draw
 * only renders the rows.
 */
using Engine;
using UnityEngine;
using System;
using System.Collections.Generic;

public class AdminPromotionEvents : AdminPage
{
    private const String PROMOTION_EVENTS_TITLE_TEXT = "Promotion Events";
    private List<List<AdminElement>> Rows;
    private bool PlayerDataUnlockAllMachines;

    public AdminPromotionEvents(AdminController controller) : base(controller)
    {
        Rows = new List<List<AdminElement>>();

        User user = UserManager.Instance.User;
        var blob = "Active Events:";
        var scheduledRow = new List<AdminElement>();
        // The button's callback captures this row and writes the listing into its one element.
        scheduledRow.Add(new AdminElement(AdminElementType.TEXT_AREA, string.Empty));

        // The first text area keeps the initial heading; later changes to blob reach only the
        // scheduled row.
        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.TEXT_AREA, blob, (element) => {
        }),
            new AdminElement(AdminElementType.BUTTON, "See Scheduled Events", (element) => {
            // blob is captured by the lambda and is reset on each press before the lists are appended.
            blob = "Active Events:";
            scheduledRow[0].Text = "";
            List < PromotionEvent > events = GameEventManager.Instance.ActivePromotionEvents(true);
            // A null active list just skips that section; the scheduled list is iterated without a
            // null check.
            if (events != null)
            {
                foreach (PromotionEvent e in events)
                {
                    blob += "\nName: " + e.Key + " | Scheduled Start Date: " + e.StartDate + " | Scheduled End Date: " + e.EndDate + "\n";

                }
            }
            // There is no newline before this heading, so with no active events the text reads
            // "Active Events:Scheduled Events:".
            blob += "Scheduled Events:";
            List<PromotionEvent> nextScheduledEvents = GameEventManager.Instance.NextScheduledPromotionEvents;
            foreach (PromotionEvent e in nextScheduledEvents)
            {
                blob += "\nName: " + e.Key + " | Scheduled Start Date: " + e.StartDate + " | Scheduled End Date: " + e.EndDate + "\n";

            }
            scheduledRow[0].Text = blob;
        
                 })
                 });
        Rows.Add(scheduledRow);
        

    }
    protected override string GetTitle()
    {
        return PROMOTION_EVENTS_TITLE_TEXT;
    }

    protected override void Draw()
    {
        DrawElements(Rows);
    }
}
