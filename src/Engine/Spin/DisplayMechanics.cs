using System.Collections.Generic;

namespace Engine
{
    /// <summary>
    /// Something a spin tells its view to show beyond the stops and wins.
    /// </summary>
    public abstract class DisplayMechanic
    {
    }

    /// <summary>
    /// A rectangle of cells; Grid[x, y] marks the cells it covers.
    /// </summary>
    public class SymbolShape
    {
        public SymbolShape(int width, int height)
        {
            Width = width;
            Height = height;
            Grid = new bool[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Grid[x, y] = true;
                }
            }
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool[,] Grid { get; private set; }
    }

    /// <summary>
    /// Wilds that burst out in Shape from each of Points.
    /// </summary>
    public class WildBurstDisplayMechanic : DisplayMechanic
    {
        public List<Point> Points { get; set; }
        public SymbolShape Shape { get; set; }
        public Symbol WildSymbol { get; set; }
        public bool UseSingleVFX { get; set; }
    }

    /// <summary>
    /// A symbol shown as one big symbol over Shape, its corner at Points[0].
    /// </summary>
    public class MegaSymbolDisplayMechanic : DisplayMechanic
    {
        public List<Point> Points { get; set; }
        public SymbolShape Shape { get; set; }
        public Symbol Symbol { get; set; }
        public bool UseSingleVFX { get; set; }
    }

    /// <summary>
    /// Reels merged into one mega reel for MaxSpins spins.
    /// </summary>
    public class MergeMegaReelDisplayMechanic : DisplayMechanic
    {
        public int[] ReelsToMerge { get; set; }
        public int ReelToDisplay { get; set; }
        public int CurrentSpin { get; set; }
        public int MaxSpins { get; set; }
    }

    /// <summary>
    /// A multiplier applied to the spin's wilds.
    /// </summary>
    public class RandomWildMultiplierDisplayMechanic : DisplayMechanic
    {
        public int Multiplier { get; set; }
        public bool IsActiveInSpin { get; set; }
    }

    /// <summary>
    /// A multiplier applied to one wild of the window.
    /// </summary>
    public class RandomWildSymbolMultiplierDisplayMechanic : RandomWildMultiplierDisplayMechanic
    {
        public SymbolWithPosition WildSymbol { get; set; }
    }

    /// <summary>
    /// Reels that stay put while the others spin.
    /// </summary>
    public class HoldReelsDisplayMechanic : DisplayMechanic
    {
        public List<int> ReelsToHold { get; set; }
    }

    /// <summary>
    /// The order in which the reels stop.
    /// </summary>
    public class ReelCustomStopOrderDisplayMechanic : DisplayMechanic
    {
        public int[] ReelStopOrder { get; set; }
    }

    /// <summary>
    /// A reel filled with one stacked symbol.
    /// </summary>
    public class SuperStackDisplayMechanic : DisplayMechanic
    {
        public Symbol Symbol { get; set; }
    }

    /// <summary>
    /// Effects spawned on the positions of a symbol.
    /// </summary>
    public class SpawnSymbolVFXDisplayMechanic : DisplayMechanic
    {
        public List<Point> Points { get; set; }
        public Symbol Symbol { get; set; }
    }

    /// <summary>
    /// The chains the spin broke.
    /// </summary>
    public class ChainsDisplayMechanic : DisplayMechanic
    {
        public List<Point2> ChainsToBreak { get; set; }
    }
}
