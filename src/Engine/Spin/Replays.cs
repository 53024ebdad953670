using System.Collections.Generic;
using System.Linq;

namespace Engine
{
    public partial class SlotConfig
    {
        /// <summary>
        /// How many rows a reel may slide after it stops (0: none), and the chance that a spin
        /// which pays no credits slides one.
        /// </summary>
        public int MaxPositionShift { get; set; }
        public double PositionShiftChance { get; set; }

        /// <summary>
        /// The weight of each number of replays (by index) that a spin paying credits draws.
        /// </summary>
        public List<double> ReplayWeights { get; set; }
    }

    public partial class SlotMachine
    {
        /// <summary>
        /// The symbol that each mystery symbol turns into on the middle row this spin.
        /// </summary>
        private Dictionary<Symbol, Symbol> reveals = new Dictionary<Symbol, Symbol>();

        /// <summary>
        /// Draws, for each of the config's mystery symbols, one of its substitutes for this spin.
        /// </summary>
        private void DrawReveals(LCG prng)
        {
            reveals = new Dictionary<Symbol, Symbol>();
            foreach (MysterySymbolConfig mystery in Config.MysterySymbolConfigs ?? new List<MysterySymbolConfig>())
            {
                reveals[Config.GetSymbol(mystery.SymbolName)] = Config.GetSymbol(mystery.Substitutes[prng.Next(mystery.Substitutes.Count)]);
            }
        }

        /// <summary>
        /// The symbol shown in a cell of the strips: a mystery symbol on the middle row shows what
        /// it turned into.
        /// </summary>
        private Symbol Reveal(Symbol symbol, int row)
        {
            Symbol shown;
            return row == Config.VisibleSymbolsPerReel / 2 && reveals.TryGetValue(symbol, out shown) ? shown : symbol;
        }

        /// <summary>
        /// The mystery symbols' reveal, where one landed on the middle row: every reel's middle
        /// symbol as it pays.
        /// </summary>
        private MysteryReveal GetMysteryReveal(List<int> stops, MachineSymbols window)
        {
            int middle = Config.VisibleSymbolsPerReel / 2;
            bool landed = stops.Where((stop, reel) => reveals.ContainsKey(Config.Layout[reel][(stop + middle) % Config.Layout[reel].Count].Symbol)).Any();
            return landed ? new MysteryReveal { ActualResults = window.Select(reel => reel[middle]).ToList() } : null;
        }

        /// <summary>
        /// With PositionShiftChance, a spin that pays no credits slides the one reel (by up to
        /// MaxPositionShift rows either way) that then pays the most, if any; the spin pays the
        /// slid window. Gives the stops shown.
        /// </summary>
        private List<int> Slide(SpinResult result, LCG prng, double betAmount, SpinOptions spinOptions)
        {
            List<int> shown = result.FinalPositions;
            if (Config.MaxPositionShift <= 0 || Credits(result.Winnings) > 0 || prng.NextDouble() >= Config.PositionShiftChance)
            {
                return shown;
            }
            double best = 0;
            for (int reel = 0; reel < Config.ReelCount; reel++)
            {
                int count = Config.Layout[reel].Count;
                for (int shift = -Config.MaxPositionShift; shift <= Config.MaxPositionShift; shift++)
                {
                    List<int> slid = result.FinalPositions.ToList();
                    slid[reel] = ((slid[reel] + shift) % count + count) % count;
                    List<Winning> winnings = Evaluate(slid, betAmount, spinOptions);
                    if (Credits(winnings) > best)
                    {
                        best = Credits(winnings);
                        shown = slid;
                        result.Winnings = winnings;
                        result.PositionShifts = Enumerable.Repeat(0, Config.ReelCount).ToList();
                        result.PositionShifts[reel] = shift;
                    }
                }
            }
            return shown;
        }

        /// <summary>
        /// A spin that pays credits as its reels landed (no slide, no mystery revealed) draws its
        /// replays (ReplayWeights): the reels land so again, and its wins pay once more, for each.
        /// </summary>
        private void Replay(SpinResult result, LCG prng, bool revealed)
        {
            if (Config.ReplayWeights == null || revealed || result.PositionShifts != null || Credits(result.Winnings) <= 0)
            {
                return;
            }
            int replays = BonusDraw.Pick(prng, Enumerable.Range(0, Config.ReplayWeights.Count).ToList(), n => Config.ReplayWeights[n]);
            result.ReplayCount = replays;
            result.Winnings.ForEach(w => w.Multiplier *= replays + 1);
        }

        private static double Credits(List<Winning> winnings)
        {
            return winnings.Select(w => w.GetResource()).Where(r => r != null && r.Name == "Credits").Sum(r => r.Count);
        }
    }
}
