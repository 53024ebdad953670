using UnityEngine;

/// <summary>
/// The player picker panel of the tournament sidebar; the window only holds it.
/// </summary>
public class TournamentPlayerPick : MonoBehaviour
{
}
