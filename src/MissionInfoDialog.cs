/*
 * Shows a mission description with its icon. It closes itself three seconds after Init, or earlier
 * through the close button.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using System.Collections.Generic;

public class MissionInfoDialog : DialogView
{
	public tk2dTextMesh MissionDescription;
	public tk2dSprite MissionSprite;
	public tk2dUIItem closeButton;

	public void Init(string missionText, string artAsset, tk2dSpriteCollectionData artSet = null)
	{
		// Unity cannot start a coroutine on an inactive object, so an inactive dialog gets no
		// automatic close.
		if (gameObject.activeInHierarchy)
			StartCoroutine("WaitToClose");

		if(closeButton != null){
			closeButton.OnClick += CloseButton_OnClick;
		}
		MissionDescription.text = missionText;
		// With an explicit sprite collection, the sprite is scaled to 40% of its current size and
		// moved 30 units left of its current position.
		if (artSet == null)
		{
			MissionSprite.SetSprite(artAsset);
		}
		else
		{
			MissionSprite.SetSprite(artSet, artAsset);
			MissionSprite.scale *= 0.4f;
			MissionSprite.transform.localPosition += new Vector3(-30,0,0);
		}
	}

	IEnumerator WaitToClose()
	{
		yield return new WaitForSeconds(3);
		Close();
	}

	protected void CloseButton_OnClick()
	{
		Close();
	}
}
