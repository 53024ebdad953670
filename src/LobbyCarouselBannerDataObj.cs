/// <summary>
/// Data for the last-played machine banner that LobbyCarousel shows at the front.
/// </summary>
[System.Serializable]
public class LobbyCarouselBannerDataObj
{
	public string                       MachineName;
	public string                       Image;
	public string                       Prefab;
	public string						FriendlyName;
	/// <summary>
	/// Start uses the banner only when this is non-null; it becomes a tk2d sprite at 32 pixels per
	/// meter with a centered anchor.
	/// </summary>
	public UnityEngine.Texture2D		ImageData;
	public string						DialogImageURL;			// used in the dialog
	public bool							UsePlayButton;			// if we are using the new "play" style banner
	public bool							ShowEventOnClick;		// used for throwing an event if tapped or clicked on
}
