/*
 * Plays the slot big-win celebration. FireBigWin logs one heartbeat count for the tier, stores the
 * tier, duration and hit callback, and starts the BigWinAnimation coroutine. The coroutine drops
 * the Big sprite and escalates to Mega and then Epic at fractions of the total time, or drops
 * FiveOfAKind alone. Near the end it flashes the winning text once more and clears the final
 * sprite. The flash is tweened through the WinningTextFlash property, which pushes the value into
 * the text material's "_Amount". CancelBigWin stops the coroutine by name and hides every sprite.
 */
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;
using Holoville.HOTween.Core;

public class BigWin : MonoBehaviour
{
	public tk2dSprite Big;
	public tk2dSprite Epic;
	public tk2dSprite Mega;
	public tk2dSprite FiveOfAKind;
	public tk2dTextMesh WinningText;

	public List<AudioClip> BigAudio;
	public List<AudioClip> MegaAudio;
	public List<AudioClip> EpicAudio;
	public List<AudioClip> FiveOfAKindAudio;
	
	public BigWinType WinType;
	public float AnimTime;
	public GameObject BigWinExplosion;

	// m_Amount of flash to do on the winning text
	float winningTextFlash;

	public event System.Action OnShakeScreen;

	public event System.Action<float> OnMusicPlayed;

	public event System.Action OnAnimationHit;
	System.Action ActionOnHit;

	public void DropSpriteAndFlashNumbers( tk2dSprite toDrop, System.Action actionOnHit )
	{
		toDrop.gameObject.SetActive(true);
		toDrop.color = new Color(1, 1, 1, 0);
		toDrop.transform.localScale = new Vector3(1, 1, 1);
		toDrop.transform.localPosition = new Vector3(0, 450, 0);

		// Timeline: from 0 to 0.25 s the sprite slides from y 450 to 330 and fades in. At 0.25 s
		// the hit callback fires, and the text grows to scale 25 and settles to 20 by 0.625 s.
		// Over the same span the flash peaks at 0.5 at 0.375 s and returns to 0.
		Sequence seq = new Sequence();

		//Grow text
		seq.Insert(0.25f, HOTween.To(WinningText, 0.125f, new TweenParms().Prop("scale", new Vector3(25, 25, 25)).Ease(EaseType.EaseOutQuad)));
		seq.Insert(0.375f, HOTween.To(WinningText, 0.25f, new TweenParms().Prop("scale", new Vector3(20, 20, 20)).Ease(EaseType.EaseInQuad)));
		//Move sprite over text
		seq.Insert(0f, HOTween.To(toDrop.transform, 0.25f, new TweenParms().Prop("localPosition", new Vector3(0, 330, 0)).Ease(EaseType.Linear)));
		//Fade in sprite
		seq.Insert(0f, HOTween.To(toDrop, 0.25f, new TweenParms().Prop("color", Color.white).Ease(EaseType.Linear)));
		//Flash
		seq.Insert(0.25f, HOTween.To(this, 0.125f, new TweenParms().Prop("WinningTextFlash", 0.5f).Ease(EaseType.EaseOutQuad)));
		seq.Insert(0.375f, HOTween.To(this, 0.25f, new TweenParms().Prop("WinningTextFlash", 0).Ease(EaseType.EaseInQuad)));

		//On hit
		if( actionOnHit != null )
			seq.InsertCallback(0.25f, () => { actionOnHit(); } );

		seq.Play();
	}

	public void ClearSprite( tk2dSprite toClear )
	{
		// The fade, the shrink to 0.1 and the move to (120, 50) all run in parallel for 0.5 s; the
		// sprite is deactivated only when the fade completes.
		HOTween.To(toClear, 0.5f,
			new TweenParms()
				.Prop("color", new Color(1, 1, 1, 0))
				.OnComplete(() =>
				{
					toClear.gameObject.SetActive(false);
				}));

		HOTween.To(toClear.transform, 0.5f,
			new TweenParms()
				.Prop("localScale", new Vector3(0.1f, 0.1f, 0.1f)));

		HOTween.To(toClear.transform, 0.5f,
			new TweenParms()
				.Prop("localPosition", new Vector3(120, 50, 0)));
	}

	/// <summary>
	/// HOTween finds this property by the string "WinningTextFlash", so renaming it breaks both
	/// flash sequences.
	/// </summary>
	public float WinningTextFlash
	{
		set
		{
			winningTextFlash = value;
			WinningText.GetComponent<Renderer>().material.SetFloat("_Amount", value);
		}
		get{ return winningTextFlash; }
	}

	public void FireBigWin( float time, BigWinType type, System.Action actionOnHit )
	{
		switch (type)
		{
			case BigWinType.BigWin:
				StatsManager.Instance.AppendHeartbeatStatsData("BigWin", string.Empty, 1);
				break;
			case BigWinType.MegaWin:
				StatsManager.Instance.AppendHeartbeatStatsData("MegaWin", string.Empty, 1);
				break;
			case BigWinType.EpicWin:
				StatsManager.Instance.AppendHeartbeatStatsData("EpicWin", string.Empty, 1);
				break;
			case BigWinType.FiveOfAKind:
				StatsManager.Instance.AppendHeartbeatStatsData("5OfAKind", string.Empty, 1);
				break;
		}

		WinType = type;
		AnimTime = time;
		ActionOnHit = actionOnHit;

		// Starting the coroutine by name is what lets CancelBigWin stop it with
		// StopCoroutine(string).
		StartCoroutine("BigWinAnimation");
	}

