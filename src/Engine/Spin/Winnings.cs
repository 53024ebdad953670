using System.Collections.Generic;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// A win of a spin: the payout that paid, at the spin's bet, times Multiplier.
    /// </summary>
    public class Winning
    {
        public Winning()
        {
            Multiplier = 1;
        }

        public Payout Payout { get; set; }
        public double Multiplier { get; set; }
        public double BetAmount { get; set; }

        public virtual Resource GetResource()
        {
            return Payout == null ? null : Payout.GetScaledPayout(BetAmount, null, Multiplier);
        }
    }

    /// <summary>
    /// A symbol at a visible position: x the reel, y the row.
    /// </summary>
    public class SymbolWithPosition
    {
        public SymbolWithPosition(Symbol symbol, int x, int y)
        {
            Symbol = symbol;
            this.x = x;
            this.y = y;
        }

        public Symbol Symbol { get; set; }
        public int x;
        public int y;
    }

    /// <summary>
    /// A line win. Symbols holds the whole line, reel by reel.
    /// </summary>
    public class WinningLine : Winning
    {
        public Payline Payline { get; set; }
        public List<SymbolWithPosition> Symbols { get; set; }

        /// <summary>
        /// The line's symbols that make the win.
        /// </summary>
        public List<SymbolWithPosition> GetWinningPaylineSymbols(bool includeWilds = true)
        {
            IEnumerable<SymbolWithPosition> symbols;
            if (Payout is UnorderedLinePayout)
            {
                var wanted = Payout.GetMatchingSymbols();
                symbols = Symbols.Where(s => wanted.Contains(s.Symbol) || s.Symbol.IsWild());
            }
            else
            {
                symbols = Symbols.Take(Payout.Count);
            }
            return symbols.Where(s => includeWilds || !s.Symbol.IsWild()).ToList();
        }
    }

    public class WinningScatter : Winning
    {
        public List<SymbolWithPosition> Symbols { get; set; }
    }

    /// <summary>
    /// A ways win: the payout's symbol on adjacent reels from the left, in any row; Multiplier
    /// holds the number of ways.
    /// </summary>
    public class WinningWays : Winning
    {
        public List<Point> WinningSymbolLocations { get; set; }
    }

    /// <summary>
    /// A scatter that pays on its own, outside the spin's credits (e.g. experience).
    /// </summary>
    public class WinningIndependantScatter : WinningScatter
    {
    }

    public class WinningJackpot : Winning
    {
    }

    public class WinningProgressiveJackpot : WinningJackpot
    {
        public string JackPotTier { get; set; }
    }

    /// <summary>
    /// Credits won in a bonus round, added to the spin that led to it.
    /// </summary>
    public class BonusWinning : Winning
    {
        public BonusWinning(double credits)
        {
            Payout = new Payout { Amount = credits, StaticPayout = true };
        }
    }

    /// <summary>
    /// A resource granted by a symbol (RewardType names it).
    /// </summary>
    public class ResourceGrant : Winning
    {
    }

    /// <summary>
    /// The win that starts a trade into another machine.
    /// </summary>
    public class TradeSource : Winning
    {
    }

    /// <summary>
    /// What a trade gave: a Bonus or FreeSpin payout.
    /// </summary>
    public class TradeResult : Winning
    {
    }

    public struct Point
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X;
        public int Y;

        public static Point operator -(Point a, Point b)
        {
            return new Point(a.X - b.X, a.Y - b.Y);
        }

        public static bool operator ==(Point a, Point b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(Point a, Point b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Point && this == (Point)obj;
        }

        public override int GetHashCode()
        {
            return X * 397 ^ Y;
        }
    }

    /// <summary>
    /// A visible position: x the reel, y the row.
    /// </summary>
    public class Point2
    {
        public Point2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public int x;
        public int y;
    }
}
