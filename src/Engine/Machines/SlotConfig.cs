using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Engine
{
    /// <summary>
    /// The config of a reel machine, read from JSON: its symbols, weighted reel strips, paylines
    /// and payouts, timings and the settings its views read.
    /// </summary>
    public partial class SlotConfig : MachineConfig
    {
        public SlotConfig(Stream stream) : base(stream)
        {
            Resolve();
        }

        public SlotConfig(byte[] bytes) : this(new MemoryStream(bytes))
        {
        }

        public List<Symbol> Symbols { get; set; } = new List<Symbol>();

        /// <summary>
        /// The reel strips, one per reel.
        /// </summary>
        public List<WeightedReelLayout> Layout { get; set; } = new List<WeightedReelLayout>();

        [JsonProperty("Paylines")]
        private List<List<int>> paylineRows = new List<List<int>>();

        [JsonIgnore]
        public List<Payline> Paylines { get; private set; }

        public List<Payout> Payouts { get; set; } = new List<Payout>();

        public int VisibleSymbolsPerReel { get; set; } = 3;

        public int ReelCount
        {
            get { return Layout.Count; }
        }

        /// <summary>
        /// Pay every way across adjacent reels instead of paylines.
        /// </summary>
        public bool WaysPay { get; set; }

        public bool HiddenReels { get; set; }
        public TrailConfig Trail { get; set; }

        public bool AutoSpinInTransition { get; set; }

        public double BigWinThreshold { get; set; } = 10;
        public double MegaWinThreshold { get; set; } = 25;
        public double UltraWinThreshold { get; set; } = 50;

        public int MachineVariants { get; set; }
        public string ReelStartPositions { get; set; }
        public string MachineUIType { get; set; }
        public bool ClassicSlotsLayout { get; set; }
        public double CreditRollupExponent { get; set; }
        public bool HasCustomInfoDialog { get; set; }
        public double HelpDialogMultiplier { get; set; }
        public int ModulusAlignedSwaps { get; set; }
        public bool AnticipationSpinDisabled { get; set; }
        public bool DisableExpDoobers { get; set; }
        public bool DisableDimming { get; set; }
        public bool Managed { get; set; }
        public string MachineType { get; set; }
        public float SpinningSpeed { get; set; }
        public string FreespinTransition { get; set; }
        public float AnticipationSpinningSpeed { get; set; }
        public float AnticiationSpinTimeBetweenEachStop { get; set; }
        public bool StopMusicBeforeFinalReel { get; set; }
        public bool GrantMachineXP { get; set; }
        public float BigWinDurationOverride { get; set; }
        public float MegaWinDurationOverride { get; set; }
        public float UltraWinDurationOverride { get; set; }

        /// <summary>
        /// Visible rows per reel, comma separated, where the reels differ.
        /// </summary>
        public string IndividualReelHeights { get; set; }

        public string StickyPattern { get; set; }

        /// <summary>
        /// A wild landed fills its reel: every row of that reel pays as the wild.
        /// </summary>
        public bool ExpandingWilds { get; set; }
        public string StickyClearPattern { get; set; }
        public bool StickyWinningReset { get; set; }
        public bool ShowRespinCounter { get; set; }
        public string SymbolCallout { get; set; }
        public float SymbolCalloutDelay { get; set; }
        public List<LockedReelsConfig> LockedReelsConfigs { get; set; }
        public List<MachineProgressionConfig> MachineProgressionConfigs { get; set; }
        public List<RacingConfig> RacingConfigs { get; set; }

        public List<PaytableEntry> PaytableLayout { get; set; }
        public List<List<float>> PaylineColorValues { get; set; }
        public List<WinMessageConfig> WinMessages { get; set; }
        public List<WinSound> WinSounds { get; set; }
        public List<SuperSymbol> SuperSymbols { get; set; } = new List<SuperSymbol>();
        public List<MysterySymbolConfig> MysterySymbolConfigs { get; set; }
        public List<FlushVFXConfig> FlushVFXConfigs { get; set; }
        public List<ScalingProgressive> ScalingProgressives { get; set; } = new List<ScalingProgressive>();

        /// <summary>
        /// The multipliers a wild may carry, drawn by Weight for each wild landed.
        /// </summary>
        public List<BonusPrize> WildMultipliers { get; set; }

        /// <summary>
        /// Weighted symbols drawn by the display mechanics, one table per mechanic.
        /// </summary>
        public List<WeightedReelLayout> MechanicWeights { get; set; } = new List<WeightedReelLayout>();

        /// <summary>
        /// Per upgradeable symbol, its pay multiplier at each level.
        /// </summary>
        public Dictionary<string, List<double>> SymbolLevels { get; set; }
        public List<int> SymbolUpgradeCosts { get; set; }

        /// <summary>
        /// The seeds of the scripted first spins, per experiment variant.
        /// </summary>
        public SeedConfigVariants SeedConfigVariants { get; set; } = new SeedConfigVariants();

        [JsonIgnore]
        public List<uint> SeedConfig
        {
            get { return SeedConfigVariants.Seeds; }
        }

        /// <summary>
        /// The bets of the machine, when they replace the game's.
        /// </summary>
        [JsonIgnore]
        public List<Bet> Bets { get; private set; }

        public void OverrideBets(List<Bet> betsInOrder)
        {
            if (betsInOrder != null && betsInOrder.Count > 0)
            {
                Bets = betsInOrder;
            }
        }

        /// <summary>
        /// The sound of the first WinSounds tier whose [MinWin, MaxWin) holds win / bet, or null.
        /// </summary>
        public string GetWinSound(double win, double bet)
        {
            WinSound tier = WinSounds == null || bet <= 0 ? null : WinSounds.FirstOrDefault(w => win / bet >= w.MinWin && win / bet < w.MaxWin);
            return tier == null ? null : tier.SoundName;
        }

        public bool IsManaged()
        {
            return Managed;
        }

        /// <summary>
        /// Starts every symbol's hit sounds again from the first, for the next spin.
        /// </summary>
        public void ResetSymbolHitCounts()
        {
            foreach (Symbol symbol in Symbols)
            {
                symbol.HitCount = 0;
            }
        }

        public Symbol GetSymbol(string name)
        {
            return Symbols.FirstOrDefault(s => s.Name == name);
        }

        /// <summary>
        /// Joins the names read from JSON to the symbols and builds the paylines.
        /// </summary>
        protected void Resolve()
        {
            var symbols = Symbols.ToDictionary(s => s.Name);
            foreach (WeightedSymbol stop in Layout.Concat(MechanicWeights).SelectMany(r => r))
            {
                stop.Symbol = symbols[stop.SymbolName];
            }
            foreach (Payout payout in Payouts)
            {
                payout.Resolve(symbols);
            }
            foreach (PaytableEntry entry in PaytableLayout ?? new List<PaytableEntry>())
            {
                entry.Symbol = entry.SymbolName == null ? null : symbols[entry.SymbolName];
            }
            foreach (SuperSymbol superSymbol in SuperSymbols)
            {
                superSymbol.Resolve(symbols);
            }
            Paylines = paylineRows.Select((rows, i) => new Payline(i, rows, VisibleSymbolsPerReel)).ToList();
        }
    }

    /// <summary>
    /// The seeds of scripted spins; Variants, when given, replace Seeds for an experiment variant.
    /// </summary>
    public class SeedConfigVariants
    {
        public List<uint> Seeds { get; set; } = new List<uint>();
        public List<List<uint>> Variants { get; set; }

        public void SetVariant(int variant)
        {
            if (Variants != null && variant >= 0 && variant < Variants.Count)
            {
                Seeds = Variants[variant];
            }
        }
    }

    /// <summary>
    /// A config of one line: the middle row, unless the config names its line.
    /// </summary>
    public class SingleLineSlotConfig : SlotConfig
    {
        public SingleLineSlotConfig(Stream stream) : base(stream)
        {
            if (Paylines.Count == 0)
            {
                Paylines.Add(new Payline(0, Enumerable.Repeat(VisibleSymbolsPerReel / 2, ReelCount).ToList(), VisibleSymbolsPerReel));
            }
        }

        public bool AllowDuplicateResultsForLosses { get; set; }
        public string SymbolBG { get; set; }
    }
}
