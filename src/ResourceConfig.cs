/// <summary>
/// Serializable pairing of a purchase page name with a resource name.
/// </summary>
[System.Serializable()]
public class ResourceConfig
{
    public string PurchasePageName;
    public string ResourceName;
}
