using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using Holoville.HOTween;
using Newtonsoft.Json;
using UnityEngine;

namespace Engine
{
    public partial class Symbol
    {
        /// <summary>
        /// The symbol's settings in a collapsing grid.
        /// </summary>
        [JsonIgnore]
        public Collapsing.CollapsingSymbolConfig Config { get; set; }
    }

    public partial class SpinResult
    {
        /// <summary>
        /// The grid a collapsing bonus dropped, for its view.
        /// </summary>
        public Collapsing.CollapsingReelGameResult CollapsingResult { get; set; }
    }

    /// <summary>
    /// A collapsing grid played as a bonus round: a spin takes one of its bet resource and drops a
    /// grid (CollapsingReelGame), which pays as it plays; its credits are the spin's BonusWinning.
    /// The grid's buffs last from one spin to the next.
    /// </summary>
    public class CollapsingReelBonusMachine : BonusRoundMachine<Collapsing.CollapsingReelConfig>
    {
        private readonly Collapsing.CollapsingReelGame game;

        public CollapsingReelBonusMachine(Collapsing.CollapsingReelConfig config) : base(config)
        {
            game = new Collapsing.CollapsingReelGame(config);
        }

        protected override void Play(SpinResult result, double betAmount, User user, SpinOptions spinOptions, LCG prng)
        {
            result.CollapsingResult = game.Play(betAmount, user, prng);
            result.Winnings.Add(new BonusWinning(result.CollapsingResult.TotalWin));
        }
    }
}

namespace Collapsing
{
    /// <summary>
    /// A symbol of a collapsing grid, drawn by Weight: a Standard symbol pays CreditPerCell times
    /// the bet for each of its cells cleared; a group of TransformMatch or more of it turns into
    /// TransformTo. A Bomb blasts the cells within BlastRadius when a group forms beside it; a Buff
    /// lays its CellBuff around itself when a group forms beside it.
    /// </summary>
    public class CollapsingSymbolConfig
    {
        public string Name { get; set; }
        public string Kind { get; set; } = "Standard";
        public double Weight { get; set; } = 1;
        public double CreditPerCell { get; set; }
        public int BlastRadius { get; set; } = 1;
        public string TransformTo { get; set; }
        public int TransformMatch { get; set; }
        public string Buff { get; set; }
    }

    /// <summary>
    /// A buff on the cells within Radius of its symbol: cells cleared there pay Multiplier times
    /// more, for Duration spins.
    /// </summary>
    public class CellBuffConfig
    {
        public string Name { get; set; }
        public double Multiplier { get; set; } = 2;
        public int Duration { get; set; } = 1;
        public int Radius { get; set; } = 1;
    }

    /// <summary>
    /// The pay scale of a spin: each tier, reached at Matches cells cleared, multiplies what the
    /// cells cleared pay.
    /// </summary>
    public class PayPerSymbolConfig
    {
        public class PayConfig
        {
            public int Matches { get; set; }
            public double Multiplier { get; set; } = 1;
        }

        public PayConfig[] PayHierarchy { get; set; } = new PayConfig[0];

        public double GetScoreForMatches(int matches)
        {
            PayConfig reached = PayHierarchy.LastOrDefault(p => p.Matches <= matches);
            return reached == null ? 1 : reached.Multiplier;
        }

        /// <summary>
        /// How far the matches are from the tier reached to the next one, 0 to 1 (1 past the last).
        /// </summary>
        public float GetPercentThroughConfig(int matches)
        {
            PayConfig next = PayHierarchy.FirstOrDefault(p => p.Matches > matches);
            if (next == null)
            {
                return 1f;
            }
            PayConfig reached = PayHierarchy.LastOrDefault(p => p.Matches <= matches);
            int from = reached == null ? 0 : reached.Matches;
            return (float)(matches - from) / (next.Matches - from);
        }
    }

    /// <summary>
    /// A grid of GridWidth x GridHeight cells (row 0 at the top) cleared by groups of MinMatch or
    /// more alike symbols side by side.
    /// </summary>
    public class CollapsingReelConfig : MachineConfig
    {
        public CollapsingReelConfig(Stream stream) : base(stream)
        {
        }

        public int GridWidth { get; set; } = 6;
        public int GridHeight { get; set; } = 6;
        public int MinMatch { get; set; } = 3;
        public List<CollapsingSymbolConfig> Symbols { get; set; } = new List<CollapsingSymbolConfig>();
        public List<CellBuffConfig> Buffs { get; set; } = new List<CellBuffConfig>();
        public PayPerSymbolConfig PayPerSymbol { get; set; }
    }

    public class GridCell
    {
        public int X { get; set; }
        public int Y { get; set; }

        public static implicit operator Point(GridCell cell)
        {
            return new Point(cell.X, cell.Y);
        }
    }

