/*
 * Main admin menu: seven rows of two buttons each. Every handler assigns one AdminState to
 * ati.State and does nothing else, so the buttons only move between admin pages. The state values
 * follow the button labels, for example Player Data sets PLAYER_DATA and Gameplay sets GAMEPLAY.
 * The title adds the running game version.
 */
using System.Collections.Generic;

public class AdminHomePage : AdminPage
{
    private const string TITLE_TEXT = "Admin Page";

    private List<List<AdminElement>> Rows;

    public AdminHomePage(AdminController controller) : base(controller)
    {
        Rows = new List<List<AdminElement>>();

        // Each handler only assigns a new AdminState; it does not build, reset or redraw the
        // target page itself.
        Rows.Add(new List<AdminElement>
            {
                new AdminElement(AdminElementType.BUTTON, "Player Data", element => { ati.State = AdminState.PLAYER_DATA; }),
                new AdminElement(AdminElementType.BUTTON, "Gameplay", element => { ati.State = AdminState.GAMEPLAY; })
            }
        );

        Rows.Add(new List<AdminElement>
            {
                new AdminElement(AdminElementType.BUTTON, "Experiments", element => { ati.State = AdminState.EXPERIMENTS; }),
                new AdminElement(AdminElementType.BUTTON, "Ads", element => { ati.State = AdminState.ADS; })
            }
        );

        Rows.Add(new List<AdminElement>
            {
                new AdminElement(AdminElementType.BUTTON, "Incentives", element => { ati.State = AdminState.INCENTIVE; }),
                new AdminElement(AdminElementType.BUTTON, "Misc", element => { ati.State = AdminState.MISC; })
            }
        );

        Rows.Add(new List<AdminElement>
            {
                new AdminElement(AdminElementType.BUTTON, "View Logs", element => { ati.State = AdminState.LOG; }),
                new AdminElement(AdminElementType.BUTTON, "Scratchers", element => { ati.State = AdminState.SCRATCHERS; })
            }
        );

        Rows.Add(new List<AdminElement>
            {
                new AdminElement(AdminElementType.BUTTON, "Video Recording", element => { ati.State = AdminState.VIDEO_RECORDING; }),
                new AdminElement(AdminElementType.BUTTON, "Promotion Events", element => { ati.State = AdminState.PROMOTION_EVENTS; })
            }
        );

        Rows.Add(new List<AdminElement>
            {
                new AdminElement(AdminElementType.BUTTON, "Game Data", element => { ati.State = AdminState.GAME_DATA; }),
                new AdminElement(AdminElementType.BUTTON, "Sales", element => { ati.State = AdminState.SALES; })
            }
        );

        Rows.Add(new List<AdminElement>
            {
                new AdminElement(AdminElementType.BUTTON, "Advent Calendar", element => { ati.State = AdminState.ADVENT_CALENDAR; }),
                new AdminElement(AdminElementType.BUTTON, "Missions", element => { ati.State = AdminState.MISSIONS; })
            }
        );
    }

    protected override string GetTitle()
    {
        // Appends two spaces, "v" and PlatformConstants.GAME_VERSION to the fixed title text.
        return TITLE_TEXT + "  v" + PlatformConstants.GAME_VERSION;
    }

    protected override void Draw()
    {
        DrawElements(Rows);
    }
}
