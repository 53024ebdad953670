/*
 * Runs a wheel-spin daily bonus: Init builds equal-sized wheel slices from the config's possible
 * results. A spin draws a weighted reward, works out the VIP share and sends the wheel to a stop
 * index. Update polls the wheel and starts AnimateWinnings once it stops, which counts up Bonus,
 * then Vip, then their total. The Bonus, Vip and Credits setters keep their texts in step with
 * each tween write.
 */
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DailyBonusWheelDialog : DialogView
{
	public tk2dTextMesh BonusText;
	public tk2dTextMesh VIPText;
	public tk2dTextMesh TotalText;
	public tk2dUIItem CollectButton;
	public tk2dUIItem SpinButton;
	public SpinningWheel WheelObj;
	public GameObject SpinVFX;
	public GameObject PostSpinVFX;
	/// <summary>
	/// Set by a spin and cleared once the winnings animation starts; m_hasFinished keeps the
	/// animation to one run per spin.
	/// </summary>
	private bool m_isSpinning;
	private int m_stopIndex;
	private bool m_hasFinished;
	public AudioClip DailyAudio;
	public AudioClip VIPAudio;
	public AudioClip TotalAudio;
	public AudioClip SpinSound;
	public GameObject Lights;
	public GameObject Frame;
	private DailyBonusWheelConfig Config;
	private List<MegaWheelPayout> Slices;
	private double credits;
	private double bonus;
	private double vip;
	public float Volume = 1f;
	public event Action OnClose;
	private void Awake()
	{
		this.VIPText.gameObject.transform.localScale = Vector3.zero;
		this.BonusText.gameObject.transform.localScale = Vector3.zero;
		this.TotalText.gameObject.transform.localScale = Vector3.zero;
		this.Lights.gameObject.SetActive(false);
	}
	private void Start()
	{
		this.SpinButton.OnClick += new Action(this.SpinButton_OnClick);
		this.CollectButton.OnClick += new Action(this.CollectButton_OnClick);
	}
	public void Init(DailyBonusWheelConfig config)
	{
		if (this.SpinVFX != null)
		{
			this.SpinVFX.SetActive(false);
		}
		if (this.PostSpinVFX != null)
		{
			this.PostSpinVFX.SetActive(false);
		}
		// Setting the values through the properties also resets their texts to zero.
		this.Bonus = 0.0;
		this.Vip = 0.0;
		this.Credits = 0.0;
		this.Config = config;
		this.Slices = new List<MegaWheelPayout>();
		foreach (DailyBonusResult current in config.PossibleResults)
		{
			MegaWheelPayout megaWheelPayout = new MegaWheelPayout();
			megaWheelPayout.BetMultiplier = current.CreditReward;
			megaWheelPayout.Weight = (double)current.Weight;
			if (current.IsJackpot)
			{
				megaWheelPayout.TextColor = config.JackpotColor;
			}
			else
			{
				megaWheelPayout.TextColor = config.TextColor;
			}
			// Every slice is the same size, so only Weight, through the config's weighted draw,
			// changes the odds.
			megaWheelPayout.SliceSize = 1.0;
			this.Slices.Add(megaWheelPayout);
		}
		// Upcasts each payout to a SpinningWheelSlice for the wheel.
		this.WheelObj.PopulateWheel(Enumerable.Select<MegaWheelPayout, SpinningWheelSlice>(this.Slices, (MegaWheelPayout x) => x).ToList<SpinningWheelSlice>());
	}
	private void CollectButton_OnClick()
	{
		HOTween.Kill(this);
		if (this.OnClose != null)
		{
			this.OnClose();
		}
		base.Close();
	}
	private void SpinButton_OnClick()
	{
		double weightedReward = this.Config.GetWeightedReward();
		this.Bonus = weightedReward;
		VIPTier vIPTierConfig = UserManager.Instance.User.GetVIPTierConfig();
		// The VIP share is the rounded product of the bonus and the tier percent; 1000 at 0.25
		// gives 250.
		this.Vip = Math.Round(this.Bonus * vIPTierConfig.DailyBonusPercent);
		// Takes the first slice whose reward equals the drawn value. The stop index is then moved
		// three slices on, wrapping: with 8 slices, a match at 6 stops at 1, and no match (-1)
		// stops at 2.
		this.m_stopIndex = this.Slices.FindIndex((MegaWheelPayout s) => s.BetMultiplier == weightedReward);
		this.m_stopIndex = (this.m_stopIndex + 3) % this.Slices.Count;
		this.WheelObj.SpinWheel(this.m_stopIndex, null);
		this.m_isSpinning = true;
		if (this.SpinVFX != null)
		{
			this.SpinVFX.SetActive(true);
		}
		this.SpinButton.gameObject.SetActive(false);
		this.CollectButton.gameObject.SetActive(false);
		SlotsAudioManager.Instance.Play(this.SpinSound, 1f, 0f, -1f, null);
		this.m_hasFinished = false;
	}
	/// <summary>
	/// Waits until the wheel reports it has stopped, then starts the winnings animation exactly
	/// once.
	/// </summary>
	private void Update()
	{
		if (!this.m_isSpinning)
		{
			return;
		}
		if (this.WheelObj.IsWheelSpinning() || this.m_hasFinished)
		{
			return;
		}
		if (!this.m_hasFinished)
		{
			this.AnimateWinnings();
		}
		this.m_hasFinished = true;
		this.m_isSpinning = false;
	}
	private void AnimateWinnings()
	{
		if (this.SpinVFX != null)
		{
			this.SpinVFX.SetActive(false);
		}
		if (this.PostSpinVFX != null)
		{
			this.PostSpinVFX.SetActive(true);
		}
		Sequence sequence = new Sequence();
		sequence.AppendInterval(0.5f);
		// Each step saves the real value, zeroes the property and tweens back up to it, so the
		// text counts up from zero.
		sequence.AppendCallback(delegate()
		{
			double currentValue = this.bonus;
			this.Bonus = 0.0;
			HOTween.To(this.BonusText.transform, 1f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.EaseOutBack));
			HOTween.To(this, 1f, new TweenParms().Prop("Bonus", new PlugDouble(currentValue)).Ease(EaseType.EaseInQuad));
			SlotsAudioManager.Instance.Play(this.DailyAudio, this.Volume, 0f, -1f, null);
		});
		sequence.AppendInterval(1.5f);
		sequence.AppendCallback(delegate()
		{
			double currentValue = this.vip;
			this.Vip = 0.0;
			HOTween.To(this.VIPText.transform, 1f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.EaseOutBack));
			HOTween.To(this, 1f, new TweenParms().Prop("Vip", new PlugDouble(currentValue)).Ease(EaseType.EaseInQuad));
			SlotsAudioManager.Instance.Play(this.VIPAudio, this.Volume, 0f, -1f, null);
		});
		sequence.AppendInterval(1.5f);
		sequence.AppendCallback(delegate()
		{
			HOTween.To(this.TotalText.transform, 1f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.EaseOutBack));
			// This runs at 3.5 s, after the Bonus and Vip tweens have finished at 1.5 s and 3.0 s,
			// so Vip + Bonus is the full total.
			HOTween.To(this, 1.6f, new TweenParms().Prop("Credits", new PlugDouble(this.Vip + this.Bonus)).Ease(EaseType.EaseInQuad).OnComplete(delegate()
			{
				this.CollectButton.gameObject.SetActive(true);
			}));
			SlotsAudioManager.Instance.Play(this.TotalAudio, this.Volume, 0f, -1f, null);
			this.Lights.gameObject.SetActive(true);
		});
		sequence.Play();
	}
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
	/// <summary>
	/// Tweened by name in AnimateWinnings; every write redraws BonusText.
	/// </summary>
	public double Bonus
	{
		get
		{
			return this.bonus;
		}
		set
		{
			this.bonus = value;
			this.BonusText.text = Util.CreditFormat(this.bonus, false, false, Util.DecimalFormat.NoDecimals, false);
			this.BonusText.Commit();
		}
	}
	public double Vip
	{
		get
		{
			return this.vip;
		}
		set
		{
			this.vip = value;
			this.VIPText.text = Util.CreditFormat(this.vip, false, false, Util.DecimalFormat.NoDecimals, false);
			this.VIPText.Commit();
		}
	}
}
