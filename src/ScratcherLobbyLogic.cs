/*
 * On lobby start, lets the event manager check for free grants. It then shows the scratcher button
 * only while an event is active, wiring it to open the event dialog and log the click.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScratcherLobbyLogic : MonoBehaviour
{
    public tk2dUIItem ScratcherButton;

    private void Start()
    {
        ScratcherEventManager.Instance.CheckForFreeGrants();
        ScratcherEvent activeEvent = ScratcherEventManager.Instance.ActiveEvent;
        if (activeEvent != null)
        {
            ScratcherButton.gameObject.SetActive(true);
            ScratcherButton.OnClick += delegate
            {
                ScratcherEventManager.Instance.OpenEventDialog();
                StatsManager.Instance.LogEvent("scratcherLobbyClick", new Dictionary<string, object>(), firebase: false, 0L);
            };

            DateTime? date = UserManager.Instance.User.GetDate("ScratcherEventDialogCooldown_" + activeEvent.Key);
            // The intro dialog opens by itself when no cooldown date is stored for this event, or
            // when at least one day has passed since that date.
            if (!date.HasValue || Util.DaysSinceDate(date.Value) >= 1)
            {
                ScratcherEventManager.Instance.OpenIntroDialog();
            }
        }
        else
        {
            ScratcherButton.gameObject.SetActive(false);
        }
    }
}
