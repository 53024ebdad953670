namespace Engine
{
    /// <summary>
    /// A row of the level table: the experience that reaches it and what it grants and sets.
    /// </summary>
    public class Level
    {
        public int LevelNum { get; set; }
        public double RequiredExp { get; set; }
        public double CreditGrant { get; set; }
        public string ResourceGrant { get; set; }
        public double ResourceGrantAmount { get; set; }
        public double DailyBonus { get; set; }
        public double ExpSpinMultiplier { get; set; } = 1;
        public double WinPointsOnCollect { get; set; }
        public double LowBalanceThreshold0 { get; set; }
        public string DialogType { get; set; }

        public override string ToString()
        {
            return LevelNum.ToString();
        }
    }

    /// <summary>
    /// A level and how far the experience has gone towards the next one (0 to 1).
    /// </summary>
    public class LevelWithPercentage
    {
        public Level Level { get; set; }
        public float Percent { get; set; }
    }

    /// <summary>
    /// A level of a machine: the experience each rarity of machine needs for it.
    /// </summary>
    public class MachineLevel
    {
        public int Level { get; set; }
        public double[] RequiredXP { get; set; }
    }

    public class MachineLevelUp
    {
    }
}
