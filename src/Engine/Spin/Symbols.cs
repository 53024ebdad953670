using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Engine
{
    /// <summary>
    /// A symbol of a machine, as named in its config.
    /// </summary>
    public partial class Symbol
    {
        public string Name { get; set; }

        /// <summary>
        /// "Wild", "Scatter", "Bonus" or empty for a plain symbol.
        /// </summary>
        public string Type { get; set; }

        private string artAsset;

        public string ArtAsset
        {
            get { return artAsset ?? "symbol_" + Name; }
            set { artAsset = value; }
        }

        /// <summary>
        /// The sounds of the symbol landing, played in turn as it lands on the reels of a spin.
        /// </summary>
        public List<string> HitSounds { get; set; }

        [JsonIgnore]
        public int HitCount { get; set; }

        public string AnticipationAnimation { get; set; }
        public string StickyWildReplacement { get; set; }

        public bool HasHitSounds
        {
            get { return HitSounds != null && HitSounds.Count > 0; }
        }

        /// <summary>
        /// The next hit sound of the spin.
        /// </summary>
        public string HitSound
        {
            get { return HasHitSounds ? HitSounds[HitCount++ % HitSounds.Count] : null; }
        }

        public bool IsWild()
        {
            return Type == "Wild";
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// One stop of a reel strip: a symbol and how many virtual stops it takes. A tall symbol fills
    /// TotalPieces consecutive stops, this one being piece SubPiecePosition (1-based). In JSON a
    /// stop of weight 1 may be written as the symbol's name alone.
    /// </summary>
    [JsonConverter(typeof(WeightedSymbolConverter))]
    public class WeightedSymbol
    {
        [JsonIgnore]
        public Symbol Symbol { get; set; }

        [JsonProperty("Symbol")]
        internal string SymbolName;

        public int Weight { get; set; } = 1;
        public int TotalPieces { get; set; }
        public int SubPiecePosition { get; set; }
    }

    public class WeightedSymbolConverter : JsonConverter
    {
        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(WeightedSymbol);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var stop = new WeightedSymbol();
            if (reader.TokenType == JsonToken.String)
            {
                stop.SymbolName = (string)reader.Value;
            }
            else
            {
                serializer.Populate(JObject.Load(reader).CreateReader(), stop);
            }
            return stop;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A weighted reel strip.
    /// </summary>
    public class WeightedReelLayout : List<WeightedSymbol>
    {
        public int GetTotalStops()
        {
            return this.Sum(s => s.Weight);
        }

        /// <summary>
        /// Draws a strip index, each entry weighted by its Weight.
        /// </summary>
        public int PickStop(LCG prng)
        {
            int total = GetTotalStops();
            if (total <= 0)
            {
                return prng.Next(Count);
            }
            int roll = prng.Next(total);
            for (int i = 0; i < Count; i++)
            {
                roll -= this[i].Weight;
                if (roll < 0)
                {
                    return i;
                }
            }
            return Count - 1;
        }
    }

    /// <summary>
    /// A table of items picked by weight.
    /// </summary>
    public class WeightedTable<T>
    {
        private readonly Func<T, int> weightOf;
        private readonly List<T> items;

        public WeightedTable(Func<T, int> weight, IEnumerable<T> items)
        {
            weightOf = weight;
            this.items = items.ToList();
        }

        public int Sum
        {
            get { return items.Sum(weightOf); }
        }

        /// <summary>
        /// The item under the given roll, 0 &lt;= roll &lt; Sum.
        /// </summary>
        public T Select(int roll)
        {
            foreach (T item in items)
            {
                roll -= weightOf(item);
                if (roll < 0)
                {
                    return item;
                }
            }
            return items.LastOrDefault();
        }
    }

    /// <summary>
    /// The visible symbols of one reel, top row first.
    /// </summary>
    public class ReelSymbols : List<Symbol>
    {
    }

    /// <summary>
    /// The visible window of a machine, reel by reel.
    /// </summary>
    public class MachineSymbols : List<ReelSymbols>
    {
    }

    public class ReelMask : List<bool>
    {
    }

    /// <summary>
    /// A cell flag for every visible position, reel by reel.
    /// </summary>
    public class MachineMask : List<ReelMask>
    {
    }
}
