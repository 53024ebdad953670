/*
 * Wraps one local device notification sent through ELANManager. NotifID holds the ID returned by
 * the last SendNotification, or -1 when none is held. Fire and Cancel cancel by that ID when it is
 * set and fall back to ForcedID otherwise.
 */
using System;
using Engine;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Notif
{
    public Notif() 
    {
        NotifID = -1;
    }

    public DateTime CreationTime { get; set; }
    public DateTime TargetTime { get; set; }
    public string Title { get; set; }
    public string Subtitle { get; set; }
    public string TitleAndSub { get; set; }
    public int ForcedID { get; set; }
    int NotifID { get; set; }

    /// <summary>
    /// NotifID is not copied, so a copy starts at -1 and cancels by ForcedID.
    /// </summary>
    public Notif DeepCopy()
    {
        var n = new Notif();
        n.CreationTime = CreationTime;
        n.TargetTime = TargetTime;
        n.Title = Title;
        n.Subtitle = Subtitle;
        n.TitleAndSub = TitleAndSub;
        n.ForcedID = ForcedID;
        return n;
    }


    public void Fire()
    {
        // Fire does nothing once the target has passed. The delay is in whole seconds, rounded by
        // Convert.ToInt32. The earlier ID is cancelled before the new send.
        if (TargetTime > DateTime.UtcNow)
        {
            int numSeconds = Convert.ToInt32((TargetTime - DateTime.UtcNow).TotalSeconds);
            if (NotifID != -1)
            {
                Debug.Log("Canceling NOTIF: " + NotifID);

                ELANManager.CancelLocalNotification(NotifID);

            }
            else
            {
                ELANManager.CancelLocalNotification(ForcedID);

            }
            NotifID = ELANManager.SendNotification(Util.EscapeUnicodeChars(Title), Util.EscapeUnicodeChars(Subtitle), numSeconds, ForcedID);
        }
    }

    public void Cancel()
    {
        if (NotifID != -1)
        {
            ELANManager.CancelLocalNotification(NotifID);

            NotifID = -1;
        }
        else
        {
            ELANManager.CancelLocalNotification(ForcedID);
        }
    }

    public static void ClearAllNotifs()
    {
        ELANManager.CancelAllFiredNotifs();
        
    }
}
