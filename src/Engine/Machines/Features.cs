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
    /// The progression of a machine: its trophies land where TrophySpawnLocation says.
    /// </summary>
    public class MachineProgressionConfig
    {
        public string MachineName { get; set; }
        public string SymbolName { get; set; }
        /// <summary>
        /// Where each trophy stands, as a fraction of the track.
        /// </summary>
        public List<float> TrophySpawnLocation { get; set; }
    }

    public class MachineProgressionFeature : ISlotFeature
    {
        public MachineProgressionConfig Config { get; set; }

        public void OnSpin(SlotMachine machine, SpinResult result, User user, SpinOptions options)
        {
        }
    }

    /// <summary>
    /// A race of the machine's racing feature.
    /// </summary>
    public class RacingConfig
    {
    }

    public class RacingContender
    {
        /// <summary>
        /// Where the contender finished, 1 for first.
        /// </summary>
        public int Placement { get; set; }
    }

    /// <summary>
    /// A race the player bets on: the contender chosen, and whether it reached the goal.
    /// </summary>
    public class RacingFeature : ISlotFeature
    {
        public RacingContender ChosenContender { get; set; }
        public bool GoalReached { get; set; }

        public void OnSpin(SlotMachine machine, SpinResult result, User user, SpinOptions options)
        {
        }
    }
}
