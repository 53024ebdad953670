/*
 * Keeps two maps from whitelist type to user names, one for regular and one for cross-version
 * whitelists, and rebuilds each wholesale from a parsed settings list. Lookups check the regular
 * map first and then the cross-version map. Until parsing happens both maps are empty, so every
 * lookup misses.
 */
using System.Collections.Generic;

/// <summary>
/// Manages parsing what whitelists a user is on from remote settings.
/// </summary>
public class WhitelistManager
{
    static WhitelistManager m_instance;

    private Dictionary<string, List<string>> m_whiteListDict;
    private Dictionary<string, List<string>> m_crossversionWhiteListDict;

    public WhitelistManager()
    {
        m_whiteListDict = new Dictionary<string, List<string>>();
        m_crossversionWhiteListDict = new Dictionary<string, List<string>>();
    }

    public static WhitelistManager Instance
    {
        get
        {
            if (m_instance == null)
                m_instance = new WhitelistManager();

            return m_instance;
        }
    }

    public void ParseWhitelists(List<object> whitelists)
    {
        // Replaces the whole map, so a type missing from the new list is no longer whitelisted.
        m_whiteListDict = ParseWhitelistsInternal(whitelists);
    }

    public void ParseCrossVersionWhitelists(List<object> whitelists)
    {
        m_crossversionWhiteListDict = ParseWhitelistsInternal(whitelists);
    }

    private Dictionary<string, List<string>> ParseWhitelistsInternal(List<object> whitelists)
    {
        Dictionary<string, List<string>> whitelistDict = new Dictionary<string, List<string>>();
        // Each element must be a dictionary with a string Type and a Users list of strings,
        // because the foreach casts throw otherwise. When a Type repeats, the last entry wins.
        foreach (Dictionary<string, object> whitelist in whitelists)
        {
            string type = whitelist["Type"] as string;

            List<object> users = whitelist["Users"] as List<object>;

            List<string> usersList = new List<string>();
            foreach (string user in users)
            {
                usersList.Add(user);
            }

            whitelistDict[type] = usersList;
        }

        return whitelistDict;
    }

    public List<string> GetWhitelist(string type)
    {
        // Returns only the first map that has the type and does not merge the two. If type X lists
        // a in the regular map and b in the cross-version map, this returns [a], yet
        // IsUserWhitelisted accepts both a and b.
        if (m_whiteListDict.ContainsKey(type))
        {
            return m_whiteListDict[type];
        }

        if (m_crossversionWhiteListDict.ContainsKey(type))
        {
            return m_crossversionWhiteListDict[type];
        }

        return new List<string>();
    }

    public bool IsUserWhitelisted(string type, string username)
    {
        if (m_whiteListDict.ContainsKey(type) && m_whiteListDict[type].Contains(username))
        {
            return true;
        }

        if (m_crossversionWhiteListDict.ContainsKey(type) && m_crossversionWhiteListDict[type].Contains(username))
        {
            return true;
        }

        return false;
    }
}
