/*
 * Admin page for testing scratchers. A name field, defaulting to CandyCane, feeds three buttons:
 * one grants the Scratcher_-prefixed resource, one grants one and opens it, and one buys it
 * through ScratcherManager. A second row opens the scratcher event dialogs.
 */
using System.Collections.Generic;
using Engine;

public class AdminScratchersPage : AdminPage
{
    private const string SCRATCHERS_TITLE = "Scratchers";
    private List<List<AdminElement>> Rows;
    private string StageTarget = string.Empty;

    public AdminScratchersPage(AdminController controller) : base(controller)
    {
        Rows = new List<List<AdminElement>>();

        // The field text is read when a button is pressed, so edits made after the page is built
        // take effect.
        AdminElement scratcherName = new AdminElement(AdminElementType.TEXT_FIELD, "CandyCane");
        Rows.Add(new List<AdminElement> {
            scratcherName,
            new AdminElement(AdminElementType.BUTTON, "Grant 3", (element) =>
            {
                // The resource name is Scratcher_ plus the typed text, for example
                // Scratcher_CandyCane with the default.
                UserManager.Instance.User.UpdateResource(new Resource
                {
                    Name = "Scratcher_" + scratcherName.Text,
                    Count = 3
                });
                // The three buttons in this row set the admin state to OFF afterwards; the dialog
                // buttons in the next row leave it unchanged.
                Controller.State = AdminState.OFF;
            }),
            new AdminElement(AdminElementType.BUTTON, "Grant 1 & Open", (element) =>
            {
                UserManager.Instance.User.UpdateResource(new Resource
                {
                    Name = "Scratcher_" + scratcherName.Text,
                    Count = 1
                });
                // Called after the grant, with the plain name rather than the prefixed resource
                // name.
                ScratcherManager.Instance.OpenScratcher(scratcherName.Text);
                Controller.State = AdminState.OFF;
            }),
            new AdminElement(AdminElementType.BUTTON, "Buy", (element) =>
            {
                ScratcherManager.Instance.BuyScratcher(scratcherName.Text);
                Controller.State = AdminState.OFF;
            })
        });
        Rows.Add(new List<AdminElement>
            {
            new AdminElement(AdminElementType.BUTTON, "Open Intro Dialog", (element) =>
            {
                ScratcherEventManager.Instance.OpenIntroDialog();
                }),
                new AdminElement(AdminElementType.BUTTON, "Open Event Dialog", (element) =>
                {
                    ScratcherEventManager.Instance.OpenEventDialog();
                })

        });
    }

    protected override string GetTitle()
    {
        return SCRATCHERS_TITLE;
    }

    protected override void Draw()
    {
        DrawElements(Rows, false);
    }
}
