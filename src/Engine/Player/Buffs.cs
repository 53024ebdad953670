using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// An effect a machine feature leaves on the user for some spins of one machine (and bet
    /// resource): locked reels, sticky symbols, super symbols.
    /// </summary>
    public abstract class Buff
    {
        public string MachineName { get; set; }
        public string BetResource { get; set; }
        public int TotalTurns { get; set; }
        public int TurnsRemaining { get; set; }

        /// <summary>
        /// A buff is valid for its machine and bet resource (no bet resource: any).
        /// </summary>
        public bool IsValidFor(string machineName, string betResource)
        {
            return MachineName == machineName && (string.IsNullOrEmpty(BetResource) || betResource == null || BetResource == betResource);
        }

        /// <summary>
        /// Counts one spin used; false once no turn is left.
        /// </summary>
        public bool UseTurn()
        {
            if (TurnsRemaining > 0)
            {
                TurnsRemaining--;
            }
            return TurnsRemaining > 0;
        }
    }

    public class LockedReelBuff : Buff
    {
        public int ReelIndex { get; set; }

        /// <summary>
        /// The strip index the locked reel holds.
        /// </summary>
        public int Stop { get; set; }

        public string MachineType { get; set; }
        public bool IsForcedLocked { get; set; }
    }

    public class StickySymbolBuff : Buff
    {
        public int X { get; set; }
        public int Y { get; set; }
        public Symbol StuckSymbol { get; set; }
    }

    public class MeltingStickySymbolBuff : StickySymbolBuff
    {
        public bool AwardFreeSpins { get; set; }
        public bool SingleSymbol { get; set; }
    }

    public class SuperStackSymbolBuff : Buff
    {
        public int X { get; set; }
        public Symbol StackSymbol { get; set; }
    }

    public class SuperSymbolReplaceBuff : Buff
    {
        public Symbol ReplacedSymbol { get; set; }
        public Symbol SuperSymbol { get; set; }
    }

    public class SuperSymbolVisualBuff : Buff
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Size { get; set; }
        public bool IsTeasedMiss { get; set; }
        public Symbol SuperSymbol { get; set; }
        public List<int> TeaseOffsets { get; set; } = new List<int>();
    }

    /// <summary>
    /// The buffs on the user, and the free spin multipliers picked.
    /// </summary>
    public class BuffManager
    {
        public static readonly int[] FreeSpinMultipliers = { 2, 3, 5 };

        public List<Buff> ActiveBuffs = new List<Buff>();

        public void AddBuff(Buff buff)
        {
            ActiveBuffs.Add(buff);
        }

        public List<Buff> GetValidActiveBuffs(string machineName, string betResource)
        {
            return ActiveBuffs.Where(b => b.IsValidFor(machineName, betResource)).ToList();
        }

        public LockedReelBuff[] GetLockedReels(string machineName, string machineType = null)
        {
            return ActiveBuffs.OfType<LockedReelBuff>()
                .Where(b => b.MachineName == machineName && (machineType == null || b.MachineType == null || b.MachineType == machineType))
                .ToArray();
        }

        public bool HasActiveMeltingWild(string machineName, string betResource)
        {
            return GetValidActiveBuffs(machineName, betResource).OfType<MeltingStickySymbolBuff>().Any(b => b.TurnsRemaining > 0);
        }

        public void ClearBuffs(string machineName, string betResource)
        {
            ActiveBuffs.RemoveAll(b => b.IsValidFor(machineName, betResource));
            FreeSpinMultiplier.Remove(machineName);
        }

        /// <summary>
        /// The multiplier picked for the coming free spins of each machine.
        /// </summary>
        public Dictionary<string, int> FreeSpinMultiplier = new Dictionary<string, int>();

        /// <summary>
        /// Picks the multiplier of the coming free spins of the machine; the others are the values
        /// not picked.
        /// </summary>
        public void BuildBuffForMultiplierFreespins(string machineName, out string pickedValue, out List<string> unpickedValues)
        {
            int picked = FreeSpinMultipliers[new Random().Next(FreeSpinMultipliers.Length)];
            pickedValue = picked + "x";
            unpickedValues = FreeSpinMultipliers.Where(m => m != picked).Select(m => m + "x").ToList();
            FreeSpinMultiplier[machineName] = picked;
        }
    }
}
