// Stand-in for the Bugsnag Unity notifier (Bugsnag): keeps and logs the errors it is notified of; no
// report leaves this machine.
using System;
using System.Collections.Generic;

public class Bugsnag
{
    public enum LogSeverity
    {
        Error
    }

    public static readonly List<KeyValuePair<string, Exception>> Notified = new List<KeyValuePair<string, Exception>>();

    public static void Notify(Exception exception, string context)
    {
        Notified.Add(new KeyValuePair<string, Exception>(context, exception));
        UnityEngine.Debug.Log("Bugsnag [" + context + "] " + exception);
    }
}
