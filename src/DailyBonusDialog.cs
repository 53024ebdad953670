/*
 * Shows the daily bonus for a login streak and counts up the total the player collects. Init must
 * run before Open, because Open reads the streak, base, multiplier and VIP values that Init
 * stores. Open fills the texts, chooses the regular-day or milestone animation, and starts timed
 * tweens and sounds that end by tweening the Credits property to the total. The Credits and
 * AlphaTweenCounter setters redraw the UI whenever a tween writes to them. The Collect button
 * stays hidden until the Credits tween completes, and a Facebook login made from the dialog raises
 * the total again.
 */
using Engine;
using Facebook.Unity;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DailyBonusDialog : DialogView
{
	public tk2dTextMesh BonusText;
	public tk2dTextMesh MultiplierText;
	public tk2dTextMesh VIPText;
	public tk2dTextMesh FacebookBonusText;
	public tk2dTextMesh TotalText;
	public tk2dSprite TitleSprite;
	public GameObject StreakUnit;
	public tk2dTextMesh StreakText;
	public tk2dTextMesh StreakTextShadow;
	public GameObject LogoUnit;
	public tk2dUIItem FBConnectButton;
	public tk2dSprite FBNeonTrim;
	public GameObject FacebookSignIn;
	public List<tk2dSprite> DaySprites;
	public List<tk2dTextMesh> DayText;
	public List<tk2dTextMesh> DayTextRewards;
	public tk2dUIItem CollectButton;
	public AudioClip DailyAudio;
	public AudioClip MultiplierAudio;
	public AudioClip VIPAudio;
	public AudioClip TotalAudio;
	public GameObject Lights;
	public GameObject Frame;
	/// <summary>
	/// Count of leading day slots that AlphaTweenCounter fades; AnimateMilestones sets it to the
	/// milestone slot.
	/// </summary>
	private int m_day;
	private float m_alphaTweenCounter;
	protected int Streak;
	protected int Multiplier;
	protected double CreditBase;
	protected double VIPCredit;
	protected double TotalCredits;
	protected bool LongStreak;
	private double credits;
	public float Volume = 1f;
	/// <summary>
	/// Tween target on a 0–255 scale: each write sets the alpha of every sprite in a slot below
	/// m_day to value/255, so 127.5 gives alpha 0.5.
	/// </summary>
	public float AlphaTweenCounter
	{
		get
		{
			return this.m_alphaTweenCounter;
		}
		set
		{
			this.m_alphaTweenCounter = value;
			int slot = 0;
			foreach (tk2dSprite current in this.DaySprites)
			{
				if (slot < this.m_day)
				{
					tk2dSprite component = current.GetComponent<tk2dSprite>();
					component.color = new Color(1f, 1f, 1f, this.m_alphaTweenCounter / 255f);
				}
				slot++;
			}
		}
	}
	public event Action OnClose;
	/// <summary>
	/// Starts the streak unit, multiplier and VIP texts at zero scale so Open can grow them in with
	/// tweens.
	/// </summary>
	private void Awake()
	{
		if (this.StreakUnit != null && this.StreakUnit.gameObject != null)
		{
			this.StreakUnit.gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
			this.StreakUnit.gameObject.SetActive(false);
		}
		this.MultiplierText.gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
		this.VIPText.gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
		this.Lights.gameObject.SetActive(false);
		this.CollectButton.OnClick += new Action(this.CollectButton_OnClick);
	}
	private void Start()
	{
		// Users already on Facebook lose the sign-in panel; everyone else gets the connect
		// handler.
		if (this.FacebookSignIn != null && this.FBConnectButton != null)
		{
			if (UserManager.Instance.User.IsFBUser)
			{
				this.FacebookSignIn.SetActive(false);
			}
			else
			{
				this.FBConnectButton.OnClick += new Action(this.FBConnectButton_OnClick);
			}
		}
	}
	public void Init(int streakval, double creditBase, int multiplier, double vipCredit, double totalCredits, bool longStreak = false)
	{
		this.Streak = streakval;
		this.CreditBase = creditBase;
		this.Multiplier = multiplier;
		this.VIPCredit = vipCredit;
		this.TotalCredits = totalCredits;
		this.LongStreak = longStreak;
		// Logs the dialog opening only when the experiment value is above zero;
		// CollectButton_OnClick logs the matching close.
		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
		{
			PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>
			{
				{
					"domain",
					"lobby"
				},
				{
					"kingdom",
					"DailyBonus"
				},
				{
					"phylum",
					"open"
				}
			});
		}
	}
	/// <summary>
	/// Slot i shows CreditBase × (i + 1); with a base of 500 the slots read 500, 1000, 1500 and so
	/// on.
	/// </summary>
	private void FillDayTextRewards()
	{
		if (this.DayTextRewards != null && this.DayTextRewards.Count > 0)
		{
			for (int i = 0; i < this.DayTextRewards.Count; i++)
			{
				tk2dTextMesh tk2dTextMesh = this.DayTextRewards[i];
				if (tk2dTextMesh != null)
				{
					tk2dTextMesh.text = Util.CreditFormat(this.CreditBase * (double)(i + 1), false, false, Util.DecimalFormat.NoDecimals, false);
				}
			}
		}
	}
	public override void Open()
	{
		this.MultiplierText.text = "x" + this.Multiplier.ToString();
		this.BonusText.text = Util.CreditFormat(this.CreditBase, false, false, Util.DecimalFormat.NoDecimals, false);
		if (this.VIPText != null)
		{
			this.VIPText.text = Util.CreditFormat(this.VIPCredit, false, false, Util.DecimalFormat.NoDecimals, false);
		}
		if (this.FacebookBonusText != null)
		{
			this.FacebookBonusText.text = "+" + Util.CreditFormat(this.CreditBase, false, false, Util.DecimalFormat.NoDecimals, false);
		}
		this.TotalText.text = " ";
		this.FillDayTextRewards();
		// A multiplier above 6 plays the milestone animation. Otherwise a long streak shows the
		// sixth day, and any other streak shows its own day.
		if (this.Multiplier > 6)
		{
			this.AnimateMilestones(this.Streak);
		}
		else if (this.LongStreak)
		{
			this.AnimateRegularDays(6);
		}
		else
		{
			this.AnimateRegularDays(this.Streak);
		}
		// Streaks past day 6 swap the logo for the growing streak unit.
		if (this.Streak > 6 || this.LongStreak)
		{
			this.StreakUnit.gameObject.SetActive(true);
			HOTween.To(this.StreakUnit.transform, 2f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Delay(0.1f).Ease(EaseType.EaseOutBack));
			this.LogoUnit.gameObject.SetActive(false);
		}
		this.StreakText.text = "DAY " + this.Streak.ToString();
		this.StreakText.Commit();
		// Staggered delays reveal the multiplier at 1.9 s, the VIP text at 2.9 s and the total
		// count-up at 3.9 s, matching the sound sequence below.
		HOTween.To(this.MultiplierText.transform, 1f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Delay(1.9f).Ease(EaseType.EaseOutBack));
		HOTween.To(this.MultiplierText, 0.75f, new TweenParms().Prop("color", new Color(1f, 0.97f, 0.43f, 1f)).Delay(3f).Ease(EaseType.EaseInQuad));
		if (this.VIPText != null)
		{
			HOTween.To(this.VIPText.transform, 1f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Delay(2.9f).Ease(EaseType.EaseOutBack));
		}
		// Facebook users get CreditBase added on top of the total passed to Init.
		this.TotalCredits += ((!UserManager.Instance.User.IsFBUser) ? 0.0 : this.CreditBase);
		// HOTween writes the Credits property by name, so each step redraws TotalText; the Collect
		// button reappears only when the count-up finishes.
		HOTween.To(this, 1.6f, new TweenParms().Prop("Credits", new PlugDouble(this.TotalCredits)).Delay(3.9f).Ease(EaseType.EaseInQuad).OnComplete(delegate()
		{
			this.CollectButton.gameObject.SetActive(true);
		}));
		base.gameObject.SetActive(true);
		this.CollectButton.gameObject.SetActive(false);
		// The sounds play at 0.5, 1.5, 2.5 and 3.5 seconds after opening, each one second apart.
		Sequence sequence = new Sequence();
		sequence.AppendInterval(0.5f);
		sequence.AppendCallback(delegate()
		{
			SlotsAudioManager.Instance.Play(this.DailyAudio, this.Volume, 0f, -1f, null);
		});
		sequence.AppendInterval(1f);
		sequence.AppendCallback(delegate()
		{
			SlotsAudioManager.Instance.Play(this.MultiplierAudio, this.Volume, 0f, -1f, null);
		});
		sequence.AppendInterval(1f);
		sequence.AppendCallback(delegate()
		{
			SlotsAudioManager.Instance.Play(this.VIPAudio, this.Volume, 0f, -1f, null);
		});
		sequence.AppendInterval(1f);
		sequence.AppendCallback(delegate()
		{
			SlotsAudioManager.Instance.Play(this.TotalAudio, this.Volume, 0f, -1f, null);
			this.Lights.gameObject.SetActive(true);
		});
		sequence.Play();
	}
	/// <summary>
	/// Runs after a successful Facebook login from the dialog: it hides the sign-in panel, shows
	/// the neon trim and counts the total up again.
	/// </summary>
	private void FBLoginOpen()
	{
		this.FacebookSignIn.SetActive(false);
		this.FBNeonTrim.gameObject.SetActive(true);
		// The total is rebuilt as CreditBase × (Streak + 1) + VIPCredit; a base of 1000, a streak
		// of 3 and VIP of 200 give 4200.
		this.TotalCredits = this.CreditBase * (double)(this.Streak + 1) + this.VIPCredit;
		SlotsAudioManager.Instance.Play(this.TotalAudio, this.Volume, 0f, -1f, null);
		HOTween.To(this, 1.6f, new TweenParms().Prop("Credits", new PlugDouble(this.TotalCredits)).Delay(0f).Ease(EaseType.EaseInQuad).OnComplete(delegate()
		{
			this.CollectButton.gameObject.SetActive(true);
		}));
		HOTween.To(this.FBNeonTrim.transform, 1f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Delay(0.1f).Ease(EaseType.EaseOutBack));
	}
	/// <summary>
	/// Shows only the sprite for the given day and plays a pop-and-tilt that settles at 1.25 scale.
	/// </summary>
	private void AnimateRegularDays(int day)
	{
		foreach (tk2dSprite current in this.DaySprites)
		{
			current.gameObject.SetActive(false);
		}
		// Days past 6 stay on the last regular slot: day 3 maps to slot 2 and day 9 to slot 5. The
		// day must be at least 1, or the index is negative.
		int index = Mathf.Min(day - 1, 5);
		tk2dSprite tk2dSprite = this.DaySprites[index];
		tk2dSprite.gameObject.SetActive(true);
		HOTween.To(tk2dSprite.transform, 1f, new TweenParms().Prop("localScale", new Vector3(2f, 2f, 2f)).Delay(0.25f).Ease(EaseType.EaseInBack));
		HOTween.To(tk2dSprite.transform, 1f, new TweenParms().Prop("localRotation", new Vector3(0f, 0f, 10f)).Delay(0.25f).Ease(EaseType.EaseInBack));
		HOTween.To(tk2dSprite.transform, 1f, new TweenParms().Prop("localScale", new Vector3(1.25f, 1.25f, 1.25f)).Delay(1.5f).Ease(EaseType.EaseOutBack));
		HOTween.To(tk2dSprite.transform, 1f, new TweenParms().Prop("localRotation", new Vector3(0f, 0f, 0f)).Delay(1.5f).Ease(EaseType.EaseOutBack));
	}
	/// <summary>
	/// The sprites before slot milestoneSlot fly off and fade out, slot milestoneSlot is left
	/// visible and the rest are hidden. Day 14, 21 or 30 maps to slots 7, 8 or 9, and any other day
	/// to slot 6. DaySprites needs more entries than milestoneSlot for the milestone sprite to show.
	/// </summary>
	private void AnimateMilestones(int day)
	{
		int milestoneSlot = 6;
		switch (day)
		{
		case 14:
			milestoneSlot = 7;
			break;
		case 21:
			milestoneSlot = 8;
			break;
		case 30:
			milestoneSlot = 9;
			break;
		}
		float d = 2f;
		float flyOffDelay = 0.25f;
		if (this.Frame != null && this.Frame.gameObject != null)
		{
			this.Frame.SetActive(false);
		}
		int slot = 0;
		System.Random random = new System.Random();
		foreach (tk2dSprite current in this.DaySprites)
		{
			if (slot < milestoneSlot)
			{
				// The true flag makes these offsets relative to each sprite's current transform.
				// Random.Next excludes its upper bound, so the scale offsets are 2 or 3.
				HOTween.To(current.transform, d, new TweenParms().Prop("position", new Vector3((float)random.Next(-1200, 1200), (float)random.Next(-1200, 1200), 0f), true).Delay(flyOffDelay).Ease(EaseType.EaseOutExpo));
				HOTween.To(current.transform.transform, d, new TweenParms().Prop("localScale", new Vector3((float)random.Next(2, 4), (float)random.Next(2, 4), 0f), true).Delay(flyOffDelay).Ease(EaseType.EaseOutExpo));
				HOTween.To(current.transform.transform, d, new TweenParms().Prop("rotation", new Vector3((float)random.Next(0, 480), 0f, (float)random.Next(0, 720)), true).Delay(flyOffDelay).Ease(EaseType.EaseOutExpo));
			}
			else if (slot == milestoneSlot)
			{
				current.gameObject.SetActive(true);
			}
			else
			{
				current.gameObject.SetActive(false);
			}
			slot++;
		}
		// The fade runs through the AlphaTweenCounter setter, taking the sprites before the
		// milestone slot from 255 to 0 while they fly off.
		this.m_day = milestoneSlot;
		this.m_alphaTweenCounter = 255f;
		HOTween.To(this, d, new TweenParms().Prop("AlphaTweenCounter", 0).Delay(flyOffDelay).Ease(EaseType.EaseOutExpo));
	}
	private void CollectButton_OnClick()
	{
		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
		{
			PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>
			{
				{
					"domain",
					"lobby"
				},
				{
					"kingdom",
					"DailyBonus"
				},
				{
					"phylum",
					"close"
				}
			});
		}
		// Stops the tweens that write to this dialog's Credits and AlphaTweenCounter properties
		// before listeners are notified and the dialog closes.
		HOTween.Kill(this);
		if (this.OnClose != null)
		{
			this.OnClose();
		}
		base.Close();
	}
	private void FBConnectButton_OnClick()
	{
		base.StartCoroutine(this.LogInToFBRoutine());
	}
	/// <summary>
	/// The login callback clears the captured flag, and the coroutine polls once per frame until it
	/// does. Only a logged-in result goes on to FBLoginOpen.
	/// </summary>
	private IEnumerator<object> LogInToFBRoutine()
	{
		bool waitingForFBAuth = true;
		FB.LogInWithReadPermissions(new List<string>
		{
			"public_profile",
			"email",
			"user_friends"
		}, delegate(ILoginResult r)
		{
			waitingForFBAuth = false;
			Debug.Log("FB Login Result is " + r.Error + " " + r.RawResult);
			// The user's Facebook flag follows the SDK's login state, whatever the result.
			UserManager.Instance.User.IsFBUser = FB.IsLoggedIn;
			if (FacebookManager.Instance.LocalUser == null)
			{
				FacebookManager.Instance.LoadRemoteOrCachedUser(null);
			}
		});
		while (waitingForFBAuth)
		{
			yield return null;
		}
		if (UserManager.Instance.User.IsFBUser)
		{
			this.FBLoginOpen();
		}
		yield break;
	}
	/// <summary>
	/// HOTween tweens this property by name, and every write reformats and commits TotalText.
	/// </summary>
	public double Credits
	{
		get
		{
			return this.credits;
		}
		set
		{
			this.credits = value;
			this.TotalText.text = Util.CreditFormat(this.credits, false, false, Util.DecimalFormat.NoDecimals, false);
			this.TotalText.Commit();
		}
	}
}
