using System;
using System.Collections.Generic;

/// <summary>
/// Win Goal credits: from any play, or only in free spins or only in bonus games.
/// </summary>
public class WinCreditsMission : Mission
{
    public const string ConfigKey = "WinCredits";

    public enum DuringType
    {
        Any,
        FreeSpin,
        Bonus
    }

    public WinCreditsMission(Dictionary<string, object> value, Stage stage) : base(value, stage)
    {
        During = value.ContainsKey("During") ? (DuringType)Enum.Parse(typeof(DuringType), value["During"] as string) : DuringType.Any;
    }

    public DuringType During { get; private set; }
}
