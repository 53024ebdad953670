/// <summary>
/// Concrete mail that overrides nothing, keeping all base-class behaviour.
/// </summary>
public class RemoteMail : Mail
{
    public RemoteMail() : base()
    {
    }
}
