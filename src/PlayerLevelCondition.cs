public class PlayerLevelCondition : Condition
{
    public PlayerLevelCondition(int minLevel, int maxLevel)
    {
        this.MinLevel = minLevel;
        this.MaxLevel = maxLevel;

        // handle negative numbers for max level
        if (MaxLevel < 1)
        {
            this.MaxLevel = 9999999; // a few more orders of magnitude than any level actually is
        }
    }

    public int MinLevel { get; private set; }
    public int MaxLevel { get; private set; }

    public override bool IsValid()
    {
        int level = UserManager.Instance.User.Level.LevelNum;

        return (this.MinLevel <= level && level <= this.MaxLevel);
    }
    public const string ConfigKey = "PlayerLevel";
}
