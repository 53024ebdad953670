// Stand-in for ELAN, Easy Local Android Notifications (ELANManager): local notifications kept in a
// list with the time each is due; nothing is shown by an operating system.
using System;
using System.Collections.Generic;

public static class ELANManager
{
    public class Notification
    {
        public int Id;
        public string Title;
        public string Message;
        public DateTime DueUtc;
    }

    /// <summary>The scheduled notifications, fired ones included until CancelAllFiredNotifs.</summary>
    public static readonly List<Notification> Notifications = new List<Notification>();

    /// <summary>The id of the notification that opened the app, or -1.</summary>
    public static int OpenedNotifID = -1;

    static int s_nextId = 1;

    /// <summary>Schedules a notification in delaySeconds under forcedId (or a new id when it is 0) and returns its id.</summary>
    public static int SendNotification(string title, string message, long delaySeconds, int forcedId = 0)
    {
        int id = forcedId != 0 ? forcedId : s_nextId++;
        CancelLocalNotification(id);
        Notifications.Add(new Notification { Id = id, Title = title, Message = message, DueUtc = DateTime.UtcNow.AddSeconds(delaySeconds) });
        return id;
    }

    public static void CancelLocalNotification(int id)
    {
        Notifications.RemoveAll(n => n.Id == id);
    }

    public static void CancelAllFiredNotifs()
    {
        Notifications.RemoveAll(n => n.DueUtc <= DateTime.UtcNow);
    }

    public static int GetNotifID()
    {
        return OpenedNotifID;
    }

    public static void ClearNotifID()
    {
        OpenedNotifID = -1;
    }
}
