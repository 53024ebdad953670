/*
 * Admin page for the advent calendar. One button opens the calendar UI; a second row steps a date
 * in a text field by one day at a time and then sends it to AdventCalendarManager as an admin
 * override. That text field is the only place the chosen date is kept. ChangeDate and SetDate both
 * reach it by finding the clicked button's row and taking its second element. GetServerTime
 * fetches the server clock asynchronously and stores it in ServerTime.
 */
using System;
using System.Collections.Generic;
using Talvirio.Api;
using Talvirio.Api.Responses;
using UnityEngine;

public class AdminAdventCalendarPage : AdminPage
{
    private const string ADVENT_CALENDAR_TITLE = "Advent Calendar";
    /// <summary>
    /// Each inner list is one row handed to DrawElements. The date row's layout is read by index in
    /// ChangeDate and SetDate.
    /// </summary>
    public List<List<AdminElement>> Rows;
    public DateTime ServerTime;

    public AdminAdventCalendarPage(AdminController controller) : base(controller)
    {
        Rows = new List<List<AdminElement>>();
        InitAdventAdmin();
    }

    public void GetServerTime()
    {
        TalvirioHandler handler = new TalvirioHandler(
            (ITalvirioResponse response) => {
                ServerTimeResponse v = (ServerTimeResponse)response;
                // Only this field is written; the date text field keeps whatever text it already
                // holds.
                ServerTime = v.currentTime;
                Debug.Log("Current Server Time "+v.currentTime);
            },
            (ErrorResponse error) => {
                // A 404 is logged as information, and any other failure as an error unless the
                // request was cancelled. In both cases ServerTime keeps its previous value.
                switch (error.Code)
                {
                    case 404:
                        Debug.Log("ServerTime not found");
                        break;
                    default:
                        if (!error.Cancelled)
                        {
                            Debug.LogError("Failed to fetch ServerTime: " + error.Error);
                        }
                        break;
                }
            },
            (ErrorResponse error) => { });
        TalvirioCore.Api.GetServerTime(handler, 5f);
    }

    protected override string GetTitle()
    {
        return ADVENT_CALENDAR_TITLE;
    }

    protected override void Draw()
    {
        DrawElements(Rows);
    }

    private void InitAdventAdmin()
    {
        Rows.Add(new List<AdminElement>
            {
                new AdminElement(AdminElementType.BUTTON, "Show Calendar", element => { ati.UI.LoadAdventCalendar(loadingPage: false, isLoadingFromAdmin: true);
                    if (Rows.Count <= 1)
                    {
                        GetServerTime();
                    }
                })
                
            }
        );

        // The text field starts from ServerTime as it stands when the row is built; in the
        // constructor nothing has assigned it yet, so it shows the default DateTime. Keep the
        // field at index 1, since both date handlers read row[1].
        Rows.Add(new List<AdminElement>
            {
                new AdminElement(AdminElementType.BUTTON, "-", element => { ChangeDate(element, "-"); }),
                new AdminElement(AdminElementType.TEXT_FIELD,ServerTime.ToString()),
                new AdminElement(AdminElementType.BUTTON, "+", element => { ChangeDate(element, "+"); }),
                new AdminElement(AdminElementType.BUTTON, "SetDate", element => { SetDate(element); }),
               
            }
        );
    }

    private void ChangeDate(AdminElement element, String operation)
    {
        List<AdminElement> row = Rows.Find(r => r.Contains(element));
        AdminElement dateText = row[1];
        // Parses in the current culture, matching the ToString calls that wrote the text; text
        // that is not a date makes Convert.ToDateTime throw FormatException.
        DateTime localTime = Convert.ToDateTime(dateText.Text);
        string newTime = localTime.ToString(); 
        if (operation.Equals("-"))
        {
            // Stepping back is skipped when the date is less than a day above DateTime.MinValue,
            // where AddDays(-1) would throw ArgumentOutOfRangeException; any operation other than
            // "-" adds a day.
            newTime = (localTime >= DateTime.MinValue.AddDays(1) ? localTime.AddDays(-1) : localTime).ToString();  
        }
        else
        {
            newTime = localTime.AddDays(1).ToString();  
        }

        dateText.Text = newTime;
    }
    
    private void SetDate(AdminElement element)
    {
        // Uses the same row lookup as ChangeDate and passes the parsed date straight to
        // AdventCalendarManager without further checks.
        List<AdminElement> row = Rows.Find(r => r.Contains(element));
        AdminElement dateText = row[1];
        DateTime dateTime = System.Convert.ToDateTime(dateText.Text);
        
        AdventCalendarManager.Instance.SetAdminOverride(dateTime);
    }
}
