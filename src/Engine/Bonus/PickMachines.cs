using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// What one pick revealed: the asset shown and the resource it is worth.
    /// </summary>
    public class PickRandomResult
    {
        public string Asset { get; set; }
        public Resource Reward { get; set; }
    }

    /// <summary>
    /// A pick bonus: NumItems items hide prizes drawn from Prizes; picking goes on until a pick
    /// reveals the end resource.
    /// </summary>
    public class PickRandomConfig : MachineConfig
    {
        public PickRandomConfig(Stream stream) : base(stream)
        {
        }

        public int NumItems { get; set; } = 12;
        public List<BonusPrize> Prizes { get; set; } = new List<BonusPrize>();
        public string EndResource { get; set; } = "EndBonus";
    }

    /// <summary>
    /// The pick bonus's draw, shared by the pick machines: picks are drawn until one ends the
    /// round or every item is picked; the items left are drawn too, to be shown at the end.
    /// </summary>
    public static class PickDraw
    {
        public static Queue<Resource> BuildWinnings(int numItems, List<BonusPrize> prizes, double bet, out Queue<Resource> nonWinnings, LCG prng, params string[] endResources)
        {
            prng = BonusDraw.Prng(prng);
            var winnings = new Queue<Resource>();
            while (winnings.Count < numItems)
            {
                Resource pick = BonusDraw.Pick(prng, prizes, p => p.Weight).ToResource(bet);
                winnings.Enqueue(pick);
                if (endResources.Contains(pick.Name))
                {
                    break;
                }
            }
            nonWinnings = new Queue<Resource>();
            while (winnings.Count + nonWinnings.Count < numItems)
            {
                nonWinnings.Enqueue(BonusDraw.Pick(prng, prizes, p => p.Weight).ToResource(bet));
            }
            return winnings;
        }
    }

    /// <summary>
    /// Pick bonus; its view pays the credits of the picks built here.
    /// </summary>
    public class PickRandomBonusMachine : BonusRoundMachine<PickRandomConfig>
    {
        public PickRandomBonusMachine(PickRandomConfig config) : base(config)
        {
        }

        /// <summary>
        /// The results of the picks, in the order they are revealed, and those of the items left.
        /// </summary>
        public Queue<Resource> BuildWinnings(double bet, out Queue<Resource> nonWinnings, LCG prng)
        {
            return PickDraw.BuildWinnings(Config.NumItems, Config.Prizes, bet, out nonWinnings, prng, Config.EndResource);
        }
    }

    /// <summary>
    /// A pick bonus whose round ends on EndResource, or on ContinueResource, which leads on to the
    /// next bonus machine.
    /// </summary>
    public class PickRandom2Config : MachineConfig
    {
        public PickRandom2Config(Stream stream) : base(stream)
        {
        }

        public int NumItems { get; set; } = 12;
        public List<BonusPrize> Prizes { get; set; } = new List<BonusPrize>();
        public string EndResource { get; set; } = "EndBonus";
        public string ContinueResource { get; set; } = "ContinueBonus";
    }

    public class PickRandom2BonusMachine : BonusRoundMachine<PickRandom2Config>
    {
        public PickRandom2BonusMachine(PickRandom2Config config) : base(config)
        {
        }

        public Queue<Resource> BuildWinnings(double bet, out Queue<Resource> nonWinnings, LCG prng)
        {
            return PickDraw.BuildWinnings(Config.NumItems, Config.Prizes, bet, out nonWinnings, prng, Config.EndResource, Config.ContinueResource);
        }
    }

    /// <summary>
    /// NumPicks picks, each drawn on its own from Prizes.
    /// </summary>
    public class PickIndependentConfig : MachineConfig
    {
        public PickIndependentConfig(Stream stream) : base(stream)
        {
        }

        public int NumPicks { get; set; } = 5;
        public List<BonusPrize> Prizes { get; set; } = new List<BonusPrize>();
    }

    /// <summary>
    /// A spin draws every pick of the round into WinningResources, in the order the taps reveal
    /// them, and pays them.
    /// </summary>
    public class PickIndependentBonusMachine : BonusRoundMachine<PickIndependentConfig>
    {
        public PickIndependentBonusMachine(PickIndependentConfig config) : base(config)
        {
        }

        protected override void Play(SpinResult result, double betAmount, User user, SpinOptions spinOptions, LCG prng)
        {
            for (int i = 0; i < Config.NumPicks; i++)
            {
                result.WinningResources.Add(BonusDraw.Pick(prng, Config.Prizes, p => p.Weight).ToResource(betAmount));
            }
            user.UpdateResources(result.WinningResources.Select(r => r.DeepCopy()));
        }
    }

    /// <summary>
    /// A board of tiles: each prize twice, and EndTiles tiles that end the round.
    /// </summary>
    public class FindPairConfig : MachineConfig
    {
        public FindPairConfig(Stream stream) : base(stream)
        {
        }

        public List<BonusPrize> Prizes { get; set; } = new List<BonusPrize>();
        public int EndTiles { get; set; } = 2;
    }

    /// <summary>
    /// The board is shuffled and turned over tile by tile until an end tile shows or every pair
    /// is found; a prize pays when its second tile shows. TotalPicks holds the tiles turned,
    /// WinningResources the pairs found.
    /// </summary>
    public class FindPairBonusMachine : BonusRoundMachine<FindPairConfig>
    {
        public FindPairBonusMachine(FindPairConfig config) : base(config)
        {
        }

        protected override void Play(SpinResult result, double betAmount, User user, SpinOptions spinOptions, LCG prng)
        {
            var board = Config.Prizes.Concat(Config.Prizes).ToList();
            board.AddRange(Enumerable.Repeat<BonusPrize>(null, Config.EndTiles));
            for (int i = board.Count - 1; i > 0; i--)
            {
                int j = prng.Next(i + 1);
                BonusPrize swap = board[i];
                board[i] = board[j];
                board[j] = swap;
            }
            result.TotalPicks = new List<object>();
            var seen = new List<BonusPrize>();
            foreach (BonusPrize tile in board)
            {
                if (tile == null)
                {
                    result.TotalPicks.Add(new PickRandomResult { Asset = "EndBonus", Reward = new Resource { Name = "EndBonus", Count = 1 } });
                    break;
                }
                Resource reward = tile.ToResource(betAmount);
                result.TotalPicks.Add(new PickRandomResult { Asset = tile.Asset, Reward = reward });
                if (seen.Contains(tile))
                {
                    result.WinningResources.Add(reward);
                }
                seen.Add(tile);
            }
            user.UpdateResources(result.WinningResources.Select(r => r.DeepCopy()));
        }
    }

    /// <summary>
    /// The pick that opens free spins: NumPicks prizes of Prizes, each drawn once, whose
    /// multipliers add up to what each SymbolName symbol pays (times the bet) in the free spins.
    /// </summary>
    public class PickNConfig : MachineConfig
    {
        public PickNConfig(Stream stream) : base(stream)
        {
        }

        public int NumPicks { get; set; } = 3;
        public string SymbolName { get; set; }
        public List<BonusPrize> Prizes { get; set; } = new List<BonusPrize>();
    }

    /// <summary>
    /// A spin draws the picks into TotalPicks and sets the symbol's value in the spin options'
    /// cross-feature states, which the free spins pay by.
    /// </summary>
    public class PickNBonusMachine : BonusRoundMachine<PickNConfig>
    {
        public PickNBonusMachine(PickNConfig config) : base(config)
        {
        }

        protected override void Play(SpinResult result, double betAmount, User user, SpinOptions spinOptions, LCG prng)
        {
            var left = Config.Prizes.ToList();
            result.TotalPicks = new List<object>();
            double total = 0;
            for (int i = 0; i < Config.NumPicks && left.Count > 0; i++)
            {
                BonusPrize prize = BonusDraw.Pick(prng, left, p => p.Weight);
                if (prize == null)
                {
                    break;
                }
                left.Remove(prize);
                total += prize.Multiplier;
                result.TotalPicks.Add(new PickRandomResult { Asset = prize.Asset, Reward = prize.ToResource(betAmount) });
            }
            if (spinOptions.CFStateContainer != null)
            {
                spinOptions.CFStateContainer.AddState(new DynamicScatterCFState { Symbol = Config.SymbolName, ScatterValue = total });
            }
        }
    }
}
