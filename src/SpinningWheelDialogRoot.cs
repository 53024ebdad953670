using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the slice that the sale wheel stops on, each option with a chance of its weight over the
/// sum of the weights.
/// </summary>
public class SpinningWheelDialogRoot
{
    private readonly List<SaleConfigOption> m_options;

    public SpinningWheelDialogRoot(List<SaleConfigOption> options)
    {
        m_options = options;
    }

    public SaleConfigOption GetResult()
    {
        int total = 0;
        foreach (SaleConfigOption option in m_options)
        {
            total += option.Weight;
        }
        int roll = Random.Range(0, total);
        foreach (SaleConfigOption option in m_options)
        {
            roll -= option.Weight;
            if (roll < 0)
            {
                return option;
            }
        }
        return m_options[m_options.Count - 1];
    }
}
