using System.Collections.Generic;

/// <summary>
/// A Facebook app request (a gift) received by the player, from the Graph API's apprequests.
/// </summary>
public class FBRequest
{
    public FBRequest(IDictionary<string, object> data)
    {
        object value;
        Id = data.TryGetValue("id", out value) ? value as string : null;
        Message = data.TryGetValue("message", out value) ? value as string : null;
        Data = data.TryGetValue("data", out value) ? value as string : null;
        var from = data.TryGetValue("from", out value) ? value as IDictionary<string, object> : null;
        From = from == null ? null : new FBUser(from);
    }

    public string Id { get; private set; }
    public FBUser From { get; private set; }
    public string Message { get; private set; }
    public string Data { get; private set; }
}
