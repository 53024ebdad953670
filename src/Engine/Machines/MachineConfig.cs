using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Engine
{
    /// <summary>
    /// The config of any machine, read from JSON. Its "Type" names the kind of a bonus machine's
    /// config (e.g. "PickRandom" for PickRandomConfig); a slot machine's config has none.
    /// </summary>
    public abstract class MachineConfig
    {
        public const string MACHINE_TYPE_FREE_SPIN = "FreeSpin";
        public const string MACHINE_TYPE_BONUS = "Bonus";

        protected MachineConfig()
        {
            BetResource = "Credits";
        }

        /// <summary>
        /// Fills the config from the JSON in the stream.
        /// </summary>
        protected MachineConfig(Stream stream) : this()
        {
            using (var reader = new StreamReader(stream))
            {
                JsonConvert.PopulateObject(reader.ReadToEnd(), this);
            }
        }

        public string Name { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// FreeSpin, Bonus, or empty for a base machine.
        /// </summary>
        public string MachineCategory { get; set; }

        /// <summary>
        /// The resource a spin costs: Credits, or e.g. FreeSpin for a free-spin machine.
        /// </summary>
        public string BetResource { get; set; }

        /// <summary>
        /// How much of the bet resource the player gets on choosing this machine.
        /// </summary>
        public double SelectedResourceCount { get; set; }

        public float SpinTimeBeforeFirstStop { get; set; }
        public float SpinTimeBetweenEachStop { get; set; }

        /// <summary>
        /// The config's "Type", or null. Leaves the stream read.
        /// </summary>
        public static string PeekType(Stream stream)
        {
            var reader = new StreamReader(stream);
            return (string)JObject.Parse(reader.ReadToEnd())["Type"];
        }

        /// <summary>
        /// Builds the bonus config named by type: the Engine (or Collapsing) class type + "Config",
        /// through its constructor from a stream. Null for an unknown type.
        /// </summary>
        public static MachineConfig CreateBonusConfigBasedOnType(string type, Stream stream)
        {
            Type configType = typeof(MachineConfig).Assembly.GetType("Engine." + type + "Config") ?? typeof(MachineConfig).Assembly.GetType("Collapsing." + type + "Config");
            if (configType == null || !typeof(MachineConfig).IsAssignableFrom(configType))
            {
                return null;
            }
            return (MachineConfig)Activator.CreateInstance(configType, stream);
        }
    }
}
