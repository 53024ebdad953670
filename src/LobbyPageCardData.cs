using Engine;

/// <summary>
/// Where a card goes on a lobby page and what it shows: the machine, its grid cell (column, row),
/// its size and state, and whether it is the featured machine.
/// </summary>
public class LobbyPageCardData
{
    public LobbyPageCardData(string name, int column, int row, CardSize cardSize, LobbyItem lobbyItem, BundleDescription bundleDescription, LobbyCard.CardState cardState, bool isFeatureMachine)
    {
        Name = name;
        Column = column;
        Row = row;
        CardSize = cardSize;
        LobbyItem = lobbyItem;
        BundleDescription = bundleDescription;
        CardState = cardState;
        IsFeatureMachine = isFeatureMachine;
    }

    public string Name { get; private set; }
    public int Column { get; private set; }
    public int Row { get; private set; }
    public CardSize CardSize { get; private set; }
    public LobbyItem LobbyItem { get; private set; }
    public BundleDescription BundleDescription { get; private set; }
    public LobbyCard.CardState CardState { get; private set; }
    public bool IsFeatureMachine { get; private set; }
}
