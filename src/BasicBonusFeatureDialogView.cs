/*
 * Shows a pre-show effect while hiding the content, then reveals the content after ShowDelay
 * seconds; subclasses override InitBasicBonusFeature, which Start calls.
 */
using System.Collections;
using UnityEngine;

public class BasicBonusFeatureDialogView : DialogView
{
	public GameObject PreInitVFX;
	public GameObject ContentContainer;
	public float ShowDelay = 1f;

	private void Start()
	{
		InitBasicBonusFeature ();
	}

	public virtual void InitBasicBonusFeature()
	{
	}

	protected IEnumerator ShowPreInitVFX()
	{
		if (PreInitVFX != null && ContentContainer != null)
		{
			PreInitVFX.SetActive (true);
			ContentContainer.SetActive (false);
			// Fires only when both objects are assigned; otherwise nothing changes.
			yield return new WaitForSeconds (ShowDelay);
			ContentContainer.SetActive (true);
		}
	}
}
