using UnityEngine;

/// <summary>
/// Handles Updating of the TextAsset for the MatchX Bonus Score Display
/// </summary>
public class MatchXBonusMeterUpdater : MonoBehaviour
{
	/// <summary>
	/// Index passed to GetProgressiveValue to choose which progressive this text shows.
	/// </summary>
	public int ID;
	public tk2dTextMesh TextAsset;
	
	void FixedUpdate ()
    {
		if (PersistedLogicManager.Instance.MatchXProgManager != null)
		{
			// Refreshed every physics step while a progressive manager exists; otherwise the text
			// keeps its last value.
			TextAsset.text = Util.CreditFormat(PersistedLogicManager.Instance.MatchXProgManager.GetProgressiveValue(ID));
		}
	}
}
