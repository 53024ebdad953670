using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Engine
{
    /// <summary>
    /// A pay rule of a machine: Count of the symbols named in Symbols pay Amount. Credits are paid
    /// as Amount times the bet, other rewards (FreeSpin, Bonus...) as Amount of the resource named
    /// by RewardType.
    /// </summary>
    [JsonConverter(typeof(PayoutConverter))]
    public class Payout
    {
        public Payout()
        {
            Type = "Line";
            RewardType = "Credits";
            SymbolNames = new List<string>();
        }

        public string Type { get; set; }

        private string key;

        public string Key
        {
            get { return key ?? Type + ":" + string.Join(",", SymbolNames) + ":" + Count; }
            set { key = value; }
        }

        [JsonProperty("Symbols")]
        public List<string> SymbolNames { get; set; }

        public int Count { get; set; }
        public double Amount { get; set; }
        public string RewardType { get; set; }

        /// <summary>
        /// Paid as Amount credits, whatever the bet.
        /// </summary>
        public bool FixedPayout { get; set; }

        public bool StaticPayout { get; set; }

        [JsonIgnore]
        public List<Symbol> Symbols { get; set; }

        public Symbol Symbol
        {
            get { return Symbols != null && Symbols.Count > 0 ? Symbols[0] : null; }
        }

        public bool IsCredits
        {
            get { return RewardType == "Credits"; }
        }

        public bool IsFreeSpin
        {
            get { return RewardType == "FreeSpin"; }
        }

        public bool IsBonus
        {
            get { return RewardType == "Bonus"; }
        }

        public List<Symbol> GetMatchingSymbols()
        {
            return Symbols ?? new List<Symbol>();
        }

        /// <summary>
        /// The symbol wanted at the given position of a line, or null for any of GetMatchingSymbols.
        /// </summary>
        public virtual Symbol SymbolAt(int position)
        {
            return position < Symbols.Count ? Symbols[position] : Symbols[0];
        }

        public Resource GetScaledPayout(double bet, User user, double multiplier = 1, SpinOptions options = null)
        {
            double count = IsCredits
                ? CalculatedScaledPayout(Amount, bet, user, multiplier, StaticPayout || FixedPayout)
                : Amount;
            return new Resource { Name = RewardType, Count = count };
        }

        public static double CalculatedScaledPayout(double amount, double bet, User user, double multiplier, bool isStatic)
        {
            return isStatic ? amount : amount * bet * multiplier;
        }

        public override string ToString()
        {
            return Key;
        }

        internal void Resolve(Dictionary<string, Symbol> symbols)
        {
            Symbols = SymbolNames.Select(n => symbols[n]).ToList();
        }
    }

    /// <summary>
    /// Pays when the first Count reels of a line, from the left, hold the payout's symbols (wilds
    /// substituting). With one symbol named, every one of those reels wants it.
    /// </summary>
    public class OrderedLinePayout : Payout
    {
    }

    /// <summary>
    /// Pays when the payout's symbols appear anywhere on a line, in any order.
    /// </summary>
    public class UnorderedLinePayout : Payout
    {
    }

    /// <summary>
    /// Pays when the first Count reels of a line each hold any symbol of the set (e.g. any bar).
    /// </summary>
    public class SetLinePayout : Payout
    {
        public override Symbol SymbolAt(int position)
        {
            return null;
        }
    }

    /// <summary>
    /// Pays when Count or more of its symbol are visible anywhere; the highest count reached pays.
    /// </summary>
    public class ScatterPayout : Payout
    {
    }

    /// <summary>
    /// A scatter payout that pays alongside the other scatter payouts of its symbol.
    /// </summary>
    public class ConcurrentScatterPayout : ScatterPayout
    {
    }

    /// <summary>
    /// Reads a payout by its "Type": Line (or OrderedLine), UnorderedLine, SetLine, Scatter,
    /// ConcurrentScatter.
    /// </summary>
    public class PayoutConverter : JsonConverter
    {
        private static readonly Dictionary<string, Type> Kinds = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "Line", typeof(OrderedLinePayout) },
            { "OrderedLine", typeof(OrderedLinePayout) },
            { "UnorderedLine", typeof(UnorderedLinePayout) },
            { "SetLine", typeof(SetLinePayout) },
            { "Scatter", typeof(ScatterPayout) },
            { "ConcurrentScatter", typeof(ConcurrentScatterPayout) },
        };

        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Payout).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject json = JObject.Load(reader);
            Type kind;
            if (!Kinds.TryGetValue((string)json["Type"] ?? "Line", out kind))
            {
                throw new JsonSerializationException("Unknown payout type " + json["Type"]);
            }
            var payout = (Payout)Activator.CreateInstance(kind);
            serializer.Populate(json.CreateReader(), payout);
            return payout;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A line across the reels: the visible row it takes on each reel.
    /// </summary>
    public class Payline
    {
        public Payline(int index, IList<int> rows, int visibleSymbolsPerReel)
        {
            Index = index;
            Rows = rows.ToList();
            Mask = new MachineMask();
            foreach (int row in Rows)
            {
                var reel = new ReelMask();
                for (int i = 0; i < visibleSymbolsPerReel; i++)
                {
                    reel.Add(i == row);
                }
                Mask.Add(reel);
            }
        }

        public int Index { get; private set; }
        public List<int> Rows { get; private set; }
        public MachineMask Mask { get; private set; }

        /// <summary>
        /// Cells out of play (true), where a machine has any.
        /// </summary>
        public MachineMask DisabledMask { get; set; }
    }

    /// <summary>
    /// A row of the help dialog's pay table: a "Seperator", a text and image, or a symbol's pays.
    /// </summary>
    public class PaytableEntry
    {
        public string Type { get; set; }
        public string Text { get; set; }
        public string Image { get; set; }

        [JsonProperty("Symbol")]
        internal string SymbolName;

        [JsonIgnore]
        public Symbol Symbol { get; set; }

        public string Experiment { get; set; }
        public int Variant { get; set; }
    }
}
