public class AdventCalendarModifier : Modifier
{
	/// <summary>
	/// The key is spelled "Modifer"; config must use that exact spelling.
	/// </summary>
	public const string ConfigKey = "AdventCalendarModifer";
}
