/// <summary>
/// Empty states that mark a finished or a failed load; AttemptLoadAdState enters the failed one.
/// </summary>
public class LoadCompletedAdState : BaseState
{
  public LoadCompletedAdState()
  {
  }
}

public class LoadFailedAdState : BaseState
{
  public LoadFailedAdState()
  {
  }
}
