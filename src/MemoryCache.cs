/*
 * Holds cache entries in an in-memory dictionary. Get returns null for unknown keys, and Set
 * always succeeds, overwriting any earlier value.
 */
using System.Collections.Generic;

public class MemoryCache : ICache
{
	IDictionary<string, string> map = new Dictionary<string, string>();

	public string Get(string key)
	{
		if (map.ContainsKey(key))
		{
			return map[key];
		}

		return null;
	}

	public bool Set(string key, string contents)
	{
		map[key] = contents;
		return true;
	}
}
