/*
 * Displays the player's experience and level with a clipped bar and glow sprites, animating gains
 * through HOTween. Setting Exp recomputes the level and refreshes every bar and text widget, while
 * BarAlpha fades the glow sprites. StartAnimation fades the glow in and tweens Exp to the new
 * value, capped at the highest level's requirement. When the count of running Exp tweens returns
 * to zero, it fades the glow out and hides those sprites again.
 */
using UnityEngine;
using System;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class LevelUI : MonoBehaviour
{
	public tk2dTextMesh LevelDisplay;
	public tk2dTextMesh NextLevel;
	public tk2dTextMesh ExpCount;
	public tk2dClippedSprite LevelBar;
	public tk2dClippedSprite LevelBrightBar;
	public tk2dSlicedSprite LevelGlowBar;
	public tk2dClippedSprite LevelGlowBar2;
	public GameObject Diamonds;
	public tk2dTextMesh LevelText;
	public bool ShowLevelText = false;
	/// <summary>
	/// Counts pending Exp tweens so only the last one to finish triggers the fade-out.
	/// </summary>
	int animating = 0;
	/// <summary>
	/// Holds the running fade-out tween so a new animation can kill it before fading back in.
	/// </summary>
	Tweener existingExpGrow;
	float barAlpha = 0.0f;
	double exp;

	public String MaxLevelText
	{
		get;
		set;
	}

	private void Start()
	{
		if(LevelBrightBar != null)
			this.LevelBrightBar.gameObject.SetActive(false);
		
		if(LevelGlowBar != null)
			this.LevelGlowBar.gameObject.SetActive(false);
		
		if(LevelGlowBar2 != null)
			this.LevelGlowBar2.gameObject.SetActive(false);

		this.BarAlpha = 0.0f;
	}

	
	public void ClearAnimations()
	{
		this.animating = 0;
		this.BarAlpha = 0;
	}
	
	public void StartAnimation(double newExp, float delay)
	{
		if(newExp == this.Exp)
			return;
		
		if(LevelBrightBar != null)
			this.LevelBrightBar.gameObject.SetActive(true);
		
		if(LevelGlowBar != null)
			this.LevelGlowBar.gameObject.SetActive(true);
		
		if(LevelGlowBar2 != null)
			this.LevelGlowBar2.gameObject.SetActive(true);
		
		if(existingExpGrow != null)
		{
			HOTween.Kill(existingExpGrow);
			existingExpGrow = null;
		}
		// HOTween sets BarAlpha and Exp by property name, so renaming either property breaks these
		// tweens. The glow fades in over 0.2 s after delay + 0.2 s.
		HOTween.To(this, 0.2f, new TweenParms().Delay(delay + 0.2f).Prop("BarAlpha", 1.0f, false).OnStart(delegate()
		{
			SlotsAudioManager.Instance.Play(Resources.Load("Audio/Diamonds_Collect") as AudioClip, 0.4f);
		}));
		Engine.Level level = Engine.GameConfig.Instance.HighestLevel();
		// Capped so the bar never animates past the highest level.
		if(newExp > level.RequiredExp)
			newExp = level.RequiredExp;
		// After capping, the target can equal the current value when already at the maximum; that
		// branch skips the Exp tween and only fades the glow out.
		if (newExp != this.Exp) {
			this.animating++;
			HOTween.To (this, 1.0f, new TweenParms ().Delay (delay + 0.2f).Prop ("Exp", new Holoville.HOTween.Plugins.Core.PlugDouble (newExp)).OnComplete (new TweenDelegate.TweenCallback (delegate() {
				// Assigns newExp itself at the end so the final state comes from the target value.
				this.Exp = newExp;
				this.animating--;
				if (this.animating == 0) {
					this.FinalizeExp ();
					existingExpGrow = HOTween.To (this, 0.7f, new TweenParms ().Prop ("BarAlpha", 0.0f, false).OnComplete (new TweenDelegate.TweenCallback (delegate() {
						
						if (LevelBrightBar != null)
							this.LevelBrightBar.gameObject.SetActive (false);
						
						if (LevelGlowBar != null)
							this.LevelGlowBar.gameObject.SetActive (false);
						
						if (LevelGlowBar2 != null)
							this.LevelGlowBar2.gameObject.SetActive (false);
						
						existingExpGrow = null;
					})));
				}
			})));
		} else if (this.animating == 0) {
			this.FinalizeExp ();
			existingExpGrow = HOTween.To (this, 0.7f, new TweenParms ().Prop ("BarAlpha", 0.0f, false).Delay (delay + 0.2f).OnComplete (new TweenDelegate.TweenCallback (delegate() {
				if (LevelBrightBar != null)
					this.LevelBrightBar.gameObject.SetActive (false);
				
				if (LevelGlowBar != null)
					this.LevelGlowBar.gameObject.SetActive (false);
				
				if (LevelGlowBar2 != null)
					this.LevelGlowBar2.gameObject.SetActive (false);
				
				existingExpGrow = null;
			})));
		}
	}

	/// <summary>
	/// Subclasses may override this; the default clips LevelBar to the level's percent of the
	/// width.
	/// </summary>
	protected virtual void FillBar(LevelWithPercentage level)
	{
		if (LevelBar != null)
			LevelBar.ClipRect = new Rect(0, 0, level.Percent, 1);
	}

	public float BarAlpha
	{
		get { return this.barAlpha;}
		set 
		{
			this.barAlpha = value;
			if(LevelGlowBar != null)
				LevelGlowBar.color = new Color(1, 1, 1, value);
			if(LevelBrightBar != null)
				LevelBrightBar.color = new Color(1, 1, 1, value);
			if(LevelGlowBar2 != null)
				LevelGlowBar2.color = new Color(1, 1, 1, value);
		}
	}

	public double Exp
	{
		get { return this.exp;}
		set 
		{
			this.exp = value;
			Engine.LevelWithPercentage level = Engine.GameConfig.Instance.CalculateLevelForExp(value);
			Engine.Level nextWithExp = Engine.GameConfig.Instance.Levels.Find((Engine.Level l) => { return l.LevelNum == level.Level.LevelNum+1; });
			float percent = level.Percent;
			FillBar (level);
			if (LevelBrightBar != null)
				LevelBrightBar.ClipRect = new Rect (0, 0, percent, 1);
			if (LevelGlowBar2 != null)
				LevelGlowBar2.ClipRect = new Rect (0, 0, percent, 1);
			// Glow width runs from 20 at 0% to 226 at 100%, so at 50% it is 20 + 206 × 0.5 = 123.
			// The clamp below only matters for a negative percent.
			float MIN_WIDTH_OF_SLICER = 20;
			float maxWidth = 226 - MIN_WIDTH_OF_SLICER;
			float sliceWidth = MIN_WIDTH_OF_SLICER+maxWidth*percent;
			if (sliceWidth < MIN_WIDTH_OF_SLICER)
				sliceWidth = MIN_WIDTH_OF_SLICER;
			if (LevelGlowBar != null)
				LevelGlowBar.dimensions = new Vector2 (sliceWidth, 57);
			if (this.LevelDisplay != null) {
				// Values above one billion turn on the extended credit format.
				bool showExtended = this.exp > 1000000000;
				this.LevelDisplay.text = Util.CreditFormat (this.exp, false, showExtended);
				this.LevelDisplay.Commit ();
			}
			// With no level numbered one higher, the text falls back to MaxLevelText or "MAX
			// LEVEL!", and ExpCount shows the experience alone.
			String nextStr = (MaxLevelText != null) ? MaxLevelText :  "MAX LEVEL!";
			if (nextWithExp != null)
				nextStr = "Next: " + Util.CreditFormat (nextWithExp.RequiredExp, true, true);
			if (this.NextLevel != null) {
				NextLevel.text = nextStr;
				NextLevel.Commit ();
			}
			if (this.ExpCount != null) {
				if (nextWithExp != null)
					ExpCount.text = Util.CreditFormat (this.exp, true, true) + "/" + Util.CreditFormat (nextWithExp.RequiredExp, true, true);
				else
					ExpCount.text = Util.CreditFormat (this.exp, true, true);
				ExpCount.Commit ();
			}
			// ShowLevelText chooses between "Level 12" and "12".
			if (this.ShowLevelText)
				this.LevelText.text = "Level " + level.Level.LevelNum;
			else
				this.LevelText.text = level.Level.LevelNum.ToString();
		}
	}

	/// <summary>
	/// Refreshes only LevelDisplay from the stored experience.
	/// </summary>
	public void FinalizeExp()
	{
		if(this.LevelDisplay != null)
		{
			bool showExtended = this.exp > 1000000000;
			this.LevelDisplay.text = Util.CreditFormat(this.exp, false, showExtended);
			this.LevelDisplay.Commit();
		}
	}
}
