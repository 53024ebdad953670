/*
 * Experiments admin page: it supplies its title and draws its Rows list, which the constructor
 * leaves empty.
 */
using System.Collections.Generic;

public class AdminExperimentsPage : AdminPage
{
    private const string EXPERIMENTS_TITLE = "Experiments";

    private List<List<AdminElement>> Rows;

    public AdminExperimentsPage(AdminController controller) : base(controller)
    {
        Rows = new List<List<AdminElement>>();
    }
    
    protected override string GetTitle()
    {
        return EXPERIMENTS_TITLE;
    }

    protected override void Draw()
    {
        DrawElements(Rows);
    }
}
