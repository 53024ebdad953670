using System.Collections.Generic;

namespace Engine
{
    /// <summary>
    /// A named mastery progression: its settings in order, each a named level with win thresholds.
    /// </summary>
    public class MachineMastery
    {
        public string Name { get; set; }
        public List<MachineMasteryLevelSettings> MasterySettings { get; set; }
    }

    public class MachineMasteryLevelSettings
    {
        public string LevelName { get; set; }
        public List<double> Thresholds { get; set; }
    }

    /// <summary>
    /// Where the player stands in a machine's mastery: the setting reached, how many of its
    /// thresholds are met, and the setting after it.
    /// </summary>
    public class MachineMasteryLevel
    {
        public string Name { get; set; }
        public int Level { get; set; }
        public List<double> Thresholds { get; set; }
        public MachineMasteryLevelSettings NextLevel { get; set; }
    }
}
