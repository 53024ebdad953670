using UnityEngine;

/// <summary>
/// util class for shortening token retrieval to one command
/// </summary>
static class GameStringsUtil
{
	public static string GetString( string stringName )
	{
		if (GameStrings.StringList.ContainsKey(stringName))
		{
			return GameStrings.StringList[stringName];
		}
		// A missing key logs an error and returns an empty string instead of throwing.
		Debug.LogError("MISSING STRING: " + stringName);
		return string.Empty;
	}
}
