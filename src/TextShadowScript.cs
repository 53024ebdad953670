/*
 * In each LateUpdate, copies MainText's text and scale onto the tk2dTextMesh on this object, so
 * the shadow matches any changes made earlier in the frame.
 */
using UnityEngine;

public class TextShadowScript : MonoBehaviour {
	public tk2dTextMesh MainText;
	private tk2dTextMesh ShadowText;

	public void Awake () {
		ShadowText = GetComponent<tk2dTextMesh>();
	}
	
	public void LateUpdate () {
		if (ShadowText == null || MainText == null)
			return;
		
		ShadowText.text = MainText.text;
		ShadowText.scale = MainText.scale;
	}
}
