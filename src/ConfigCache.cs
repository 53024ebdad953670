/*
 * Stores one config dictionary as JSON in an ICache, next to a revision entry tagged with the game
 * version, so a config saved under another game version reads as absent. The string constructor
 * keeps both entries as files under configs/<type> in Unity's persistent data path. DiskCache
 * turns IOExceptions on read and write into a logged null or false result.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class ConfigCache
{
	const string REVISION_KEY = "REVISION";
	const string DATA_KEY = "DATA";

	const char REVISION_DELIMITER = ':';

	ICache cache;

	public ConfigCache(string type)
	{
		string dir = Path.Combine("configs", type);
		cache = new DiskCache(dir);
	}

	public ConfigCache(ICache cache)
	{
		this.cache = cache;
	}

	/// <summary>
	/// The revision is stored as "&lt;game version&gt;:&lt;number&gt;". For example, "1.2:7"
	/// returns 7 when GAME_VERSION is "1.2". It returns -1 when the versions differ or no revision
	/// is stored.
	/// </summary>
	public int GetLatestRevision()
	{
		string revision = cache.Get(REVISION_KEY);
		if (revision == null)
		{
			return -1;
		}

		string[] delimited = revision.Split(REVISION_DELIMITER);
		var gameVersion = PlatformConstants.GAME_VERSION;
		return gameVersion == delimited[0] ? int.Parse(delimited[1]) : -1;
	}

	public IDictionary<string, object> GetConfig()
	{
		int rev = GetLatestRevision();
		// A missing or mismatched revision hides the cached data, even when the data entry exists.
		if (rev < 0)
		{
			return null;
		}

		string data = cache.Get(DATA_KEY);
		if (data == null)
		{
			return null;
		}

		JsonConverter[] converters = { new NestedDictionaryConverter() };
		return JsonConvert.DeserializeObject<IDictionary<string, object>>(data, converters);
	}

	public void Save(int revision, IDictionary<string, object> config)
	{
		string serialized = JsonConvert.SerializeObject(config);
		// The revision is written only after the data write succeeds, so a failed data write
		// leaves the earlier revision in place.
		if (cache.Set(DATA_KEY, serialized))
		{
			var gameVersion = PlatformConstants.GAME_VERSION;
			string newRevision = gameVersion + REVISION_DELIMITER + revision;
			cache.Set(REVISION_KEY, newRevision);
		}
	}
}

class DiskCache : ICache
{
	string dir;

	public DiskCache(string dir)
	{
		this.dir = dir;
	}

	public string Get(string key)
	{
		try
		{
			return readFrom(key);
		}
		catch (IOException e)
		{
			Debug.LogError(e.Message);
			return null;
		}
	}

	public bool Set(string key, string contents)
	{
		try
		{
			writeTo(key, contents);
			return true;
		}
		catch (IOException e)
		{
			Debug.LogError(e.Message);
			return false;
		}
	}

	string readFrom(string filename)
	{
		string path = pathTo(filename);
		if (!File.Exists(path))
		{
			return null;
		}
		return File.ReadAllText(path);
	}

	void writeTo(string filename, string contents)
	{
		string path = pathTo(filename);

		string dir = Path.GetDirectoryName(path);
		if (!File.Exists(dir))
		{
			Directory.CreateDirectory(dir);
		}

		byte[] data = Encoding.UTF8.GetBytes(contents);
		File.WriteAllBytes(path, data);
	}

	string pathTo(string filename)
	{
		// Keys resolve to file names under Application.persistentDataPath, one file per key.
		string folder = Path.Combine(Application.persistentDataPath, this.dir);
		return Path.Combine(folder, filename);
	}
}
