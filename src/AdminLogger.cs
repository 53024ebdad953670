/*
 * Subscribes to Unity's log callback on construction and records every message. LogOrder maps a
 * running counter to the message text, while LogStrings and LogTypes keep the stack trace and type
 * of only the first occurrence of each distinct text.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdminLogger
{
	public int LogCount;

	public Dictionary<string, string> LogStrings { get; private set; }

	public Dictionary<string, LogType> LogTypes { get; private set; }

	public Dictionary<int, string> LogOrder { get; private set; }

	public AdminLogger()
	{
		LogStrings = new Dictionary<string, string>();
		LogTypes = new Dictionary<string, LogType>();
		LogOrder = new Dictionary<int, string>();
		Application.logMessageReceived += Handler;
	}

	private void Handler(string logString, string stackTrace, LogType logType)
	{
		if (!LogStrings.ContainsKey(logString) && !LogTypes.ContainsKey(logString))
		{
			LogStrings.Add(logString, stackTrace);
			LogTypes.Add(logString, logType);
		}
		LogOrder.Add(LogCount, logString);
		LogCount++;
	}
}
