/*
 * A dialog whose background, close art, title and description come from the dictionary passed to
 * Init. Each key that is present fills in and shows its element, and each absent key hides it.
 */
using UnityEngine;
using System.Collections.Generic;

public class OutOfFtueDialog : DialogView
{
	public tk2dTextMesh Title;
	public tk2dTextMesh Description;
	public tk2dSprite BGImage;
	public tk2dUIItem XButton;
	public tk2dSprite CloseButton;

	void Start () 
	{
		if (XButton!= null)
			XButton.OnClick += CloseButton_Click;
	}

	public void Init(Dictionary<string, object> assets)
	{
		// A null dictionary hides all four elements, leaving only the XButton handler that Start
		// hooked up.
		if(assets != null)
		{
			//load aRemoteAssets
			if (assets.ContainsKey("BGImage"))
			{
				BGImage.gameObject.SetActive(true);
				// The image loads asynchronously; its sorting order is set right after the load
				// starts.
				StartCoroutine(Util.LoadRemoteAsset(BGImage, assets["BGImage"] as string, 0, 0, 2));
				BGImage.SortingOrder = 2;
			}
			else
			{
				BGImage.gameObject.SetActive(false);
			}

			//Assign text
			if (assets.ContainsKey("Description"))
			{
				// Values are read with "as string", so a value that is not a string is assigned as
				// null.
				Description.text = assets["Description"] as string;
			}
			else
			{
				Description.gameObject.SetActive(false);
			}

			if (assets.ContainsKey("Title"))
			{
				Title.text = assets["Title"] as string;
			}
			else
			{
				Title.gameObject.SetActive(false);
			}

			if (assets.ContainsKey("Close"))
			{
				CloseButton.gameObject.SetActive(true);
				StartCoroutine(Util.LoadRemoteAsset(CloseButton, assets["Close"] as string, 8, 8, 10));
				CloseButton.SortingOrder = 3;
				XButton.OnClick += CloseButton_Click;
			}
			else
			{
				CloseButton.gameObject.SetActive(false);
			}
		}
		else
		{
			CloseButton.gameObject.SetActive (false);
			Title.gameObject.SetActive(false);
			Description.gameObject.SetActive(false);
			BGImage.gameObject.SetActive(false);
		}
	}

	private void CloseButton_Click()
	{
		Close();
	}

}
