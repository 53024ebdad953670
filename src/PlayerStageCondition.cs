public class PlayerStageCondition : Condition
{
    public PlayerStageCondition(int minStage, int maxStage)
    {
        this.MinStage = minStage;
        this.MaxStage = maxStage;

        // handle negative numbers for max stage
        if (MaxStage < 1)
        {
            this.MaxStage = 9999999; // a few more orders of magnitude than any stage actually is
        }
    }

    public int MinStage { get; private set; }
    public int MaxStage { get; private set; }

    public override bool IsValid()
    {
        var stage = StageManager.Instance.GetActiveStage();
        // No active stage counts as stage 0, which fails any minimum of 1 or more.
        int stageId = stage != null ? stage.ID : 0;

        return (this.MinStage <= stageId && stageId <= this.MaxStage);
    }
    public const string ConfigKey = "PlayerStage";
}
