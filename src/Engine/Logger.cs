using System;

namespace Engine
{
    /// <summary>
    /// The slot library's log: messages go to every handler added.
    /// </summary>
    public static class Logger
    {
        public static Action<string> LogHandlers;

        public static void Log(string message)
        {
            if (LogHandlers != null)
            {
                LogHandlers(message);
            }
        }
    }
}