	public IEnumerator BigWinAnimation()
	{
		float timePassed = 0;
		float travelTime = 0.25f;

		// All four sprites start hidden and fully opaque, so earlier fades don't carry over.
		List<tk2dSprite> sprites = new List<tk2dSprite>() { Big, Epic, Mega, FiveOfAKind };
		foreach (tk2dSprite obj in sprites)
		{
			obj.color = new Color(1, 1, 1, 1);
			obj.gameObject.SetActive(false);
		}

		if (WinType == BigWinType.FiveOfAKind)
		{
			SlotsAudioManager.Instance.PlayFromSet(FiveOfAKindAudio, 1);
			DropSpriteAndFlashNumbers(FiveOfAKind, ActionOnHit);
		}
		else
		{
			DropSpriteAndFlashNumbers(Big, ActionOnHit);
			SlotsAudioManager.Instance.PlayFromSet(BigAudio, 1);

			if (WinType == BigWinType.MegaWin || WinType == BigWinType.EpicWin)
			{
				AudioClip rollup = Resources.Load("Audio/CreditRoll_MusicLoop") as AudioClip;
				// The loop's returned length is passed to OnMusicPlayed listeners.
				float length = SlotsAudioManager.Instance.Play(rollup, 1, 0, AnimTime - 1, null);

				// Raise the OnMusicPlayed event
				if (OnMusicPlayed != null)
				{
					OnMusicPlayed(length);
				}

				float baseTime = 0;
				// For a 6 s Mega win, Mega drops at 6/2 - 0.5 = 2.5 s. For a 6 s Epic win, Mega
				// drops at 6/3 - 0.5 = 1.5 s.
				if (WinType == BigWinType.MegaWin)
					baseTime = (AnimTime / 2) - travelTime * 2;
				else
					baseTime = (AnimTime / 3) - travelTime * 2;

				yield return new WaitForSeconds(baseTime);
				timePassed += baseTime;

				ClearSprite(Big);
				DropSpriteAndFlashNumbers(Mega, ActionOnHit);
				SlotsAudioManager.Instance.PlayFromSet(MegaAudio, 1);
			}
			if (WinType == BigWinType.EpicWin)
			{
				// Epic comes one more third minus 0.5 s later, so at 3.0 s in the 6 s example.
				float baseTime = (AnimTime / 3) - travelTime * 2;

				yield return new WaitForSeconds(baseTime);
				timePassed += baseTime;

				ClearSprite(Mega);
				DropSpriteAndFlashNumbers(Epic, ActionOnHit);
				SlotsAudioManager.Instance.PlayFromSet(EpicAudio, 1);
			}
		}

		// The remaining wait is AnimTime - 1 - timePassed. A 6 s Epic win waits 6 - 1 - 3 = 2 s,
		// so the sprite is cleared at 5.5 s; a plain Big win of 6 s waits 5 s.
		yield return new WaitForSeconds(AnimTime - 0.5f - 0.5f - timePassed);

		Sequence seq = new Sequence();
		// The closing flash peaks at 0.125 s and fades back by 0.375 s, inside the 0.5 s wait that
		// follows.
		seq.Insert(0, HOTween.To(this, 0.125f, new TweenParms().Prop("WinningTextFlash", 0.5f).Ease(EaseType.EaseOutQuad)));
		seq.Insert(0.125f, HOTween.To(this, 0.25f, new TweenParms().Prop("WinningTextFlash", 0).Ease(EaseType.EaseInQuad)));
		seq.Play();

		yield return new WaitForSeconds(0.5f);
		ClearSprites();
	}

	public void ClearSprites()
	{
		// Only the sprite for the final tier is cleared, since the lower tiers were already
		// cleared when they were replaced.
		switch (WinType)
		{
			case BigWinType.FiveOfAKind:
				{
					ClearSprite(FiveOfAKind);
					break;
				}
			case BigWinType.BigWin:
				{
					ClearSprite(Big);
					break;
				}
			case BigWinType.MegaWin:
				{
					ClearSprite(Mega);
					break;
				}
			case BigWinType.EpicWin:
				{
					ClearSprite(Epic);
					break;
				}
		}
	}

	public void RaiseShake()
	{
		if (OnShakeScreen != null)
			OnShakeScreen();
	}

	public void CancelBigWin()
	{
		// Only the coroutine stops here; tweens it has already started are not killed.
		StopCoroutine( "BigWinAnimation" );

		List<tk2dSprite> sprites = new List<tk2dSprite>() { Big, Epic, Mega, FiveOfAKind };
		foreach (tk2dSprite obj in sprites)
		{
			obj.color = new Color(1, 1, 1, 1);
			obj.gameObject.SetActive(false);
		}
	}
}