    /// <summary>
    /// A cell cleared, and what it paid before the spin's pay scale.
    /// </summary>
    public class GridPointResult : GridCell
    {
        public double CreditModifier { get; set; }
    }

    public class CellBuff : GridCell
    {
        public CellBuffConfig Config { get; set; }
        public int SpinsLeft { get; set; }

        public bool AreEquivalent(CellBuff other)
        {
            return other != null && other.X == X && other.Y == Y && other.Config.Name == Config.Name;
        }
    }

    /// <summary>
    /// A group cleared, and what it paid.
    /// </summary>
    public class GridOperationResult
    {
        public List<GridPointResult> GridPoints { get; set; } = new List<GridPointResult>();
        public double Payout { get; set; }
    }

    /// <summary>
    /// A group that lit a bomb: the group is the fuse, the bomb blasts the cells around it.
    /// </summary>
    public class BombGridOperationResult : GridOperationResult
    {
        public List<GridPointResult> FusePoints { get; set; }
        public List<GridPointResult> BlastedPoints { get; set; }
        public GridPointResult BombPoint { get; set; }
    }

    /// <summary>
    /// A group that lit a buff symbol (SourceCell, cleared with it): BuffedCells are the buffs it
    /// laid, RemovedBuffs those they replaced.
    /// </summary>
    public class CellBuffGridOperationResult : GridOperationResult
    {
        public GridCell SourceCell { get; set; }
        public List<CellBuff> BuffedCells { get; set; }
        public List<CellBuff> RemovedBuffs { get; set; }
    }

    /// <summary>
    /// A group merged into one symbol (SymbolConfig) at TransformPosition.
    /// </summary>
    public class TransformOperationResult : GridOperationResult
    {
        public Point TransformPosition { get; set; }
        public CollapsingSymbolConfig SymbolConfig { get; set; }
    }

    /// <summary>
    /// An operation, and the cells cleared in the spin up to it (the pay scale's state).
    /// </summary>
    public class GridOperationWithResults
    {
        public GridOperationResult Result { get; set; }
        public int PayoutScalarState { get; set; }
    }

    /// <summary>
    /// A spin of the grid: per column, the symbols dropped in, bottom cell first, then the
    /// refills in the order they fall; per cascade, the operations cleared; the buffs whose last
    /// spin this was; the credits won.
    /// </summary>
    public class CollapsingReelGameResult
    {
        public Queue<Symbol>[] ColumnSymbolQueue { get; set; }
        public Queue<Queue<GridOperationWithResults>> OperationGraphResults { get; set; } = new Queue<Queue<GridOperationWithResults>>();
        public List<CellBuff> ExpiredBuffs { get; set; } = new List<CellBuff>();
        public double TotalWin { get; set; }
    }

    public static class GridPointExtensions
    {
        public static IEnumerable<Point> ToPoints(this IEnumerable<GridPointResult> points)
        {
            return points.Select(p => (Point)p);
        }
    }

    /// <summary>
    /// The collapsing grid's rules. A spin drops a new grid; while groups form, each cascade
    /// clears them (with their bombs, buffs and transforms), pays each cell cleared its symbol's
    /// credits times the bet, the cell's buffs and the pay scale, lets the columns fall and refills
    /// them from the top. Buffs last across spins.
    /// </summary>
    public class CollapsingReelGame
    {
        private readonly Dictionary<string, Symbol> symbols;

        public CollapsingReelGame(CollapsingReelConfig config)
        {
            Config = config;
            symbols = config.Symbols.ToDictionary(c => c.Name, c => new Symbol { Name = c.Name, Type = c.Kind, Config = c });
            ActiveBuffs = new List<CellBuff>();
        }

        public CollapsingReelConfig Config { get; private set; }
        public List<CellBuff> ActiveBuffs { get; private set; }

