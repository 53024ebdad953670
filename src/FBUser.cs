using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// A Facebook profile from the Graph API: the player (with their friends) or a friend.
/// </summary>
public class FBUser
{
    public FBUser()
    {
        Friends = new List<FBUser>();
    }

    /// <summary>
    /// From a Graph API user object; age_range becomes "min-max".
    /// </summary>
    public FBUser(IDictionary<string, object> data) : this()
    {
        Id = Field(data, "id");
        Name = Field(data, "name");
        FirstName = Field(data, "first_name");
        LastName = Field(data, "last_name");
        Gender = Field(data, "gender");
        Email = Field(data, "email");
        object value;
        Installed = data.TryGetValue("installed", out value) && Convert.ToBoolean(value);
        var ageRange = data.TryGetValue("age_range", out value) ? value as IDictionary<string, object> : null;
        if (ageRange != null)
        {
            AgeRange = Field(ageRange, "min") + "-" + Field(ageRange, "max");
        }
    }

    public string Id { get; set; }
    public string Name { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Gender { get; set; }
    public string AgeRange { get; set; }
    public string Email { get; set; }

    /// <summary>
    /// Whether the friend plays the game.
    /// </summary>
    public bool Installed { get; set; }
    public List<FBUser> Friends { get; set; }

    [JsonIgnore]
    public string ImageUrl
    {
        get { return FacebookManager.GenerateFBImageURL(Id); }
    }

    /// <summary>
    /// The friends whose name contains the text, in any case.
    /// </summary>
    public List<FBUser> SearchFriends(string text)
    {
        return Friends.FindAll(f => f.Name != null && f.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
    }

    private static string Field(IDictionary<string, object> data, string key)
    {
        object value;
        return data.TryGetValue(key, out value) && value != null ? value.ToString() : null;
    }
}
