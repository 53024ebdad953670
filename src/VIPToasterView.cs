/// <summary>
/// The toaster of a VIP tier's rewards, in its own art.
/// </summary>
public class VIPToasterView : ToasterView
{
}
