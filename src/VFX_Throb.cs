/*
 * Makes a sprite pulse forever by tweening its colour alpha between a minimum and a maximum, each
 * finished tween starting the opposite one. Awake captures the sprite's colour and builds the two
 * target colours from the percent fields. Start then waits StartDelay before the first fade in.
 * Without a tk2dSprite it only logs a warning giving the object's path.
 */
using Holoville.HOTween;
using UnityEngine;

public class VFX_Throb : MonoBehaviour
{
	public float FadeDuration = 1f;

	public float StartDelay = 0f;
	
	public float MinTransPercent = 0f;
	public float MaxTransPercent = 100f;
	public bool FadeInFromTransparent = true;
	
	private tk2dSprite mySprite;
	private Color originalSpriteColor;
	private Color minSpriteColor;
	private Color maxSpriteColor;
	
	void Awake()
	{
		mySprite = gameObject.GetComponent<tk2dSprite>();
		if (mySprite == null) {
			Alert();
		} else {
			InitSpriteVariables();  //Note: sprite data will not be pulled properly if the sprite changes after Awake
		}
	}
	
	void InitSpriteVariables()
	{
		// Values outside 0-100 fall back to the defaults; for example, 150 becomes 100.
		if (MinTransPercent < 0f || MinTransPercent > 100f) {
			MinTransPercent = 0f;
		}
		if (MaxTransPercent < 0f || MaxTransPercent > 100f) {
			MaxTransPercent = 100f;
		}

		if (mySprite != null) {
			originalSpriteColor = mySprite.color;
			// The sprite is made invisible before the targets are built, but only its alpha
			// changes, so the targets keep the original RGB.
			SetInvisibleSprite(mySprite);

			// The percents become alpha values, so 30 gives 0.3.
			float minTransValue = MinTransPercent / 100f;
			float maxTransValue = MaxTransPercent / 100f;

			float r = mySprite.color.r;
			float g = mySprite.color.g;
			float b = mySprite.color.b;

			minSpriteColor = new Color(r, g, b, minTransValue);
			maxSpriteColor = new Color(r, g, b, maxTransValue);
		}
	}
	
	void Start()
	{
		if (mySprite == null) {
			Alert();
		} else {
			Invoke("StartThrob", StartDelay);
		}
	}
	
	void SetInvisibleSprite(tk2dSprite mySprite)
	{
		if (FadeInFromTransparent) {
			mySprite.color = new Color(mySprite.color.r, mySprite.color.g, mySprite.color.b, 0f);
		}
	}
	
	void StartThrob()
	{
		if (!FadeInFromTransparent) {
			// Without a fade from transparent, the pulse starts from the sprite's original colour
			// and alpha.
			mySprite.color = originalSpriteColor;
		}
		
		FadeInSprite();
	}
	
	void FadeInSprite()
	{
		HOTween.To(mySprite, FadeDuration, new TweenParms().Prop ("color", maxSpriteColor).OnComplete(delegate() {
			FadeOutSprite();
		}));
	}
	
	
	void FadeOutSprite()
	{
		HOTween.To(mySprite, FadeDuration, new TweenParms().Prop ("color", minSpriteColor).OnComplete(delegate() {
			FadeInSprite();
		}));
	}
	
	
	void Alert()
	{
		Debug.LogWarning("The VFX_Throb script has been attached to a component without a tk2dSprite: " + GetObjectPath(string.Empty, this.gameObject));
	}
	
	/// <summary>
	/// Walks up from the object, prepending " /name" at each level; a child "B" under a root "A"
	/// gives " /A /B".
	/// </summary>
	string GetObjectPath(string strng, GameObject obj)
	{
		string oldStrTemp = " /" + obj.transform.name + strng;

	    if (obj.transform.parent != null) {
	        return GetObjectPath(oldStrTemp, obj.transform.parent.gameObject);
		}

	    return oldStrTemp;
	}
}
