using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// Three wheels spun together; the view shows the first wheel's slice and the product won.
/// </summary>
public class TripleWheelGameState : WheelGameState
{
    public TripleWheelGameState()
    {
    }

    protected override MachineConfig GetConfig()
    {
        return (Machine as TripleWheelBonusMachine).Config;
    }

    protected override List<double> GetSlicePayouts(double bet)
    {
        return (Machine as TripleWheelBonusMachine).Config.Wheels[0].Select(p => p.BetMultiplier * bet).ToList();
    }
}
