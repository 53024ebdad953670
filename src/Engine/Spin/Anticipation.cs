using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// The reels to stop slowly, because the symbols landed before them are one short of a
    /// trigger, and the positions of those symbols.
    /// </summary>
    public class AnticipationResults
    {
        public List<int> Reels { get; set; } = new List<int>();
        public List<Point2> Symbols { get; set; } = new List<Point2>();
        public List<SuperSymbolAnticipationResult> SuperSymbols { get; set; } = new List<SuperSymbolAnticipationResult>();

        /// <summary>
        /// How many anticipated symbols must have landed before their effects show.
        /// </summary>
        public int RequiredSymbolCountForVFX { get; set; }

        public string HitSound { get; set; }
        public string MatchSound { get; set; }
        public List<string> PerReelHitSounds { get; set; }
    }

    public class SuperSymbolAnticipationResult
    {
        public int ReelIndex { get; set; }
        public int Size { get; set; }
    }

    public enum HypeType
    {
        RespinSingle,
        RespinAll,
        SuperSpin,
        SlowReel,
        SuperAnticip
    }

    public static class HypeTypeHelper
    {
        public static IEnumerable<HypeType> AllTypes()
        {
            return Enum.GetValues(typeof(HypeType)).Cast<HypeType>();
        }
    }

    /// <summary>
    /// The chance of each hype effect for a spin, and the win (or near win) it teases.
    /// </summary>
    public class HypeHint
    {
        public Dictionary<HypeType, double> ChanceMap { get; set; }
        public Payout Payout { get; set; }
        public NearHit NearHit { get; set; }
    }

    /// <summary>
    /// The reel whose stop missed a win.
    /// </summary>
    public class NearHit
    {
        public int ReelIndex { get; set; }
    }

    /// <summary>
    /// How a spin teases: the effect, its length, and per reel whether it is teased.
    /// </summary>
    public class HypeResults
    {
        public string HypeType { get; set; }
        public float HypeSeconds { get; set; }
        public string HitSound { get; set; }
        public List<Symbol> Symbols { get; set; } = new List<Symbol>();
        public List<bool> ReelHypes { get; set; }
    }

    /// <summary>
    /// The symbols a mystery symbol turned into, one per reel.
    /// </summary>
    public class MysteryReveal
    {
        public List<Symbol> ActualResults { get; set; }
    }

    public class MysterySymbolConfig
    {
        public string SymbolName { get; set; }
        public List<string> Substitutes { get; set; }
    }

    /// <summary>
    /// A reel that lands with a respin animation (curve is the animation's index).
    /// </summary>
    public class RespinData
    {
        public int reel;
        public int curve;
    }
}
