using System.Collections.Generic;
using System.Globalization;
using Xunit;

// Jobs 9 to 18: machine play, as a player runs it; with each, the rules of the slot library it
// rests on, played through SlotLogic and the game's other callers.
public class JobsBTests
{
    const string UI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";

    /// <summary>A new player at the machine Orchard, opened from its lobby card.</summary>
    static HostSession AtTheMachine()
    {
        HostSession game = new HostSession();
        game.Wait(15);
        game.Click("Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/SingleCardPrefab(Clone)");
        game.Wait(10);
        return game;
    }

    static double Number(string text) => double.Parse(text.TrimStart('$'), NumberStyles.Number, CultureInfo.InvariantCulture);

    [Fact]
    public void ASpinChargesTheBetAndCreditsTheWinAndTheExperience()
    {
        using HostSession game = AtTheMachine();
        double credits = Number(game.Text(UI + "CreditDisplay"));
        Assert.Equal("$100", game.Text(UI + "BetDisplay"));

        game.Click(UI + "SpinButton");
        // Long enough for a big win's celebration or the free spins a scatter may bring.
        game.Wait(120);

        Dictionary<string, TreeNode> tree = game.Tree();
        Assert.Equal(credits - 100 + Number(tree[UI + "WinDisplay"].Text), Number(tree[UI + "CreditDisplay"].Text));
        Assert.Equal("$100/$5,000", tree[UI + "LevelUI/ExpCount"].Text);
    }
}
