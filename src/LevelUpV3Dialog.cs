/*
 * Runs a level-up banner that plays its sounds, raises OnComplete after a short delay, slides in
 * while two stars and the level image pop, and counts the reward text up to the credit grant. When
 * the slide-in ends it waits, slides back out and hides its content. Every tween goes into one
 * list, so calling Init again finishes and kills the previous run before starting a new one.
 */
using Engine;
using Holoville.HOTween;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelUpV3Dialog : MonoBehaviour
{
	public GameObject LevelImage;
	public GameObject StarLeft;
	public GameObject StarRight;
	public GameObject RewardObject;
	public tk2dTextMesh RewardTextMiddle;
	public tk2dTextMesh ResourceText;
	public GameObject Content;

	private int Credits;
	public event EventHandler OnComplete;
	private UILogic UI;

	public GameObject StartPosition;
	public float AnimateInPositionY;
	public float AnimateOutPositionY;
	public float AnimationOutZoomDuration;
	public float AnimationInZoomDuration;
	public float WaitTimeTillClose;
	public float CountMoneyTime;

	/// <summary>
	/// Tweened from its current value up to Credits, and Update copies it into the reward text
	/// every frame.
	/// </summary>
	public int displayRewardAmount { get; set; }

	private List<Tweener> Tweens;

	public void Start()
	{
		SetContentVisible(false);
	}

	public void Init(Level newLevel, bool hasNewBet, double newBet, UILogic ui, bool grantResource = false)
	{
		UI = ui;
		playSounds();

		if (grantResource && ResourceText != null)
		{
			ResourceText.text = newLevel.ResourceGrantAmount.ToString();
		}

		// The grant goes through its string form, so text that is not a whole number within int
		// range makes int.Parse throw.
		Credits = int.Parse(newLevel.CreditGrant + string.Empty);
		// OnComplete is raised 0.05s later by the coroutine, independently of the animation.
		StartCoroutine(CompleteEvent());

		ShowLevelUpGUI();
	}

	private void ShowLevelUpGUI()
	{
		InitTweens();
		Open();
		// Starts at the off-screen Y, at x 165 or at StartPosition's x and z when that object is
		// set.
		transform.localPosition = new Vector3(165, AnimateOutPositionY, -20);
		if (StartPosition != null)
		{
			transform.localPosition = new Vector3(StartPosition.transform.localPosition.x, AnimateOutPositionY, StartPosition.transform.localPosition.z);
		}
		Tweens.Add(HOTween.From(StarLeft.transform, AnimationInZoomDuration, new TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f)).Ease(EaseType.EaseOutBounce)));
		Tweens.Add(HOTween.From(StarRight.transform, AnimationInZoomDuration, new TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f)).Ease(EaseType.EaseOutBounce)));
		Tweens.Add(HOTween.From(LevelImage.transform, AnimationInZoomDuration, new TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f)).Ease(EaseType.EaseInBack)));
		Tweens.Add(HOTween.To(this, CountMoneyTime, "displayRewardAmount", Credits));
		// Slides to AnimateInPositionY; on completion OnClose schedules the wait-and-slide-out.
		Tweens.Add(HOTween.To(transform, AnimationInZoomDuration, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x, AnimateInPositionY, transform.localPosition.z))
		                      .Ease(EaseType.Linear).OnComplete(delegate(TweenEvent t)
      {
			OnClose();
		})));
	}

	private void InitTweens()
	{
		transform.position = new Vector3(transform.position.x, AnimateOutPositionY, transform.position.z);
		// The first call creates the list. Later calls complete each earlier tween so its target
		// reaches its end state, kill it, empty the list and stop a pending close.
		if (Tweens == null)
		{
			Tweens = new List<Tweener>();
		}
		else
		{
			int i = 0;
			int count = Tweens.Count;
			CompleteEvent();
			while (i < count)
			{
				Tweens[i].Complete();
				Tweens[i].Kill();
				i++;
			}
			Tweens.Clear();
			// Stopping by name works because OnClose starts this coroutine by the same string
			// name.
			StopCoroutine("CloseToaster");
		}
	}

	public void Update()
	{
		RewardTextMiddle.text = displayRewardAmount + string.Empty;
	}

	public void Open()
	{
		SetContentVisible(true);
	}

	private void SetContentVisible(bool visible)
	{
		if (Content != null)
		{
			Content.SetActive(visible);
		}
	}

	public void OnClose()
	{
		// Schedules the close only while both the object and its content are active.
		if (gameObject.activeSelf && Content != null && Content.activeSelf)
		{
			StartCoroutine("CloseToaster");
		}
	}

	private IEnumerator CloseToaster()
	{
		yield return new WaitForSeconds(WaitTimeTillClose);
		// Checks again after the wait, because the content may have been hidden in the meantime.
		if (gameObject.activeSelf && Content != null && Content.activeSelf)
		{
			// Added to Tweens so a new Init can complete this slide-out too.
			Tweens.Add(HOTween.To(transform, AnimationOutZoomDuration, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x, AnimateOutPositionY, transform.localPosition.z))
								  .Ease(EaseType.Linear).OnComplete(delegate(TweenEvent t)
			{
				SetContentVisible(false);
			})));
		}
	}

	private IEnumerator CompleteEvent()
	{
		yield return new WaitForSeconds(0.05f);
		if (OnComplete != null)
		{
			OnComplete(this, EventArgs.Empty);
		}
	}

	private void playSounds()
	{
		AudioClip levelUpSound = Resources.Load<AudioClip>("Audio/LevelUp");
		// A LevelUpMusic clip from the UX config replaces the default sound when it loads;
		// otherwise the default plays on the SFX mixer group.
		UXConfig configUX = PlatformConstants.GetConfig<UXConfig>();
		if (configUX != null && configUX.LevelUpMusic != null)
		{
			AudioClip levelMusic = Resources.Load<AudioClip>("Audio/" + configUX.LevelUpMusic);
			if (levelMusic != null)
			{
				levelUpSound = levelMusic;
			}
		}
		if (levelUpSound != null)
		{
			SlotsAudioManager.Instance.Play(
					levelUpSound,
					1f,
					0f,
					levelUpSound.length,
					SlotsAudioManager.Instance.GetMixerGroup("SFX")
				);
		}
		// The payout sound starts in the same call, so it overlaps the level-up sound.
		AudioClip rewardGranted = Resources.Load<AudioClip>("Audio/PayoutSound");
		if (rewardGranted != null)
		{
			SlotsAudioManager.Instance.Play(
					rewardGranted,
					1f,
					0f,
					rewardGranted.length,
					null
				);
		}
	}

	/// <summary>
	/// Reports whether any listener is subscribed to OnComplete.
	/// </summary>
	public bool HasLevelUpDialogCallBack()
	{
		return this.OnComplete != null;
	}
}
