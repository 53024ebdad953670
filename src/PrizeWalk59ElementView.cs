/// <summary>
/// Shared base type for the prize-walk spinner, token and token effect views.
/// </summary>
public abstract class PrizeWalk59ElementView : UnityEngine.MonoBehaviour
{
}
