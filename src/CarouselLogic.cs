using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A banner of the lobby carousel. A tap on the carousel reaches the banner shown through
/// TriggerClick, which logs the tap under StatsSource and runs the banner's action.
/// </summary>
public class CarouselLogic : MonoBehaviour
{
    /// <summary>
    /// Names the banner in the stats; the banner's object name when not set.
    /// </summary>
    public string StatsSource { get; set; }

    public void TriggerClick()
    {
        StatsManager.Instance.LogEvent("CarouselClick", new Dictionary<string, object>
        {
            { "source", StatsSource ?? gameObject.name }
        });
        OnClick();
    }

    protected virtual void OnClick()
    {
    }
}
