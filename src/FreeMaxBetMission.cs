using System.Collections.Generic;

/// <summary>
/// Spins at the mission's bet that cost nothing: win Goal credits within the spin limit. No
/// extension is offered when it fails.
/// </summary>
public class FreeMaxBetMission : Mission
{
    public const string ConfigKey = "FreeMaxBet";

    public FreeMaxBetMission(Dictionary<string, object> value, Stage stage) : base(value, stage)
    {
    }
}
