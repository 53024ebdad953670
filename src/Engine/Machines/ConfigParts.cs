using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Engine
{
    /// <summary>
    /// A symbol several cells tall or wide, with the strips it may land on per reel.
    /// </summary>
    public class SuperSymbol
    {
        public string Name { get; set; }
        public int Size { get; set; }
        public List<WeightedReelLayout> ReelWeights { get; set; } = new List<WeightedReelLayout>();

        internal void Resolve(Dictionary<string, Symbol> symbols)
        {
            foreach (WeightedSymbol stop in ReelWeights.SelectMany(r => r))
            {
                stop.Symbol = symbols[stop.SymbolName];
            }
        }
    }

    /// <summary>
    /// Messages shown for a win between Minimum and Maximum times the bet.
    /// </summary>
    public class WinMessageConfig
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public List<string> Messages { get; set; }
    }

    /// <summary>
    /// The sound of a win between MinWin and MaxWin times the bet.
    /// </summary>
    public class WinSound
    {
        public double MinWin { get; set; }
        public double MaxWin { get; set; }
        public string SoundName { get; set; }
    }

    /// <summary>
    /// The trail of a persistent-state machine: NumItems steps.
    /// </summary>
    public class TrailConfig
    {
        public int NumItems { get; set; }

        /// <summary>
        /// The symbol that moves the trail one step each time it lands.
        /// </summary>
        public string SymbolName { get; set; }
    }

    /// <summary>
    /// A progressive jackpot of a machine, as its config gives it.
    /// </summary>
    public class ScalingProgressive
    {
        public int Level { get; set; }
        public bool Scalable { get; set; }
        public float ResetValue { get; set; }
        public float CapValue { get; set; }
        public float MinTime { get; set; }
        public float MaxTime { get; set; }
        public float MinBet { get; set; }
    }

    public class ProgressiveJackpotConfig
    {
        public string Machine { get; set; }
        public double MinBet { get; set; }
        public double GrandJackpotCap { get; set; }
        public List<ProgressiveJackpotTier> Jackpots { get; set; } = new List<ProgressiveJackpotTier>();
    }

    /// <summary>
    /// A jackpot of a progressive machine (Name its tier): it starts at ResetValue and gains
    /// Contribution times the bet of each qualifying spin.
    /// </summary>
    public class ProgressiveJackpotTier
    {
        public string Name { get; set; }
        public double ResetValue { get; set; }
        public double Contribution { get; set; }
    }

    /// <summary>
    /// A game of several single-line machines side by side.
    /// </summary>
    public class MultiMachineConfig
    {
        public string Name { get; set; }
        public List<string> Machines { get; set; } = new List<string>();

        public string[] GetMachineNames()
        {
            return Machines.ToArray();
        }
    }

    /// <summary>
    /// A flush: a run of at least MinHeight of Symbols down one reel, shown with PrefabName.
    /// </summary>
    public class FlushVFXConfig
    {
        public List<string> Symbols { get; set; } = new List<string>();
        public int MinHeight { get; set; }
        public string PrefabName { get; set; }
    }

    /// <summary>
    /// A flush found on a reel: Height rows from Row down.
    /// </summary>
    public class FlushSpawnDatum
    {
        public int Reel { get; set; }
        public int Row { get; set; }
        public int Height { get; set; }
        public string PrefabName { get; set; }
    }

    public class FlushVFXResult
    {
        public List<FlushSpawnDatum> FlushSpawnData { get; set; } = new List<FlushSpawnDatum>();
    }
}
