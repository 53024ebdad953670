using System.Collections.Generic;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// Chains over cells of the reels. A chain holds a symbol (its index in the config's symbols);
    /// it breaks when that symbol lands in its cell. Grid[x][y] is -1 where there is no chain.
    /// </summary>
    public class ChainLayout
    {
        public List<List<int>> Grid { get; set; } = new List<List<int>>();
        public List<List<bool>> Broken { get; set; } = new List<List<bool>>();

        public ChainLayout DeepCopy()
        {
            return new ChainLayout
            {
                Grid = Grid.Select(r => r.ToList()).ToList(),
                Broken = Broken.Select(r => r.ToList()).ToList()
            };
        }

        public bool IsBroken(int x, int y)
        {
            return x < Broken.Count && y < Broken[x].Count && Broken[x][y];
        }
    }

    public class BreakingChainsSlotFeatureParams : ISlotFeatureParams
    {
        public bool IsEnabled { get; set; }
        public int LayoutIndex { get; set; }
        public ChainLayout Layout { get; set; }

        public ISlotFeature CreateFeature(SlotConfig config)
        {
            return new BreakingChainsSlotFeature(this);
        }
    }

    /// <summary>
    /// Breaks the chains whose symbol a spin lands in their cell, and tells the view which
    /// (ChainsDisplayMechanic). Shared by all the machines of a game, so the chains carry over.
    /// </summary>
    public class BreakingChainsSlotFeature : ISlotFeature
    {
        public BreakingChainsSlotFeature(BreakingChainsSlotFeatureParams featureParams)
        {
            IsEnabled = featureParams.IsEnabled;
            LayoutIndex = featureParams.LayoutIndex;
            ChainState = featureParams.Layout;
        }

        public bool IsEnabled { get; set; }
        public int LayoutIndex { get; private set; }
        public ChainLayout ChainState { get; private set; }

        public void OnSpin(SlotMachine machine, SpinResult result, User user, SpinOptions options)
        {
            if (!IsEnabled || ChainState == null)
            {
                return;
            }
            var broken = new List<Point2>();
            for (int x = 0; x < ChainState.Grid.Count && x < result.MachineSymbols.Count; x++)
            {
                while (ChainState.Broken.Count <= x)
                {
                    ChainState.Broken.Add(new List<bool>());
                }
                for (int y = 0; y < ChainState.Grid[x].Count && y < result.MachineSymbols[x].Count; y++)
                {
                    while (ChainState.Broken[x].Count <= y)
                    {
                        ChainState.Broken[x].Add(false);
                    }
                    int id = ChainState.Grid[x][y];
                    if (id >= 0 && !ChainState.Broken[x][y] && machine.Config.Symbols.IndexOf(result.MachineSymbols[x][y]) == id)
                    {
                        ChainState.Broken[x][y] = true;
                        broken.Add(new Point2(x, y));
                    }
                }
            }
            result.DisplayMechanics.Add(new ChainsDisplayMechanic { ChainsToBreak = broken });
        }
    }

    /// <summary>
    /// A stage of a machine's progression: each SymbolName landed moves the player a step along
    /// the track, SymbolsToGoal steps long; its trophies stand where TrophySpawnLocation says, and
    /// each pays TrophyReward times the bet as it is passed; the goal pays GoalReward times the bet.
    /// </summary>
    public class MachineProgressionConfig
    {
        public string MachineName { get; set; }
        public string SymbolName { get; set; }
        /// <summary>
        /// Where each trophy stands, as a fraction of the track.
        /// </summary>
        public List<float> TrophySpawnLocation { get; set; }
        public int SymbolsToGoal { get; set; }
        public double TrophyReward { get; set; }
        public double GoalReward { get; set; }
    }

    /// <summary>
    /// Moves the user along the machine's progression (User.MachineProgressions) and pays its
    /// trophies and goal with the spin. The spin after the goal starts the next stage (after the
    /// last, the first again) from the track's start.
    /// </summary>
    public class MachineProgressionFeature : ISlotFeature
    {
        public MachineProgressionConfig Config { get; set; }

        public void OnSpin(SlotMachine machine, SpinResult result, User user, SpinOptions options)
        {
            List<MachineProgressionConfig> stages = machine.Config.MachineProgressionConfigs;
            MachineProgressionData data;
            if (!user.MachineProgressions.TryGetValue(machine.Config.Name, out data) || data.Progress >= 1)
            {
                data = new MachineProgressionData { CurrentStage = data == null ? 0 : (data.CurrentStage + 1) % stages.Count, TrophiesRewarded = new List<bool>() };
                user.MachineProgressions[machine.Config.Name] = data;
            }
            Config = stages[data.CurrentStage];
            int landed = result.MachineSymbols.Sum(reel => reel.Count(s => s.Name == Config.SymbolName));
            int steps = (int)System.Math.Round(data.Progress * Config.SymbolsToGoal) + landed;
            data.Progress = System.Math.Min(1f, (float)steps / Config.SymbolsToGoal);
            for (int i = 0; i < Config.TrophySpawnLocation.Count; i++)
            {
                if (data.TrophiesRewarded.Count <= i)
                {
                    data.TrophiesRewarded.Add(false);
                }
                if (!data.TrophiesRewarded[i] && data.Progress >= Config.TrophySpawnLocation[i])
                {
                    data.TrophiesRewarded[i] = true;
                    data.CurrentTrophyRewardAmount = result.AddFeatureWin("MachineProgression", Config.TrophyReward);
                }
            }
            if (data.Progress >= 1)
            {
                data.GoalAmount = result.AddFeatureWin("MachineProgression", Config.GoalReward);
            }
        }
    }

    /// <summary>
    /// A race of the machine's racing feature: each of the Contenders (symbol names) moves a step
    /// for each of its symbols landed, until the player's contender has gone Goal steps; it then
    /// pays PlacementPrizes[place - 1] times the bet (nothing past the last prize).
    /// </summary>
    public class RacingConfig
    {
        public List<string> Contenders { get; set; } = new List<string>();
        public int Goal { get; set; }
        public List<double> PlacementPrizes { get; set; } = new List<double>();
    }

    public class RacingContender
    {
        public string Symbol { get; set; }
        public int Steps { get; set; }

        /// <summary>
        /// The spin of the race that brought the contender home; int.MaxValue while it runs.
        /// </summary>
        public int HomeOnSpin { get; set; } = int.MaxValue;

        /// <summary>
        /// Where the contender finished, 1 for first.
        /// </summary>
        public int Placement { get; set; }
    }

    /// <summary>
    /// A race the player bets on: the contender chosen, and whether it reached the goal. The
    /// contender is drawn as each race starts; the machine's races (RacingConfigs) run in turn, a
    /// new one on the spin after the goal. A contender home on an earlier spin, or on the same
    /// spin (or still running) with more steps, places ahead; level ones share a place.
    /// </summary>
    public class RacingFeature : ISlotFeature
    {
        private List<RacingContender> contenders;
        private int race = -1;
        private int spin;

        public RacingContender ChosenContender { get; set; }
        public bool GoalReached { get; set; }

        public void OnSpin(SlotMachine machine, SpinResult result, User user, SpinOptions options)
        {
            List<RacingConfig> races = machine.Config.RacingConfigs;
            if (ChosenContender == null || GoalReached)
            {
                race = (race + 1) % races.Count;
                contenders = races[race].Contenders.Select(c => new RacingContender { Symbol = c }).ToList();
                ChosenContender = contenders[BonusDraw.Prng(options.PRNG).Next(contenders.Count)];
                spin = 0;
            }
            RacingConfig config = races[race];
            spin++;
            foreach (RacingContender contender in contenders)
            {
                contender.Steps += result.MachineSymbols.Sum(reel => reel.Count(s => s.Name == contender.Symbol));
                if (contender.Steps >= config.Goal && contender.HomeOnSpin == int.MaxValue)
                {
                    contender.HomeOnSpin = spin;
                }
            }
            foreach (RacingContender contender in contenders)
            {
                contender.Placement = 1 + contenders.Count(c => c.HomeOnSpin < contender.HomeOnSpin || c.HomeOnSpin == contender.HomeOnSpin && c.Steps > contender.Steps);
            }
            GoalReached = ChosenContender.HomeOnSpin == spin;
            if (GoalReached && ChosenContender.Placement <= config.PlacementPrizes.Count)
            {
                result.AddFeatureWin("Racing", config.PlacementPrizes[ChosenContender.Placement - 1]);
            }
        }
    }
}
