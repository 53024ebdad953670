using System.Collections.Generic;
using System.Text;

/// <summary>
/// A remote JSON object; Data stays null when none could be had.
/// </summary>
public class RemoteJSON : RemoteAsset
{
    public Dictionary<string, object> Data { get; private set; }

    protected override void Parse(byte[] bytes)
    {
        Data = MiniJSON.Json.Deserialize(Encoding.UTF8.GetString(bytes)) as Dictionary<string, object>;
    }
}
