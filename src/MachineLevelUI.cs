/*
 * Animates a machine level bar. StartAnimation fades the bright and glow bars in through BarAlpha,
 * tweens Exp toward the new value capped at the highest level's required exp, then fades them out.
 * Each Exp assignment recomputes the level, the fill fraction, the glow width and the level text.
 * The animating counter and the existingExpGrow tweener are shared across overlapping calls, so
 * only the last finishing Exp tween starts the fade-out.
 */
using UnityEngine;
using Holoville.HOTween;
using Engine;
using Engine.Config;

public class MachineLevelUI : MonoBehaviour
{
	public tk2dClippedSprite LevelBar;
	public tk2dClippedSprite LevelBrightBar;
	public tk2dSlicedSprite LevelGlowBar;
	public tk2dTextMesh LevelText;
    public int Rarity{ set; get; }
    /// <summary>
    /// Number of Exp tweens still running; the fade-out is scheduled only when it drops back to
    /// zero.
    /// </summary>
    private int animating=0;
    /// <summary>
    /// Pending fade-out tween, kept so a new animation can kill it before its completion hides the
    /// bars again.
    /// </summary>
    private Holoville.HOTween.Tweener existingExpGrow = null;
    void Start()
	{
        LevelBrightBar.gameObject.SetActive(false);
        LevelGlowBar.gameObject.SetActive(false);
        // Going through the property setter makes the hidden bars start fully transparent.
        BarAlpha = 0;
	}


	private float barAlpha;

    public void StartAnimation(double newExp, float delay)
    {
        if (newExp == Exp)
            return;

            LevelBrightBar.gameObject.SetActive(true);
            LevelGlowBar.gameObject.SetActive(true);
        if (existingExpGrow != null)
        {
            HOTween.Kill(existingExpGrow);
            existingExpGrow = null;
        }

        // HOTween finds properties by the name strings "BarAlpha" and "Exp", so renaming either
        // property breaks these tweens.
        HOTween.To(this, 0.2f, new Holoville.HOTween.TweenParms()
            .Delay(delay + 0.2f)
            .Prop("BarAlpha", 1.0f)
            .OnStart(() =>
            {
                SlotsAudioManager.Instance.Play(Resources.Load("Audio/Diamonds_Collect") as AudioClip);
            })
        );

        Level maxLevel = GameConfig.Instance.HighestLevel();
        // After clamping, newExp can equal Exp again, which sends control to the fade-out-only
        // branch below.
        if (newExp > maxLevel.RequiredExp)
            newExp = maxLevel.RequiredExp;
        if (newExp!=Exp)
        {
            animating++;
            HOTween.To(this, 1f, new Holoville.HOTween.TweenParms()
                .Delay(delay + 0.2f)
                .Prop("Exp", new Holoville.HOTween.Plugins.Core.PlugDouble(newExp))
                .OnComplete(() =>
                {
                    // Assigns the exact target in case the tween stopped short of it.
                    Exp = newExp;
                    animating--;
                    if (animating == 0)
                    {
                        existingExpGrow = HOTween.To(this, 0.7f, new Holoville.HOTween.TweenParms()
                        .Prop("BarAlpha", 0f)
                        .OnComplete(() =>
                        {
                            LevelBrightBar.gameObject.SetActive(false);
                            LevelGlowBar.gameObject.SetActive(false);
                            existingExpGrow = null;
                        })
                    );
                    }
                })
            );
        }
        else if (animating == 0)
        {
            // Nothing to grow and no other Exp tween running, so only fade out, after the same
            // delay as the fade-in.
            existingExpGrow = HOTween.To(this, 0.7f, new Holoville.HOTween.TweenParms()
                .Prop("BarAlpha", 0f)
                .Delay(delay + 0.2f)
                .OnComplete(() =>
                {
                    LevelBrightBar.gameObject.SetActive(false);
                    LevelGlowBar.gameObject.SetActive(false);
                    existingExpGrow = null;
                })
            );
        }
    }

    public float BarAlpha
    {
        get
        {
            return barAlpha;
        }
        set
        {
            
            barAlpha = value;
            if (LevelGlowBar!=null)
                LevelGlowBar.color = new Color(1, 1, 1, value);
			if (LevelBrightBar != null)
                LevelBrightBar.color = new Color(1, 1, 1, value);

		}
	}

	private double exp;

	public double Exp
	{
		get
		{
			return exp;
		}
		set
		{
			exp = value;
			MachineLevel level;
			MachineLevel nextLevel;
			// Rarity indexes RequiredXP as Rarity - 1, so it must be at least 1.
			// MachineLevels[level.Level] is taken as the following level; past the list end the
			// bar stays full.
			level = GameConfig.Instance.GetMachineLevelForXP(value, Rarity);
			nextLevel = null;
			if (level.Level < GameConfig.Instance.MachineLevels.Count)
				nextLevel = GameConfig.Instance.MachineLevels[level.Level];
			float startPercentage = 1;
			if (nextLevel != null)
			{
                // Example: RequiredXP 100 at this level and 300 at the next, value 200 gives
                // (200-100)/(300-100) = 0.5.
                startPercentage = (float)((value - level.RequiredXP[Rarity - 1]) / (nextLevel.RequiredXP[Rarity - 1] - level.RequiredXP[Rarity - 1]));
			}
			LevelBar.ClipRect = new Rect(0, 0, startPercentage, 1);
			LevelBrightBar.ClipRect = new Rect(0, 0, startPercentage, 1);
			// Maps the fraction onto widths 20 to 226: 0.5 gives 206*0.5+20 = 123, and a negative
			// fraction is held at 20.
			float growBarSize = (226 - 20) * startPercentage + 20;
			if (growBarSize < 20)
				growBarSize = 20;
			LevelGlowBar.dimensions = new Vector2(growBarSize, 57);
			LevelText.text = level.Level.ToString();

		}
	}


}
