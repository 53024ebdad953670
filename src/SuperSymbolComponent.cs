using Engine;

/// <summary>
/// Marks a reel tile as one piece of a super symbol the reels tease: the piece at Column and Row
/// of the buff's super symbol.
/// </summary>
public class SuperSymbolComponent
{
    public SuperSymbolComponent(SuperSymbolVisualBuff buff, int column, int row)
    {
        Buff = buff;
        Column = column;
        Row = row;
    }

    public SuperSymbolVisualBuff Buff { get; private set; }
    public int Column { get; private set; }
    public int Row { get; private set; }
}
