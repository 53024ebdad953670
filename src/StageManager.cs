using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// Lazily created singleton holding the campaign's stages. The active stage is the first one not
/// completed; a stage's completion is a user flag.
/// </summary>
public class StageManager
{
    private static StageManager instance;

    public static StageManager Instance
    {
        get { return instance ?? (instance = new StageManager()); }
    }

    public StageManager()
    {
        Stages = new List<Stage>();
    }

    public List<Stage> Stages { get; private set; }

    public void SetStages(List<Stage> stages)
    {
        Stages = stages;
    }

    public Stage GetActiveStage()
    {
        return Stages.FirstOrDefault(s => !IsCompleted(s));
    }

    /// <summary>
    /// The completed stage with the highest ID; null before any.
    /// </summary>
    public Stage LastCompletedStage
    {
        get { return Stages.LastOrDefault(IsCompleted); }
    }

    /// <summary>
    /// Completed, Active for the first stage not completed, Locked for those after it, Unknown for a
    /// stage not in the campaign.
    /// </summary>
    public Stage.StageState GetCurrentState(Stage stage)
    {
        if (stage == null || !Stages.Contains(stage))
        {
            return Stage.StageState.Unknown;
        }
        if (IsCompleted(stage))
        {
            return Stage.StageState.Completed;
        }
        return stage == GetActiveStage() ? Stage.StageState.Active : Stage.StageState.Locked;
    }

    /// <summary>
    /// Marks the stage done and grants its rewards, unless skipped (a skip grants nothing).
    /// </summary>
    public void CompleteStage(Stage stage, bool skipped)
    {
        User user = UserManager.Instance.User;
        if (IsCompleted(stage))
        {
            return;
        }
        user.SetFlag(FlagName(stage));
        if (!skipped)
        {
            user.UpdateResources(stage.Rewards);
        }
        StatsManager.Instance.LogEvent("stageComplete", new Dictionary<string, object> { { "stage", stage.ID }, { "skipped", skipped } });
        UserManager.Instance.Save(true);
    }

    /// <summary>
    /// Completes every stage before the given one, with their rewards only if grantRewards.
    /// </summary>
    public void SkipToStage(int stageID, bool grantRewards)
    {
        foreach (Stage stage in Stages.Where(s => s.ID < stageID))
        {
            CompleteStage(stage, !grantRewards);
        }
    }

    private bool IsCompleted(Stage stage)
    {
        return UserManager.Instance.User.HasFlag(FlagName(stage));
    }

    private static string FlagName(Stage stage)
    {
        return "StageCompleted_" + stage.ID;
    }
}
