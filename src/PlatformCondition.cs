/// <summary>
/// Valid only when the configured platform is exactly "android". The comparison is case-sensitive,
/// so "Android" fails.
/// </summary>
public class PlatformCondition : Condition
{
    public PlatformCondition(string platform)
    {
        this.Platform = platform;
    }

    public string Platform { get; private set; }

    public override bool IsValid()
    {
        return this.Platform == Android;
    }

    private const string Amazon = "amazon";
    private const string Android = "android";
    private const string IOS = "ios";
    private const string Web = "web";
    
    public const string ConfigKey = "Platform";
}
