/*
 * Swaps a tk2d button's sprite to OnDownImage while pressed and back to DefaultImage on release,
 * subscribing in Start.
 */
using UnityEngine;

public class ImageButton : MonoBehaviour {

	public tk2dUIItem ButtonObject;
	public tk2dSprite ImageSprite;
	
	public string DefaultImage;
	public string OnDownImage;

	void Start () {
		ButtonObject.OnRelease += OnRelease;
		ButtonObject.OnDown += OnDown;
		ImageSprite.SetSprite(DefaultImage);
	}

	void OnRelease() {
		ImageSprite.SetSprite(DefaultImage);
	}

	void OnDown() {
		ImageSprite.SetSprite(OnDownImage);
	}
}