        public CollapsingReelGameResult Play(double bet, User user, LCG prng)
        {
            prng = BonusDraw.Prng(prng);
            int width = Config.GridWidth;
            int height = Config.GridHeight;
            var result = new CollapsingReelGameResult { ColumnSymbolQueue = new Queue<Symbol>[width] };
            ActiveBuffs.ForEach(b => b.SpinsLeft--);
            result.ExpiredBuffs = ActiveBuffs.Where(b => b.SpinsLeft <= 0).ToList();

            var grid = new CollapsingSymbolConfig[width, height];
            Func<int, CollapsingSymbolConfig> draw = x =>
            {
                CollapsingSymbolConfig drawn = BonusDraw.Pick(prng, Config.Symbols, s => s.Weight);
                result.ColumnSymbolQueue[x].Enqueue(symbols[drawn.Name]);
                return drawn;
            };
            for (int x = 0; x < width; x++)
            {
                result.ColumnSymbolQueue[x] = new Queue<Symbol>();
                for (int y = height - 1; y >= 0; y--)
                {
                    grid[x, y] = draw(x);
                }
            }

            int cleared = 0;
            for (int cascade = 0; cascade < 100; cascade++)
            {
                var operations = new Queue<GridOperationWithResults>();
                var taken = new HashSet<Point>();
                var placed = new Dictionary<Point, CollapsingSymbolConfig>();
                foreach (List<Point> group in FindGroups(grid))
                {
                    if (group.Any(taken.Contains))
                    {
                        continue;
                    }
                    GridOperationResult operation = Clear(grid, group, taken, placed, bet);
                    var bomb = operation as BombGridOperationResult;
                    var points = bomb == null ? operation.GridPoints : bomb.FusePoints.Concat(bomb.BlastedPoints).Concat(new[] { bomb.BombPoint }).ToList();
                    cleared += points.Count;
                    operation.Payout = points.Sum(p => p.CreditModifier) * (Config.PayPerSymbol == null ? 1 : Config.PayPerSymbol.GetScoreForMatches(cleared));
                    result.TotalWin += operation.Payout;
                    operations.Enqueue(new GridOperationWithResults { Result = operation, PayoutScalarState = cleared });
                }
                if (operations.Count == 0)
                {
                    break;
                }
                result.OperationGraphResults.Enqueue(operations);

                foreach (Point p in taken)
                {
                    grid[p.X, p.Y] = null;
                }
                foreach (KeyValuePair<Point, CollapsingSymbolConfig> p in placed)
                {
                    grid[p.Key.X, p.Key.Y] = p.Value;
                }
                for (int x = 0; x < width; x++)
                {
                    var column = Enumerable.Range(0, height).Select(y => grid[x, y]).Where(s => s != null).ToList();
                    int open = height - column.Count;
                    for (int y = 0; y < height; y++)
                    {
                        grid[x, y] = y < open ? null : column[y - open];
                    }
                    for (int k = 0; k < open; k++)
                    {
                        grid[x, open - 1 - k] = draw(x);
                    }
                }
            }

            ActiveBuffs.RemoveAll(b => b.SpinsLeft <= 0);
            user.UpdateResource(new Resource { Name = User.CreditsResource, Count = result.TotalWin });
            return result;
        }

        /// <summary>
        /// Groups of MinMatch or more alike standard symbols side by side.
        /// </summary>
        private List<List<Point>> FindGroups(CollapsingSymbolConfig[,] grid)
        {
            var groups = new List<List<Point>>();
            var seen = new HashSet<Point>();
            for (int y = 0; y < Config.GridHeight; y++)
            {
                for (int x = 0; x < Config.GridWidth; x++)
                {
                    var start = new Point(x, y);
                    if (seen.Contains(start) || grid[x, y] == null || grid[x, y].Kind != "Standard")
                    {
                        continue;
                    }
                    var group = new List<Point> { start };
                    seen.Add(start);
                    for (int i = 0; i < group.Count; i++)
                    {
                        foreach (Point n in Neighbours(group[i]).Where(n => !seen.Contains(n) && grid[n.X, n.Y] == grid[x, y]))
                        {
                            seen.Add(n);
                            group.Add(n);
                        }
                    }
                    if (group.Count >= Config.MinMatch)
                    {
                        groups.Add(group);
                    }
                }
            }
            return groups;
        }

