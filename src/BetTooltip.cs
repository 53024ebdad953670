/*
 * Pops up a tooltip showing either a diamond gain or a level-up, scaling it in and out with
 * HOTween. ShowType records what is on screen, HideAtTime is polled in Update to end the display,
 * and DelayedDiamondCall chains a diamond display after a level message. When one kind is
 * requested while the other is showing, the tooltip is shrunk first and the request is replayed
 * from the close tween's completion callback.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

public class BetTooltip : MonoBehaviour
{
	public CenteredText DiamondCenteredText;
	public CenteredText LevelCenteredText;
	public Transform ScaleFrom;
	public GameObject RootTooltip;
	public tk2dTextMesh DiamondText;
	public tk2dTextMesh LevelText;

	/// <summary>
	/// Diamonds stay for 3 seconds; level messages use a fixed 2 seconds instead.
	/// </summary>
	const int ShowDurationSeconds = 3;

	enum Showing
	{
		Nothing,
		Diamonds,
		Level
	}

	Showing ShowType { get; set; }
	DateTime HideAtTime { get; set; }
	Action DelayedDiamondCall;

	void Awake()
	{
		ShowType = Showing.Nothing;
	}

	public void Hide()
	{
		if (ShowType == Showing.Nothing)
			return;

		// Dropping the pending diamond call keeps a hidden tooltip from reopening with diamonds.
		DelayedDiamondCall = null;

		CloseAnimation(null);
	}

	public void ShowDiamonds(double diamondAmount)
	{
		// my this-level code is preempting a diamond animation that should show instead
		if (ShowType == Showing.Level)
		{
			// The level message shrinks first; by the time the callback replays this call,
			// ShowType is Nothing, so the diamonds open with the grow animation.
			DelayedDiamondCall = null;
			CloseAnimation(() => ShowDiamonds(diamondAmount));
			return;
		}

		// If diamonds are already showing, only the text and deadline are refreshed, without
		// replaying the grow animation.
		if (ShowType == Showing.Nothing)
		{
			ShowType = Showing.Diamonds;
			OpenAnimation();
		}

		gameObject.SetActive(true);
		DiamondCenteredText.gameObject.SetActive(true);
		LevelCenteredText.gameObject.SetActive(false);
		DiamondText.text = "+" + Util.CreditFormat(diamondAmount);
		DiamondCenteredText.Recenter();

		HideAtTime = DateTime.Now + TimeSpan.FromSeconds(ShowDurationSeconds);
	}

	public void ShowLevel(int level, double diamonds)
	{
		// I'm preempting a diamond level up
		if (ShowType == Showing.Diamonds)
		{
			// The diamond display is closed first, and this level call is replayed when the shrink
			// completes.
			CloseAnimation(() => ShowLevel(level, diamonds));
			return;
		}

		if (ShowType == Showing.Nothing)
		{
			ShowType = Showing.Level;
			OpenAnimation();
		}

		gameObject.SetActive(true);
		DiamondCenteredText.gameObject.SetActive(false);
		LevelCenteredText.gameObject.SetActive(true);
		LevelText.text = "Level " + level;
		LevelCenteredText.Recenter();

		HideAtTime = DateTime.Now + TimeSpan.FromSeconds(2);

		// Two seconds later Update runs this; because ShowType is still Level, ShowDiamonds closes
		// the level message and reopens with the diamond amount.
		DelayedDiamondCall = () => ShowDiamonds(diamonds);
	}

	void Update()
	{
		if (ShowType == Showing.Nothing)
			return;

		if (RootTooltip == null)
			return;

		// Once the deadline passes, a pending diamond call runs once and is cleared; otherwise the
		// tooltip closes.
		if (DateTime.Now >= HideAtTime)
		{
			if (DelayedDiamondCall != null)
			{
				DelayedDiamondCall();
				DelayedDiamondCall = null;
			}
			else
			{
				CloseAnimation(null);
			}
		}
	}

	void OpenAnimation()
	{
		RootTooltip.transform.localScale = new Vector3(0, 0, 1);

		HOTween.To(RootTooltip.transform, 0.15f, new TweenParms()
			.Prop("localScale", new Vector3(1, 1, 1)));
	}

	void CloseAnimation(Action onComplete)
	{
		TweenParms props = new TweenParms()
			.Prop("localScale", new Vector3(0, 0, 1));

		if (onComplete != null)
		{
			props.OnComplete(() => onComplete());
		}

		HOTween.To(RootTooltip.transform, 0.16f, props);

		// ShowType is reset at once, before the shrink ends, so Update stops polling and the next
		// Show call starts a fresh open.
		ShowType = Showing.Nothing;
	}
}
