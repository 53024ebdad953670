using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// A match pick: picks reveal assets until one asset has shown RewardRequiredPicks times; that
    /// asset's result (drawn by weight from PossibleResults) is won. MaxPicks, when set, caps the
    /// picks a round takes (the number of tiles).
    /// </summary>
    public class PickMatchThreeBonusConfig : MachineConfig
    {
        public PickMatchThreeBonusConfig(Stream stream) : base(stream)
        {
        }

        /// <summary>
        /// A config from a remote event's settings: each result a dictionary of Asset, Multiplier,
        /// Weight and, optionally, RewardType.
        /// </summary>
        public PickMatchThreeBonusConfig(int matchesRequired, List<object> results)
        {
            RewardRequiredPicks = matchesRequired;
            foreach (Dictionary<string, object> entry in results ?? new List<object>())
            {
                PossibleResults.Add(new BonusPrize
                {
                    Asset = entry["Asset"] as string,
                    Multiplier = Convert.ToDouble(entry["Multiplier"]),
                    Weight = entry.ContainsKey("Weight") ? Convert.ToDouble(entry["Weight"]) : 1,
                    RewardType = entry.ContainsKey("RewardType") ? entry["RewardType"] as string : "Credits"
                });
            }
        }

        public int RewardRequiredPicks { get; set; } = 3;
        public int MaxPicks { get; set; }
        public List<BonusPrize> PossibleResults { get; set; } = new List<BonusPrize>();

        /// <summary>
        /// Draws a round: the result won and the picks revealing it, the winning asset's last
        /// showing being the last pick.
        /// </summary>
        public void Draw(SpinResult result, double bet, LCG prng)
        {
            BonusPrize won = BonusDraw.Pick(prng, PossibleResults, p => p.Weight);
            var picks = Enumerable.Repeat(won.Asset, RewardRequiredPicks - 1).ToList();
            foreach (string other in PossibleResults.Select(p => p.Asset).Distinct().Where(a => a != won.Asset))
            {
                picks.AddRange(Enumerable.Repeat(other, prng.Next(RewardRequiredPicks)));
            }
            for (int i = picks.Count - 1; i > 0; i--)
            {
                int j = prng.Next(i + 1);
                string swap = picks[i];
                picks[i] = picks[j];
                picks[j] = swap;
            }
            while (MaxPicks > 0 && picks.Count >= MaxPicks && picks.Any(a => a != won.Asset))
            {
                picks.Remove(picks.Last(a => a != won.Asset));
            }
            picks.Add(won.Asset);

            result.WinningAssetName = won.Asset;
            result.WinningResources = new List<Resource> { won.ToResource(bet) };
            result.TotalPicks = picks.Select(a => (object)new PickRandomResult
            {
                Asset = a,
                Reward = PossibleResults.First(p => p.Asset == a).ToResource(bet)
            }).ToList();
        }
    }

    /// <summary>
    /// A spin draws the round into the result; other resources than credits are granted here, the
    /// view pays the credits as it reveals them.
    /// </summary>
    public class PickMatchThreeBonusMachine : BonusRoundMachine<PickMatchThreeBonusConfig>
    {
        public PickMatchThreeBonusMachine(PickMatchThreeBonusConfig config) : base(config)
        {
        }

        protected override void Play(SpinResult result, double betAmount, User user, SpinOptions spinOptions, LCG prng)
        {
            Config.Draw(result, betAmount, prng);
            user.UpdateResources(result.WinningResources.Where(r => r.Name != "Credits").Select(r => r.DeepCopy()));
        }
    }
}
