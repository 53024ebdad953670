/*
 * Displays one friend from a Graph API entry. The name is set at once, while a coroutine downloads
 * the large profile picture by the entry's id and swaps it onto the sprite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FacebookFriendCell : MonoBehaviour
{
	public tk2dTextMesh profileName;
	public tk2dSprite profilePic;
	
	public void Populate(Dictionary<string, object> pd)
	{
		profileName.text = (string)pd["name"];
		StartCoroutine(SetPic(pd));

	}
	
	IEnumerator SetPic(Dictionary<string, object> pd)
	{
		WWW www = new WWW("https://graph.facebook.com/" + (string) pd["id"] + "/picture?type=large");
		// LoadImageIntoTexture later replaces this placeholder's size and format with those of the
		// downloaded image.
		Texture2D profileTex = new Texture2D(128, 128, TextureFormat.DXT1, false);
		yield return www;
		
		www.LoadImageIntoTexture(profileTex);
		Tk2dUtil.SwitchToTexture(profilePic, profileTex);
	}
}
