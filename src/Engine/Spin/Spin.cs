using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// One spin of a machine: what was bet, the options it ran with and what came out.
    /// </summary>
    public class Spin
    {
        public Spin(double betAmount, SpinOptions spinOptions, SpinResult result)
        {
            BetAmount = betAmount;
            SpinOptions = spinOptions;
            Result = result;
        }

        public double BetAmount { get; private set; }
        public SpinOptions SpinOptions { get; private set; }
        public SpinResult Result { get; private set; }

        /// <summary>
        /// Every resource the spin awarded (credits, free spins, bonus rounds...).
        /// </summary>
        public List<Resource> AllWinnings()
        {
            return Result.AllWinnings();
        }

        public double GetCreditsAwarded()
        {
            return Result.AllWinnings().Where(r => r.Name == "Credits").Sum(r => r.Count);
        }
    }

    /// <summary>
    /// The outcome of a spin. Bonus machines fill the members of their own rounds.
    /// </summary>
    public partial class SpinResult
    {
        public SpinResult()
        {
            Winnings = new List<Winning>();
            FinalPositions = new List<int>();
            DisplayMechanics = new List<DisplayMechanic>();
            RespinSymbolLanding = new List<RespinData>();
            FlushVFXResults = new List<FlushVFXResult>();
            WinningResources = new List<Resource>();
        }

        public List<Winning> Winnings { get; set; }

        /// <summary>
        /// Per reel, the strip index shown in the top visible row.
        /// </summary>
        public List<int> FinalPositions { get; set; }

        public MachineSymbols MachineSymbols { get; set; }

        /// <summary>
        /// What the spin cost, as a negative count of the machine's bet resource.
        /// </summary>
        public Resource SpinCost { get; set; }

        public double SpinExp { get; set; }
        public List<DisplayMechanic> DisplayMechanics { get; set; }
        public AnticipationResults AnticipationResults { get; set; }
        public HypeResults HypeResults { get; set; }
        public HypeHint HypeHint { get; set; }
        public MysteryReveal MysteryReveal { get; set; }
        public List<int> PositionShifts { get; set; }
        public List<RespinData> RespinSymbolLanding { get; set; }
        public List<FlushVFXResult> FlushVFXResults { get; set; }
        public double ReplayCount { get; set; }
        public bool IsLockedReelsLastSpin { get; set; }

        // Filled by the pick bonus machines.
        public List<Resource> WinningResources { get; set; }
        public List<object> TotalPicks { get; set; }
        public string WinningAssetName { get; set; }

        /// <summary>
        /// The resources won, summed by name.
        /// </summary>
        public List<Resource> AllWinnings()
        {
            var totals = new List<Resource>();
            foreach (Winning winning in Winnings)
            {
                Resource won = winning.GetResource();
                if (won == null)
                {
                    continue;
                }
                Resource total = totals.FirstOrDefault(r => r.Name == won.Name);
                if (total == null)
                {
                    totals.Add(new Resource { Name = won.Name, Count = won.Count });
                }
                else
                {
                    total.Count += won.Count;
                }
            }
            return totals;
        }
    }

    /// <summary>
    /// How a spin is to be played: its PRNG, forced stops and modifiers.
    /// </summary>
    public partial class SpinOptions
    {
        public LCG PRNG { get; set; }
        public List<int> FinalPositionsOverride { get; set; }
        public bool UsingFTUESeed { get; set; }
        public bool FreeSpin { get; set; }
        public double AnteBet { get; set; }
        public double LuckFactor { get; set; }
        public int RetryCount { get; set; }
        public double ExpMultiplier { get; set; } = 1;
        public bool ManagedMode { get; set; }
        public SlotMachine.ManagedMode Mode { get; set; }
        public bool ProgressiveJackpotEnabled { get; set; }
        public ProgressiveJackpotEventSpinOption PJEventSpinOption { get; set; }
        public CrossFeatureStateContainer CFStateContainer { get; set; }

        /// <summary>
        /// Share of spins redrawn to move the return: above 0 a losing spin is redrawn with that
        /// chance, below 0 a winning one.
        /// </summary>
        public double RTPModifier { get; private set; }

        public void SetRTPModifier(User user, double modifier)
        {
            RTPModifier = modifier;
        }
    }

    public class ProgressiveJackpotEventSpinOption
    {
        public double ProgressiveJackpotEventWinChance { get; set; }
        public double ProgressiveJackpotEventMachineMinBet { get; set; }
        public int ProgressiveJackpotEventScale { get; set; }
    }

    /// <summary>
    /// Linear congruential generator (32 bit). Its state after a spin, LastValue, seeds the next
    /// one, so a chain of spins replays from its first seed.
    /// </summary>
    public class LCG
    {
        public LCG(uint seed)
        {
            LastValue = seed;
        }

        public uint LastValue { get; private set; }

        public uint Next()
        {
            LastValue = unchecked(LastValue * 1664525u + 1013904223u);
            return LastValue;
        }

        /// <summary>
        /// 0 &lt;= result &lt; max.
        /// </summary>
        public int Next(int max)
        {
            return max <= 0 ? 0 : (int)(((ulong)Next() * (ulong)max) >> 32);
        }

        public int Next(int min, int max)
        {
            return min + Next(max - min);
        }

        public double NextDouble()
        {
            return Next() / 4294967296.0;
        }
    }

    /// <summary>
    /// State that features share across the machines of a game, one entry per key.
    /// </summary>
    public class CrossFeatureStateContainer
    {
        private readonly Dictionary<string, CrossFeatureState> states = new Dictionary<string, CrossFeatureState>();

        public void AddState(CrossFeatureState state)
        {
            states[state.GetType().Name + ":" + state.Key] = state;
        }

        public T GetState<T>() where T : CrossFeatureState
        {
            return states.Values.OfType<T>().FirstOrDefault();
        }

        public List<T> GetStates<T>() where T : CrossFeatureState
        {
            return states.Values.OfType<T>().ToList();
        }

        public void Reset()
        {
            states.Clear();
        }
    }

    public abstract class CrossFeatureState
    {
        public virtual string Key
        {
            get { return string.Empty; }
        }
    }

    /// <summary>
    /// The pay of a symbol's scatter at its upgrade level, as a multiple of the bet.
    /// </summary>
    public class DynamicScatterCFState : CrossFeatureState
    {
        public double ScatterValue { get; set; }
        public string Symbol { get; set; }

        public override string Key
        {
            get { return Symbol; }
        }
    }
}
