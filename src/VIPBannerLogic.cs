using UnityEngine;

/// <summary>
/// The VIP lounge's banner card on a lobby page.
/// </summary>
public class VIPBannerLogic : MonoBehaviour
{
}
