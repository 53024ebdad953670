using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Engine
{
    /// <summary>
    /// The game's tables, read as JSON from the "Game" resource (or a newer copy on disk): levels,
    /// machine levels, VIP points by level, the managed game settings, progressive jackpots,
    /// tournaments, the lobby wheel and achievements. Tables that experiments vary come as variants.
    /// </summary>
    public class GameConfig
    {
        public const int CONFIG_FILE_VERSION_CORRUPTED = -2;
        public static string GAME_CONFIG_LOADED_FROM;
        public static int GAME_CONFIG_VERSION;

        private static GameConfig instance;

        public static GameConfig Instance
        {
            get { return instance ?? (instance = new GameConfig()); }
        }

        public int Version { get; set; }
        public ConfigVariants<List<Level>> LevelVariants { get; set; } = new ConfigVariants<List<Level>>();
        public List<MachineLevel> MachineLevels { get; set; } = new List<MachineLevel>();
        public List<VIPPointsConfig> VIPPoints { get; set; } = new List<VIPPointsConfig>();
        public ConfigVariants<ManagedGameConfig> ManagedGameConfigVariants { get; set; } = new ConfigVariants<ManagedGameConfig>();
        public List<ProgressiveJackpotConfig> ProgressiveJackpotConfigs { get; set; } = new List<ProgressiveJackpotConfig>();
        public List<TournamentConfig> TournamentConfigs { get; set; } = new List<TournamentConfig>();
        public List<Resource> WheelRewards { get; set; } = new List<Resource>();
        public ConfigVariants<List<double>> WheelRewardPayoutVariants { get; set; } = new ConfigVariants<List<double>>();
        public ConfigVariants<List<Achievement>> AchievementVariants { get; set; } = new ConfigVariants<List<Achievement>>();
        public ConfigVariants<List<AchievementGroupReward>> AchievementGroupRewardVariants { get; set; } = new ConfigVariants<List<AchievementGroupReward>>();
        public int MaxFtueSeedsSpins { get; set; } = 15;
        public double MaxFtueSeedsCredits { get; set; }

        /// <summary>
        /// Experiment variants the remote config hands over, by experiment name.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, int> ExperimentValues { get; private set; } = new Dictionary<string, int>();

        [JsonIgnore]
        public List<Level> Levels
        {
            get { return LevelVariants.Current ?? new List<Level>(); }
        }

        [JsonIgnore]
        public ManagedGameConfig ManagedGameConfig
        {
            get { return ManagedGameConfigVariants.Current ?? new ManagedGameConfig(); }
        }

        [JsonIgnore]
        public List<double> WheelRewardPayouts
        {
            get { return WheelRewardPayoutVariants.Current; }
        }

        /// <summary>
        /// Replaces every table with those of the JSON in the stream.
        /// </summary>
        public void LoadConfig(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 1024, true))
            {
                GameConfig loaded = JsonConvert.DeserializeObject<GameConfig>(reader.ReadToEnd(), new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                foreach (var property in typeof(GameConfig).GetProperties().Where(p => p.CanWrite && p.GetSetMethod() != null))
                {
                    property.SetValue(this, property.GetValue(loaded));
                }
            }
        }

        /// <summary>
        /// The "Version" of a config stream: -1 without one, CONFIG_FILE_VERSION_CORRUPTED when the
        /// stream is not JSON. The stream is left at its start.
        /// </summary>
        public static int FindVersionNumber(Stream stream)
        {
            return ConfigFile.Find(stream, CONFIG_FILE_VERSION_CORRUPTED);
        }

        public void SetLevelVariant(int variant)
        {
            LevelVariants.SetVariant(variant);
        }

        public void SetExperimentValues(Dictionary<string, int> values)
        {
            ExperimentValues = new Dictionary<string, int>(values);
        }

        public Level HighestLevel()
        {
            return Levels.OrderBy(l => l.LevelNum).LastOrDefault();
        }

        /// <summary>
        /// The highest level whose required experience is reached (the first level below that), and
        /// the share of the way to the next one.
        /// </summary>
        public LevelWithPercentage CalculateLevelForExp(double exp)
        {
            List<Level> levels = Levels.OrderBy(l => l.RequiredExp).ToList();
            if (levels.Count == 0)
            {
                return new LevelWithPercentage { Level = new Level { LevelNum = 1 }, Percent = 0 };
            }
            int index = Math.Max(0, levels.FindLastIndex(l => l.RequiredExp <= exp));
            Level current = levels[index];
            float percent = 1;
            if (index + 1 < levels.Count)
            {
                double span = levels[index + 1].RequiredExp - current.RequiredExp;
                percent = span > 0 ? (float)Math.Min(1, Math.Max(0, (exp - current.RequiredExp) / span)) : 0;
            }
            return new LevelWithPercentage { Level = current, Percent = percent };
        }

        /// <summary>
        /// The machine level reached with this experience, for a machine of the given rarity
        /// (1-based column of RequiredXP).
        /// </summary>
        public MachineLevel GetMachineLevelForXP(double xp, int rarity)
        {
            int column = Math.Max(0, rarity - 1);
            MachineLevel reached = MachineLevels.FirstOrDefault();
            foreach (MachineLevel level in MachineLevels.OrderBy(l => l.Level))
            {
                if (column < level.RequiredXP.Length && level.RequiredXP[column] <= xp)
                {
                    reached = level;
                }
            }
            return reached;
        }

        public ProgressiveJackpotConfig GetProgressiveConfigForMachine(string machineName)
        {
            return ProgressiveJackpotConfigs.FirstOrDefault(c => c.Machine == machineName);
        }

        public bool HasProgressiveConfigForMachine(string machineName)
        {
            return GetProgressiveConfigForMachine(machineName) != null;
        }

        public TournamentConfig GetTournamentConfigForMachine(string machineName)
        {
            return TournamentConfigs.FirstOrDefault(c => c.MachineName == machineName);
        }

        public bool HasTournamentConfigForMachine(string machineName)
        {
            return GetTournamentConfigForMachine(machineName) != null;
        }

        public bool DefaultMinBet()
        {
            return ManagedGameConfig.DefaultMinBet;
        }

        /// <summary>
        /// How far the player's credits are below the level's low balance threshold, 0 to 1.
        /// </summary>
        public double CalculateLuck(User user)
        {
            double threshold = user.Level.LowBalanceThreshold0;
            if (threshold <= 0 || user.Credits >= threshold)
            {
                return 0;
            }
            return 1 - Math.Max(0, user.Credits) / threshold;
        }
    }

    /// <summary>
    /// Settings of the managed economy and of the game's screens.
    /// </summary>
    public class ManagedGameConfig
    {
        public int ConfigVersion { get; set; }
        public string DailyBonusType { get; set; }
        public string MachineUIType { get; set; }
        public bool ShowDiamondTooltip { get; set; } = true;
        public bool DefaultMinBet { get; set; }
        public double CreditRollupExponent { get; set; }
        public int DailyChallengeRequiredNum { get; set; }
        public double DailyChallengePrize { get; set; }
        /// <summary>
        /// Negative where the config sets none: the survey then pays its own default.
        /// </summary>
        public double NPSSurveyReward { get; set; } = -1;
        public double ManagedGraceDays { get; set; }
        public double ManagedUpperBandDailyBump { get; set; }
        public double ManagedUpperBandDailyBumpTime { get; set; }
    }

    /// <summary>
    /// The share of a machine tournament's reward pool that each place wins.
    /// </summary>
    public class TournamentConfig
    {
        public string MachineName { get; set; }
        public double PercentRewardFirstPlace { get; set; }
        public double PercentRewardSecondPlace { get; set; }
        public double PercentRewardThirdPlace { get; set; }
        public double PercentRewardTopTwenty { get; set; }
        public double PercentRewardTopFifty { get; set; }

        /// <summary>
        /// The share for a zero-based place: 1st, 2nd, 3rd, 4th-20th, 21st-50th, then nothing.
        /// </summary>
        public double GetRewardShare(int place)
        {
            if (place < 0) return 0;
            if (place == 0) return PercentRewardFirstPlace;
            if (place == 1) return PercentRewardSecondPlace;
            if (place == 2) return PercentRewardThirdPlace;
            if (place < 20) return PercentRewardTopTwenty;
            if (place < 50) return PercentRewardTopFifty;
            return 0;
        }

        /// <summary>
        /// The medal of a zero-based place, in the same bands: gold, silver, red, yellow, blue, or
        /// none (-1).
        /// </summary>
        public static int MedalIndex(int place)
        {
            if (place < 0 || place >= 50) return -1;
            return place < 3 ? place : place < 20 ? 3 : 4;
        }
    }

    internal static class ConfigFile
    {
        /// <summary>
        /// Reads "Version" from the JSON object in the stream and rewinds it.
        /// </summary>
        public static int Find(Stream stream, int corrupted)
        {
            try
            {
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
                using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 1024, true))
                {
                    JToken version = JObject.Parse(reader.ReadToEnd())["Version"];
                    return version == null ? -1 : version.Value<int>();
                }
            }
            catch (Exception)
            {
                return corrupted;
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
            }
        }
    }
}

namespace Engine.Config
{
    public class VIPPointsConfig
    {
        public int Level { get; set; }
        public double Points { get; set; }
    }

    public class Achievement
    {
    }

    public class AchievementGroupReward
    {
    }

    /// <summary>
    /// A bet ladder: the machines it serves ("Default", "AllMachines" or machine names), and the
    /// experiment variant that selects it.
    /// </summary>
    public class MachineBet
    {
        public List<string> Names { get; set; }
        public string ExperimentName { get; set; }
        public int ExperimentVariant { get; set; }
        public List<Bet> Bets { get; set; }
    }
}
