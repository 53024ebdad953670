/*
 * Three Parse keys (application, .NET and REST), set by the constructor and still publicly
 * writable afterwards.
 */
using System;

[Serializable]
public class ParseConfig
{
	public ParseConfig(string applicationKey, string dotNetKey, string restKey)
	{
		ApplicationKey = applicationKey;
		DotNetKey = dotNetKey;
		RestKey = restKey;
	}

	public string ApplicationKey { get; set; }
	public string DotNetKey { get; set; }
	public string RestKey { get; set; }
}
