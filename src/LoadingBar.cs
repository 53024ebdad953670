/*
 * Progress bar whose highlight width follows a 0–1 value, with optional label text and a simulated
 * fill animation.
 */
using UnityEngine;
using Holoville.HOTween;

public class LoadingBar : MonoBehaviour
{
	public tk2dSlicedSprite HighlightSprite;

	public tk2dTextMesh ProgressText;

	float Percent 
	{ 
		get; 
		set; 
	}

	void Start() 
	{
	
	}

	public float Value
	{
		get
		{
			return this.Percent;
		}
		set
		{
			// The value is clamped to 0–1 and the highlight is Percent × 100 wide, so 0.37 gives a
			// width of 37.
			if(value > 1.0f)
				value = 1.0f;
			else if(value < 0.0f)
				value = 0.0f;
			
			Percent = value;

			Vector2 dims = HighlightSprite.dimensions;
			this.HighlightSprite.dimensions = new Vector2(Percent * 100.0f, dims.y);
		}
	}

	public string Text
	{
		get
		{
			if(ProgressText.text != null)
				return ProgressText.text;
			return string.Empty;
		}
		set
		{
			if(ProgressText.text != null)
				ProgressText.text = value;
		}
	}

	/// <summary>
	/// Shrinks the highlight to width 1, then tweens it back to its width at call time over time
	/// seconds. Percent and Value are not changed.
	/// </summary>
	public void SimulateLoadingAnim(float time, string text)
	{
		Vector2 dims = this.HighlightSprite.dimensions;
		this.HighlightSprite.dimensions = new Vector2(1, dims.y);
		if (ProgressText.text != null)
			ProgressText.text = text;
		HOTween.To(this.HighlightSprite, time, new TweenParms().Prop("dimensions", new Vector2(dims.x, dims.y)));
	}
}
