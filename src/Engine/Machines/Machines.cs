using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// A machine of one line. Its buckets are the results it can give: each line payout, and a
    /// loss.
    /// </summary>
    public class SingleLineSlotMachine : SlotMachine
    {
        public class PayoutBucket
        {
            /// <summary>
            /// The win of the bucket, null for a loss.
            /// </summary>
            public Winning Payout { get; set; }
        }

        public SingleLineSlotMachine(SingleLineSlotConfig config) : this(config, null)
        {
        }

        public SingleLineSlotMachine(SingleLineSlotConfig config, List<ISlotFeatureParams> featureParams)
            : base(config, null, featureParams)
        {
            Buckets = config.Payouts.Where(p => !(p is ScatterPayout))
                .Select(p => new PayoutBucket { Payout = new WinningLine { Payout = p, Payline = config.Paylines[0] } })
                .ToList();
            Buckets.Add(new PayoutBucket());
        }

        public List<PayoutBucket> Buckets { get; private set; }
    }

    /// <summary>
    /// A ways-pay machine.
    /// </summary>
    public class HybridIndependentReelMachine : SlotMachine
    {
        public HybridIndependentReelMachine(SlotConfig config, List<ISlotFeature> slotFeatures, List<ISlotFeatureParams> featureParams)
            : base(config, slotFeatures, featureParams)
        {
        }
    }

    /// <summary>
    /// A ways-pay machine whose reels are hidden behind the config's strips (HiddenReels).
    /// </summary>
    public class HybridIndependentReelBonusMachine : HybridIndependentReelMachine
    {
        public HybridIndependentReelBonusMachine(SlotConfig config, List<ISlotFeature> slotFeatures, List<ISlotFeatureParams> featureParams)
            : base(config, slotFeatures, featureParams)
        {
        }
    }

    /// <summary>
    /// A machine with a trail: each trail symbol landed moves TrailPosition a step; past the
    /// trail's end it starts again. The position is kept with the user, per machine.
    /// </summary>
    public class PersistentStateMachine : SlotMachine
    {
        public PersistentStateMachine(SlotConfig config, List<ISlotFeature> slotFeatures, List<ISlotFeatureParams> featureParams)
            : base(config, slotFeatures, featureParams)
        {
        }

        public TrailConfig Trail
        {
            get { return Config.Trail; }
        }

        public int TrailPosition { get; private set; }

        public override Spin Spin(double betAmount, User user, SpinOptions spinOptions)
        {
            Spin spin = base.Spin(betAmount, user, spinOptions);
            string key = Config.Name + "_TrailPosition";
            int position = (int)user.GetResource(key).Count;
            if (position >= Trail.NumItems)
            {
                position = 0;
            }
            position += spin.Result.MachineSymbols.Sum(reel => reel.Count(s => s.Name == Trail.SymbolName));
            TrailPosition = System.Math.Min(position, Trail.NumItems);
            user.SetResource(key, TrailPosition);
            return spin;
        }
    }

    /// <summary>
    /// The config of a machine that takes one of its bet resource a play and pays nothing itself
    /// (the player's choice grants the resource of another machine).
    /// </summary>
    public class ConsumeOneConfig : MachineConfig
    {
        public ConsumeOneConfig(Stream stream) : base(stream)
        {
        }
    }

    /// <summary>
    /// A select-one round: a spin takes one of its bet resource; the view makes the pick.
    /// </summary>
    public class ConsumeOneResourceMachine : BonusRoundMachine<ConsumeOneConfig>
    {
        public ConsumeOneResourceMachine(ConsumeOneConfig config) : base(config)
        {
        }

        public override bool ShouldAutoSpinInTransition()
        {
            return false;
        }
    }
}
