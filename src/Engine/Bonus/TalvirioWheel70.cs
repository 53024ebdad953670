using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// A slice of a wheel of the chained wheels, drawn by Weight. WinType says what it does:
    /// CreditsBase pays BetMultiplier times the bet and goes on to the next wheel;
    /// CreditsMultiplier multiplies the last CreditsBase win by BetMultiplier and ends; Respin goes
    /// on to the next wheel; Bonus grants Amount of RewardType (free spins) and ends; Jackpot pays
    /// BetMultiplier times the bet and ends. The last wheel ends in any case.
    /// </summary>
    public class TalvirioWheel70PayoutConfig
    {
        public string WinType { get; set; }
        public double BetMultiplier { get; set; }
        public double Weight { get; set; } = 1;
        public string RewardType { get; set; } = "FreeSpin";
        public double Amount { get; set; }
    }

    public class TalvirioWheel70WheelConfig
    {
        public List<TalvirioWheel70PayoutConfig> Payouts { get; set; } = new List<TalvirioWheel70PayoutConfig>();
    }

    public class TalvirioWheel70Config : MachineConfig
    {
        public TalvirioWheel70Config(Stream stream) : base(stream)
        {
        }

        public List<TalvirioWheel70WheelConfig> Wheels { get; set; } = new List<TalvirioWheel70WheelConfig>();
    }

    public class TalvirioWheel70WheelResult
    {
        public int StopPosition { get; set; }
        public string WinType { get; set; }
        public List<Resource> Resources { get; set; } = new List<Resource>();
    }

    public class TalvirioWheel70Result
    {
        public List<TalvirioWheel70WheelResult> WheelResults { get; set; } = new List<TalvirioWheel70WheelResult>();
    }

    /// <summary>
    /// The chained wheels: GetResult spins them in order, wheel i giving WheelResults[i]; the
    /// view grants each wheel's resources as it shows it.
    /// </summary>
    public class TalvirioWheel70BonusMachine : BonusRoundMachine<TalvirioWheel70Config>
    {
        public TalvirioWheel70BonusMachine(TalvirioWheel70Config config) : base(config)
        {
        }

        public TalvirioWheel70Result GetResult(double betAmount, User user, SpinOptions spinOptions)
        {
            LCG prng = BonusDraw.Prng(spinOptions == null ? null : spinOptions.PRNG);
            var result = new TalvirioWheel70Result();
            double baseCredits = 0;
            for (int i = 0; i < Config.Wheels.Count; i++)
            {
                List<TalvirioWheel70PayoutConfig> payouts = Config.Wheels[i].Payouts;
                TalvirioWheel70PayoutConfig slice = BonusDraw.Pick(prng, payouts, p => p.Weight);
                var wheel = new TalvirioWheel70WheelResult { StopPosition = payouts.IndexOf(slice), WinType = slice.WinType };
                result.WheelResults.Add(wheel);
                bool goOn = false;
                switch (slice.WinType)
                {
                    case "CreditsBase":
                        baseCredits = slice.BetMultiplier * betAmount;
                        wheel.Resources.Add(new Resource { Name = User.CreditsResource, Count = baseCredits });
                        goOn = true;
                        break;
                    case "CreditsMultiplier":
                        wheel.Resources.Add(new Resource { Name = User.CreditsResource, Count = baseCredits * (slice.BetMultiplier - 1) });
                        break;
                    case "Respin":
                        goOn = true;
                        break;
                    case "Bonus":
                        wheel.Resources.Add(new Resource { Name = slice.RewardType, Count = slice.Amount });
                        break;
                    default:
                        wheel.Resources.Add(new Resource { Name = User.CreditsResource, Count = slice.BetMultiplier * betAmount });
                        break;
                }
                if (!goOn)
                {
                    break;
                }
            }
            return result;
        }
    }
}