        private GridOperationResult Clear(CollapsingSymbolConfig[,] grid, List<Point> group, HashSet<Point> taken, Dictionary<Point, CollapsingSymbolConfig> placed, double bet)
        {
            Func<Point, GridPointResult> cell = p =>
            {
                taken.Add(p);
                double buffs = ActiveBuffs.Where(b => b.X == p.X && b.Y == p.Y).Aggregate(1.0, (m, b) => m * b.Config.Multiplier);
                return new GridPointResult { X = p.X, Y = p.Y, CreditModifier = grid[p.X, p.Y].CreditPerCell * bet * buffs };
            };
            var beside = group.SelectMany(Neighbours).Distinct().Where(n => !group.Contains(n) && !taken.Contains(n) && grid[n.X, n.Y] != null).ToList();
            var bombs = beside.Where(n => grid[n.X, n.Y].Kind == "Bomb").ToList();
            var sources = beside.Where(n => grid[n.X, n.Y].Kind == "Buff").ToList();
            CollapsingSymbolConfig symbol = grid[group[0].X, group[0].Y];

            if (bombs.Count > 0)
            {
                Point bomb = bombs[0];
                int radius = grid[bomb.X, bomb.Y].BlastRadius;
                var fuse = group.Select(cell).ToList();
                var blasted = Cells().Where(p => p != bomb && !taken.Contains(p) && grid[p.X, p.Y] != null
                    && Math.Max(Math.Abs(p.X - bomb.X), Math.Abs(p.Y - bomb.Y)) <= radius).ToList();
                return new BombGridOperationResult
                {
                    FusePoints = fuse,
                    BlastedPoints = blasted.Select(cell).ToList(),
                    BombPoint = cell(bomb),
                    GridPoints = fuse
                };
            }
            if (sources.Count > 0)
            {
                Point source = sources[0];
                CellBuffConfig buffConfig = Config.Buffs.First(b => b.Name == grid[source.X, source.Y].Buff);
                var laid = Cells().Where(p => Math.Max(Math.Abs(p.X - source.X), Math.Abs(p.Y - source.Y)) <= buffConfig.Radius)
                    .Select(p => new CellBuff { X = p.X, Y = p.Y, Config = buffConfig, SpinsLeft = buffConfig.Duration }).ToList();
                var replaced = ActiveBuffs.Where(b => laid.Any(l => l.AreEquivalent(b))).ToList();
                var points = group.Select(cell).ToList();
                points.Add(cell(source));
                ActiveBuffs.RemoveAll(replaced.Contains);
                ActiveBuffs.AddRange(laid);
                return new CellBuffGridOperationResult
                {
                    GridPoints = points,
                    SourceCell = new GridCell { X = source.X, Y = source.Y },
                    BuffedCells = laid,
                    RemovedBuffs = replaced
                };
            }
            if (!string.IsNullOrEmpty(symbol.TransformTo) && group.Count >= symbol.TransformMatch)
            {
                Point target = group.OrderByDescending(p => p.Y).ThenBy(p => p.X).First();
                var points = group.Where(p => p != target).Select(cell).ToList();
                taken.Add(target);
                placed[target] = Config.Symbols.First(s => s.Name == symbol.TransformTo);
                return new TransformOperationResult { GridPoints = points, TransformPosition = target, SymbolConfig = placed[target] };
            }
            return new GridOperationResult { GridPoints = group.Select(cell).ToList() };
        }

        private IEnumerable<Point> Cells()
        {
            for (int x = 0; x < Config.GridWidth; x++)
            {
                for (int y = 0; y < Config.GridHeight; y++)
                {
                    yield return new Point(x, y);
                }
            }
        }

        private IEnumerable<Point> Neighbours(Point p)
        {
            return new[] { new Point(p.X + 1, p.Y), new Point(p.X - 1, p.Y), new Point(p.X, p.Y + 1), new Point(p.X, p.Y - 1) }
                .Where(n => n.X >= 0 && n.Y >= 0 && n.X < Config.GridWidth && n.Y < Config.GridHeight);
        }
    }

    /// <summary>
    /// A symbol and the view prefab that shows it.
    /// </summary>
    [Serializable]
    public class SymbolPair
    {
        public string Name;
        public CollapsingSymbol Prefab;
    }

    [Serializable]
    public class BuffPair
    {
        public string Name;
        public CollapsingCellBuffView Prefab;
    }

    /// <summary>
    /// A symbol's view on the grid: it grows and wiggles when matched and shrinks away when
    /// cleared.
    /// </summary>
    public class CollapsingSymbol : MonoBehaviour
    {
        public string SymbolName;
        public GameObject MatchState;
        public float GrowScale = 1.2f;
        public float GrowSeconds = 0.2f;

        public Sequence CreateGrowAnimation(Action onComplete, float holdSeconds)
        {
            var sequence = new Sequence();
            sequence.Append(HOTween.To(transform, GrowSeconds, new TweenParms().Prop("localScale", transform.localScale * GrowScale)));
            sequence.AppendInterval(holdSeconds);
            sequence.Append(HOTween.To(transform, GrowSeconds, new TweenParms().Prop("localScale", transform.localScale)));
            sequence.AppendCallback(() => onComplete());
            return sequence;
        }

        public Sequence CreateWigglerAnimation(Action onComplete)
        {
            var sequence = new Sequence();
            Vector3 position = transform.localPosition;
            sequence.Append(HOTween.To(transform, GrowSeconds / 2, new TweenParms().Prop("localPosition", position + new Vector3(0.05f, 0, 0))));
            sequence.Append(HOTween.To(transform, GrowSeconds / 2, new TweenParms().Prop("localPosition", position)));
            sequence.AppendCallback(() => onComplete());
            return sequence;
        }

        public void ShowMatchState(bool matched)
        {
            if (MatchState != null)
            {
                MatchState.SetActive(matched);
            }
        }

        public IEnumerator ShowDestroyedState(float seconds, bool destroy)
        {
            HOTween.To(transform, seconds, new TweenParms().Prop("localScale", Vector3.zero));
            yield return new WaitForSeconds(seconds);
            if (destroy)
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// A buff's view on its cell.
    /// </summary>
    public class CollapsingCellBuffView : MonoBehaviour
    {
        public string BuffName;
        public CellBuff CellBuff;
    }
}
