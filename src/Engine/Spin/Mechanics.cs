using System.Collections.Generic;

namespace Engine
{
    /// <summary>
    /// A display mechanic that a machine plays on a spin with Chance, its symbol drawn by weight
    /// from the config's MechanicWeights table of the same index: a WildBurst turns Count cells
    /// to that wild, each with the Width x Height cells right of and below it; a MegaSymbol fills
    /// Width x Height cells with that symbol. The reels' window pays as the mechanics left it.
    /// </summary>
    public class MechanicConfig
    {
        public string Type { get; set; }
        public double Chance { get; set; }
        public int Width { get; set; } = 1;
        public int Height { get; set; } = 1;
        public int Count { get; set; } = 1;
    }

    public partial class SlotConfig
    {
        /// <summary>
        /// The display mechanics; Mechanics[i] draws its symbol from MechanicWeights[i].
        /// </summary>
        public List<MechanicConfig> Mechanics { get; set; } = new List<MechanicConfig>();
    }

    public partial class SlotMachine
    {
        /// <summary>
        /// The cells that this spin's mechanics cover, and the symbol each shows.
        /// </summary>
        private Dictionary<Point, Symbol> covered = new Dictionary<Point, Symbol>();

        /// <summary>
        /// Plays the config's mechanics (at most one of each kind) and covers their cells.
        /// </summary>
        private List<DisplayMechanic> PlayMechanics(LCG prng)
        {
            covered = new Dictionary<Point, Symbol>();
            var played = new List<DisplayMechanic>();
            var kinds = new HashSet<string>();
            int rows = Config.VisibleSymbolsPerReel;
            for (int i = 0; i < Config.Mechanics.Count && i < Config.MechanicWeights.Count; i++)
            {
                MechanicConfig mechanic = Config.Mechanics[i];
                bool mega = mechanic.Type == "MegaSymbol";
                bool fits = mega ? mechanic.Width <= Config.ReelCount && mechanic.Height <= rows : mechanic.Type == "WildBurst";
                if (!fits || kinds.Contains(mechanic.Type) || prng.NextDouble() >= mechanic.Chance)
                {
                    continue;
                }
                kinds.Add(mechanic.Type);
                var shape = new SymbolShape(mechanic.Width, mechanic.Height);
                WeightedReelLayout weights = Config.MechanicWeights[i];
                Symbol symbol = weights[weights.PickStop(prng)].Symbol;
                var points = new List<Point>();
                if (mega)
                {
                    points.Add(new Point(prng.Next(Config.ReelCount - shape.Width + 1), prng.Next(rows - shape.Height + 1)));
                    played.Add(new MegaSymbolDisplayMechanic { Points = points, Shape = shape, Symbol = symbol });
                }
                else
                {
                    for (int seed = 0; seed < mechanic.Count; seed++)
                    {
                        var point = new Point(prng.Next(Config.ReelCount), prng.Next(rows));
                        if (!points.Contains(point))
                        {
                            points.Add(point);
                        }
                    }
                    played.Add(new WildBurstDisplayMechanic { Points = points, Shape = shape, WildSymbol = symbol });
                }
                foreach (Point corner in points)
                {
                    for (int x = corner.X; x < corner.X + shape.Width && x < Config.ReelCount; x++)
                    {
                        for (int y = corner.Y; y < corner.Y + shape.Height && y < rows; y++)
                        {
                            covered[new Point(x, y)] = symbol;
                        }
                    }
                }
            }
            return played;
        }
    }
}
