using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// The settings of a locked-reels round: each reel that lands Symbol on its middle row locks,
    /// and the other reels respin Respins times, for free. Each win of the round pays at the next
    /// of Multipliers (the last one staying). EndCondition "untillose" also ends the round at the
    /// first respin that wins nothing.
    /// </summary>
    public class LockedReelsConfig
    {
        public float SpinDelay { get; set; }
        public string EndCondition { get; set; }
        public bool BigWinEnabled { get; set; }
        public string Symbol { get; set; }
        public int Respins { get; set; }
        public List<double> Multipliers { get; set; } = new List<double>();
    }

    public class LockedReelResult
    {
        /// <summary>
        /// Whether the round ended with this spin.
        /// </summary>
        public bool OnSpinEnd { get; set; }
    }

    /// <summary>
    /// The locked-reels rounds of a machine (its LockedReelsConfigs). A locked reel is a
    /// locked-reel buff on the user that keeps the reel's stop, its turns the respins left; the
    /// machine holds those stops through the respins. With StickyPattern MultiStickyRespin a respin
    /// that lands the symbol locks that reel too, for the respins left. A round's buffs go at the
    /// spin after its last respin.
    /// </summary>
    public class LockedReelsFeature : ISlotFeature
    {
        private readonly string machineName;
        private readonly List<LockedReelsConfig> configs;
        private int roundWins;

        public LockedReelsFeature(SlotConfig config)
        {
            machineName = config.Name;
            configs = config.LockedReelsConfigs;
            LastLockedReelsConfig = configs.FirstOrDefault();
            LockedReelResult = new LockedReelResult();
        }

        public LockedReelsConfig LastLockedReelsConfig { get; set; }
        public LockedReelResult LockedReelResult { get; set; }
        public double CurrentMultiplier { get; set; } = 1;
        private List<LockedReelBuff> Locked { get; set; } = new List<LockedReelBuff>();

        public List<LockedReelBuff> GetLockedReelBuffs(User user)
        {
            return user.BuffManager.GetLockedReels(machineName).ToList();
        }

        public bool IsReelLocked(int reelIndex)
        {
            return Locked.Any(b => b.ReelIndex == reelIndex && b.TurnsRemaining >= 0);
        }

        public void OnSpin(SlotMachine machine, SpinResult result, User user, SpinOptions options)
        {
            List<LockedReelBuff> round = GetLockedReelBuffs(user);
            user.BuffManager.ActiveBuffs.RemoveAll(b => round.Contains(b) && b.TurnsRemaining <= 0);
            round.RemoveAll(b => b.TurnsRemaining <= 0);
            if (round.Count > 0)
            {
                Respin(machine, result, user, round);
            }
            else
            {
                Trigger(machine, result, user);
            }
            Locked = GetLockedReelBuffs(user);
            LockedReelResult = new LockedReelResult { OnSpinEnd = Locked.Count > 0 && Locked.All(b => b.TurnsRemaining <= 0) };
            result.IsLockedReelsLastSpin = LockedReelResult.OnSpinEnd;
        }

        /// <summary>
        /// The first config whose symbol lands on the middle row of some reels starts a round.
        /// </summary>
        private void Trigger(SlotMachine machine, SpinResult result, User user)
        {
            foreach (LockedReelsConfig config in configs.Where(c => c.Respins > 0))
            {
                List<int> reels = Landed(machine, result, config, new List<LockedReelBuff>());
                if (reels.Count > 0)
                {
                    LastLockedReelsConfig = config;
                    CurrentMultiplier = 1;
                    roundWins = 0;
                    reels.ForEach(reel => Lock(machine, result, user, reel, config.Respins));
                    return;
                }
            }
        }

        /// <summary>
        /// A respin's wins pay at the round's next multiplier, and it uses a turn of each locked
        /// reel (all of them when it wins nothing and the round lasts until a loss).
        /// </summary>
        private void Respin(SlotMachine machine, SpinResult result, User user, List<LockedReelBuff> round)
        {
            bool won = result.Winnings.Any(w => w.Payout.IsCredits);
            if (won)
            {
                List<double> multipliers = LastLockedReelsConfig.Multipliers;
                CurrentMultiplier = multipliers.Count == 0 ? 1 : multipliers[Math.Min(roundWins++, multipliers.Count - 1)];
                result.Winnings.ForEach(w => w.Multiplier *= CurrentMultiplier);
            }
            foreach (LockedReelBuff buff in round)
            {
                buff.UseTurn();
                if (!won && LastLockedReelsConfig.EndCondition == "untillose")
                {
                    buff.TurnsRemaining = 0;
                }
            }
            int left = round[0].TurnsRemaining;
            if (machine.Config.StickyPattern == "MultiStickyRespin" && left > 0)
            {
                Landed(machine, result, LastLockedReelsConfig, round).ForEach(reel => Lock(machine, result, user, reel, left));
            }
        }

        private static List<int> Landed(SlotMachine machine, SpinResult result, LockedReelsConfig config, List<LockedReelBuff> round)
        {
            int middle = machine.Config.VisibleSymbolsPerReel / 2;
            return Enumerable.Range(0, result.MachineSymbols.Count)
                .Where(reel => result.MachineSymbols[reel][middle].Name == config.Symbol && !round.Any(b => b.ReelIndex == reel))
                .ToList();
        }

        private void Lock(SlotMachine machine, SpinResult result, User user, int reel, int turns)
        {
            user.BuffManager.AddBuff(new LockedReelBuff
            {
                MachineName = machineName,
                BetResource = machine.GetBetResourceName(),
                ReelIndex = reel,
                Stop = result.FinalPositions[reel],
                TotalTurns = turns,
                TurnsRemaining = turns
            });
        }
    }

    public partial class SlotMachine
    {
        /// <summary>
        /// The reels that locked-reel buffs hold through this spin (a respin), at their stops.
        /// </summary>
        private List<LockedReelBuff> held = new List<LockedReelBuff>();

        private List<int> Hold(List<int> stops)
        {
            foreach (LockedReelBuff buff in held)
            {
                stops[buff.ReelIndex] = buff.Stop;
            }
            return stops;
        }
    }
}
