using System.Collections.Generic;
using Engine;

/// <summary>
/// The mega wheel: a wheel bonus whose slices may hold jackpots.
/// </summary>
public class MegaWheelGameState : WheelGameState
{
    public MegaWheelGameState()
    {
    }

    protected override MachineConfig GetConfig()
    {
        return (Machine as MegaWheelBonusMachine).Config;
    }

    protected override List<double> GetSlicePayouts(double bet)
    {
        return (Machine as MegaWheelBonusMachine).GetSlicePayouts(bet);
    }
}
