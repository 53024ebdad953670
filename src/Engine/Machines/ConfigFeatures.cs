using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
    public partial class SlotMachine
    {
        /// <summary>
        /// The features the machine's config asks for: its progressive jackpots (payouts that name
        /// a jackpot tier), locked reels, progression, races, lock path and trade.
        /// </summary>
        private static IEnumerable<ISlotFeature> FeaturesOf(SlotConfig config)
        {
            if (config.LockedReelsConfigs != null)
            {
                yield return new LockedReelsFeature(config);
            }
            if (config.Payouts.Any(p => User.JackpotNames.Contains(p.RewardType)))
            {
                yield return new ProgressiveJackpotFeature();
            }
            if (config.MachineProgressionConfigs != null)
            {
                yield return new MachineProgressionFeature();
            }
            if (config.RacingConfigs != null)
            {
                yield return new RacingFeature();
            }
            if (config.LockPath != null)
            {
                yield return new LockPathFeature();
            }
            if (config.Trade != null)
            {
                yield return new TradeFeature();
            }
        }
    }

    public partial class SlotConfig
    {
        public LockPathConfig LockPath { get; set; }
        public TradeConfig Trade { get; set; }
    }

    public partial class SpinResult
    {
        /// <summary>
        /// The bet the spin was played at.
        /// </summary>
        public double BetAmount { get; set; }

        /// <summary>
        /// Adds a win of a machine feature (its payout's Type names the feature): multiple times
        /// the spin's bet, in credits. Gives the credits.
        /// </summary>
        public double AddFeatureWin(string feature, double multiple)
        {
            var win = new Winning { Payout = new Payout { Type = feature, Amount = multiple }, BetAmount = BetAmount };
            Winnings.Add(win);
            return win.GetResource().Count;
        }
    }

    /// <summary>
    /// A machine's progressive jackpots (the game's ProgressiveJackpotConfigs). A spin at MinBet or
    /// more on a progressive machine (ProgressiveJackpotEnabled) adds Contribution times its bet to
    /// each jackpot, raised first to its ResetValue; a win whose payout names a tier (RewardType
    /// MiniJackpot, MajorJackpot, GrandJackpot) then pays that jackpot, which the view resets once
    /// shown. Below MinBet such a win pays nothing.
    /// </summary>
    public class ProgressiveJackpotFeature : ISlotFeature
    {
        public void OnSpin(SlotMachine machine, SpinResult result, User user, SpinOptions options)
        {
            string name = machine.Config.Name;
            ProgressiveJackpotConfig config = GameConfig.Instance.GetProgressiveConfigForMachine(name);
            bool qualifies = config != null && options.ProgressiveJackpotEnabled && result.BetAmount >= config.MinBet;
            foreach (ProgressiveJackpotTier tier in qualifies ? config.Jackpots : new List<ProgressiveJackpotTier>())
            {
                user.SetResource(User.JackpotKey(name, tier.Name), Math.Max(user.GetJackpot(name, tier.Name), tier.ResetValue) + result.BetAmount * tier.Contribution);
            }
            foreach (Winning won in result.Winnings.Where(w => User.JackpotNames.Contains(w.Payout.RewardType)).ToList())
            {
                result.Winnings.Remove(won);
                if (qualifies)
                {
                    Payout payout = won.Payout;
                    result.Winnings.Add(new WinningProgressiveJackpot
                    {
                        JackPotTier = payout.RewardType,
                        BetAmount = result.BetAmount,
                        Payout = new Payout { Type = payout.Type, SymbolNames = payout.SymbolNames, Symbols = payout.Symbols, Count = payout.Count, Amount = user.GetJackpot(name, payout.RewardType), StaticPayout = true }
                    });
                }
            }
        }
    }

    /// <summary>
    /// A machine's lock path: Symbol landing on the next reel of Reels (in their order) locks
    /// there as LockedSymbol and adds one spin of the machine's bet resource; as the reels stop in
    /// index order, a spin may lock several. With StickyPattern Wilds the locks stay until the
    /// machine's buffs are cleared, as the player leaves its free spins.
    /// </summary>
    public class LockPathConfig
    {
        public string Symbol { get; set; }
        public string LockedSymbol { get; set; }
        public List<int> Reels { get; set; } = new List<int>();
    }

    public class LockPathFeature : ISlotFeature
    {
        public void OnSpin(SlotMachine machine, SpinResult result, User user, SpinOptions options)
        {
            LockPathConfig path = machine.Config.LockPath;
            string resource = machine.GetBetResourceName();
            int locks = user.BuffManager.GetValidActiveBuffs(machine.Config.Name, resource).OfType<StickySymbolBuff>().Count(b => b.StuckSymbol.Name == path.LockedSymbol);
            for (int reel = 0; reel < result.MachineSymbols.Count; reel++)
            {
                for (int row = 0; row < result.MachineSymbols[reel].Count; row++)
                {
                    if (locks < path.Reels.Count && path.Reels[locks] == reel && result.MachineSymbols[reel][row].Name == path.Symbol)
                    {
                        user.BuffManager.AddBuff(new StickySymbolBuff { MachineName = machine.Config.Name, BetResource = resource, X = reel, Y = row, StuckSymbol = machine.Config.GetSymbol(path.LockedSymbol) });
                        result.Winnings.Add(new Winning { Payout = new Payout { Type = "LockPath", RewardType = resource, Amount = 1 } });
                        locks++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Once the player holds Count of the machine's bonus fragments (the resource its
    /// "BonusFragment" payout grants), the spin trades them for Amount of RewardType (FreeSpin or
    /// Bonus): a TradeSource that spends the fragments, and a TradeResult that grants the reward.
    /// </summary>
    public class TradeConfig
    {
        public int Count { get; set; }
        public string RewardType { get; set; }
        public double Amount { get; set; }
    }

    public class TradeFeature : ISlotFeature
    {
        public void OnSpin(SlotMachine machine, SpinResult result, User user, SpinOptions options)
        {
            TradeConfig trade = machine.Config.Trade;
            string fragments = machine.Config.Payouts.First(p => p.RewardType.Contains("BonusFragment")).RewardType;
            if (user.GetResource(fragments).Count + result.AllWinnings().SumResource(fragments) >= trade.Count)
            {
                result.Winnings.Add(new TradeSource { Payout = new Payout { Type = "Trade", RewardType = fragments, Amount = -trade.Count } });
                result.Winnings.Add(new TradeResult { Payout = new Payout { Type = "Trade", RewardType = trade.RewardType, Amount = trade.Amount } });
            }
        }
    }
}
