/*
 * Runs a bonus wheel for a credit purchase: the player spins a wheel built from the active sale's
 * table and collects the base credits scaled by the winning slice. The WheelSale experiment picks
 * one of two modes. In percentage mode the slices add a discount to the base. In multiplier mode
 * the slices multiply a base that Init has already raised by the sale's discount. Init builds the
 * slices and hides both buttons, Open reveals the spin button, and a spin asks
 * SpinningWheelDialogRoot for a result and spins to its slice. Update then waits for the wheel to
 * stop and runs the end sequence, and collect grants the reward and closes the dialog.
 */
using Engine;
using Engine.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;
using Holoville.HOTween.Core;

public class SpinningWheelDialog : DialogView
{
	public SpinningWheel WheelObj;
	public tk2dUIItem SpinButton;
	public tk2dUIItem CollectButton;
	public AudioSource SpinSound;
	public GameObject WinAnimation;

	/// <summary>
	/// Added to the chosen slice index before spinning and wrapped modulo the slice count.
	/// </summary>
	public int AdjustSliceIndex;

	public tk2dTextMesh Multiplier;
	public tk2dTextMesh TotalCredits;
	/// <summary>
	/// Holds one slice per sale-table option, in table order.
	/// </summary>
	private List<SaleWheelSlice> m_config;
	private SpinningWheelDialogRoot m_root;
	/// <summary>
	/// Together with m_hasFinished, this lets Update run the end sequence once per spin.
	/// </summary>
	private bool m_isSpinning;
	private int m_stopIndex;
    private double m_baseCredits;
    private bool m_hasFinished;

	private Action m_OnClose;
	private Sale m_sale;
	private Resource m_reward;
    private bool MultiplierWheel = false;


    private double m_bonus;
    /// <summary>
    /// Tweened by name. In percentage mode each value is truncated, so 25.7 shows as "25%";
    /// multiplier mode keeps the fraction and adds " x".
    /// </summary>
    public double Bonus
    {
        get { return m_bonus; }
        set {
            if (MultiplierWheel)
            {
                m_bonus = value;
                Multiplier.text = m_bonus.ToString() + " x";
            }
            else
            {
                m_bonus = (int)value;
                Multiplier.text = m_bonus.ToString() + "%";
            }
        }
    }

    private double m_total;
    /// <summary>
    /// Also tweened by name; each set truncates to a whole credit before formatting.
    /// </summary>
    public double Total
    {
        get { return m_total; }
        set {
			m_total = (int)value;
			TotalCredits.text = Util.CreditFormat(m_total);
		}
    }

	public event Action OnComplete;
	/// <summary>
	/// Needs an active sale from SaleManager. In multiplier mode the base is raised here: 1000
	/// credits at a 0.5 discount becomes 1500 before any spin.
	/// </summary>
	public void Init(double credits, Action onClose = null)
    {
        MultiplierWheel = (UserManager.Instance.GetExperiment("WheelSale") == (int)ExperimentWrapper.WheelSale.MULT);

        CollectButton.gameObject.SetActive(false);
        SpinButton.gameObject.SetActive(false);

        // Adds to any earlier onClose; every added callback runs in Close.
        m_OnClose += onClose;
        m_sale = SaleManager.Instance.ActiveSale;
        Bonus = 0;

		//Calculate base credits. If in the Multiple experiment, let us bump up whatever the multiplier is.
		m_baseCredits = credits;

        if (MultiplierWheel)
        {
            m_baseCredits = m_baseCredits * (1 + m_sale.PercentageDiscount);
            Multiplier.text = string.Empty;
        }

        Total = m_baseCredits;
		m_root = new SpinningWheelDialogRoot(m_sale.SaleTable);
		m_config = new List<SaleWheelSlice>();
		foreach (SaleConfigOption option in m_sale.SaleTable)
		{
			// Every slice gets the same size and starts with white text.
			m_config.Add( new SaleWheelSlice() { PercentageDiscount = option.PercentageDiscount, TextColor = "255:255:255:255", SliceSize = 1 });
		}
		
        
        
		SpinButton.OnClick += SpinButton_OnClick;
		CollectButton.OnClick += CollectButton_OnClick;
		
		// The copy holds the same slice objects, so recolouring the last one to yellow also
		// changes that entry in m_config.
		var configOptions = new List<SpinningWheelSlice>(m_config.Select(x=>x).ToList());
		var last = configOptions.Last();
		last.TextColor = "255:214:0:255";
		
        

		WheelObj.PopulateWheel(configOptions);
        StatsManager.Instance.LogEvent("PurchaseWheelDialogView", new Dictionary<string, object> { { "baseCredits", credits} });
	}

    public override void Open()
    {
        if (MultiplierWheel)
        {
            SpinButton.gameObject.SetActive(true);
        }
        else
        {
            // Percentage mode first shows the sale's own discount. After 1.5 s, Bonus and Total
            // count up over 1.5 s to the discount and to base × (1 + discount). Both labels then
            // spring back from a shrunken scale starting at 3.05 s. The spin button appears when
            // the Total spring ends, about 4 s in.
            HOTween.To(this, 1.5f,
                new TweenParms()
                    .Prop("Bonus", new PlugDouble(m_sale.PercentageDiscount * 100))
                    .Delay(1.5f)
                    .Ease(EaseType.Linear)
                    .OnComplete(() =>
                    {
                        Multiplier.transform.localScale = new Vector3(.5f, .5f, .5f);
                    }));
            HOTween.To(Multiplier.transform, 1.0f, new TweenParms()
                   .Prop("localScale", new Vector3(1, 1, 1))
                   .Delay(3.05f)
                   .Ease(EaseType.EaseOutElastic));

            HOTween.To(this, 1.5f, new TweenParms()
                       .Prop("Total", new PlugDouble(m_baseCredits * (1 + m_sale.PercentageDiscount)))
                       .Delay(1.5f)
                       .Ease(EaseType.Linear)
                       .OnComplete(() =>
                       {
                           TotalCredits.transform.localScale = Vector3.zero;
                       }));
            HOTween.To(TotalCredits.transform, 1.0f, new TweenParms()
                       .Prop("localScale", new Vector3(1, 1, 1))
                       .Delay(3.05f)
                       .Ease(EaseType.EaseOutElastic)
                    .OnComplete(() =>
                    {
                        SpinButton.gameObject.SetActive(true);
                    }));
        }
        base.Open();
    }
	
	private void ResetWheel()
	{
		m_isSpinning = false;
		this.WheelObj.ResetWheel();
	}
	
	private void SpinButton_OnClick()
	{
        SpinButton.gameObject.SetActive(false);

        //The chosen sale option.
        var money = m_root.GetResult();
        
        //Find the wheel slice that has the proper money result.
		var result = m_config.FirstOrDefault(s => s.PercentageDiscount == money.PercentageDiscount);
        // Slices are matched by discount value, so when values repeat, the first matching slice is
        // used.
        m_stopIndex = m_config.IndexOf(result);

		// Wraps the adjusted index into range. With 6 slices, index 4 and AdjustSliceIndex 3 give
		// (4+3+6)%6 = 1. Adding the count keeps the result non-negative for offsets down to minus
		// the count.
		this.WheelObj.SpinWheel((m_stopIndex + AdjustSliceIndex + m_config.Count) % m_config.Count, () => { });
		m_isSpinning = true;
		SlotsAudioManager.Instance.Play(SpinSound, 1.0f);
        m_hasFinished = false;

        StatsManager.Instance.LogEvent("PurchaseWheelDialogClick", new Dictionary<string, object> { { "bonus",  result.PercentageDiscount} });
	}
	
	/// <summary>
	/// Polls every frame and does nothing until a spin has started and the wheel reports that it
	/// has stopped.
	/// </summary>
	private void Update()
	{
		if(m_isSpinning == false)
		{
			return;
		}
		
		if(WheelObj.IsWheelSpinning() == true)
		{
			return;
		}

        if(!m_hasFinished)
        {
            m_hasFinished = true;
            this.m_isSpinning = false;
		    GameOver();
        }
	}

	public void GameOver()
	{
		if(WinAnimation != null)
		{
			WinAnimation.SetActive(true);
		}

		if (MultiplierWheel)
		{
			EndSequenceMultiplier();
		}
		else
		{
            EndSequencePercent();
		}
	}

	public void EndSequencePercent()
	{
		var result = (SaleWheelSlice)m_config[m_stopIndex];
		Double bonus = result.PercentageDiscount;
        // The percentage reward adds the slice discount to the base: 1000 credits on a 0.25 slice
        // gives 1250.
        m_reward = new Resource { Name = "Credits", Count = m_baseCredits * (1 + bonus)};

        
        HOTween.To(this, 2.0f,
                       new TweenParms()
                           .Prop("Bonus", new PlugDouble(bonus * 100))
                           .Ease(EaseType.Linear)
                           .OnComplete(() =>
                           {
                               Multiplier.transform.localScale = new Vector3(-1f, -1f, -1f);
                           }));
        // The negative scale set when the count ends flips the label; this elastic tween springs
        // it back to normal size starting at 2.05 s.
        HOTween.To(Multiplier.transform, 3.0f, new TweenParms()
               .Prop("localScale", new Vector3(1, 1, 1))
               .Delay(2.05f)
               .Ease(EaseType.EaseOutElastic));


        HOTween.To(this, 2.0f,
                   new TweenParms()
                       .Prop("Total", new PlugDouble(m_reward.Count))
                       .Ease(EaseType.Linear)
                       .OnComplete(() =>
                       {
                           TotalCredits.transform.localScale = new Vector3(-1f, -1f, -1f);
                       }));
        HOTween.To(TotalCredits.transform, 3.0f, new TweenParms()
                   .Prop("localScale", new Vector3(1, 1, 1))
                   .Delay(2.05f)
                   .Ease(EaseType.EaseOutElastic)
                   .OnComplete(() =>
                   {
                       CollectButton.gameObject.SetActive(true);
                   }));


		SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1.0f); 
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip, 1.0f); 
	}

    public void EndSequenceMultiplier()
    {
        var result = (SaleWheelSlice)m_config[m_stopIndex];
        Double bonus = result.PercentageDiscount;
        // The multiplier reward scales the already raised base by the slice value: a base of 1500
        // on a 3 slice gives 4500.
        m_reward = new Resource { Name = "Credits", Count = m_baseCredits * bonus };

        Bonus = bonus;

        HOTween.To(this, 2.0f,
                   new TweenParms()
                       .Prop("Total", new PlugDouble(m_reward.Count))
                       .Ease(EaseType.Linear)
                       .OnComplete(() =>
                       {
                           TotalCredits.transform.localScale = new Vector3(-1f, -1f, -1f);
                       }));
        HOTween.To(TotalCredits.transform, 3.0f, new TweenParms()
                   .Prop("localScale", new Vector3(1, 1, 1))
                   .Delay(2.05f)
                   .Ease(EaseType.EaseOutElastic)
                   .OnComplete(() =>
                   {
                       CollectButton.gameObject.SetActive(true);
                   }));
        SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1.0f); 
    }

	private void CollectButton_OnClick()
	{
		// The collect button appears only after an end sequence, so m_reward has been set by the
		// time this runs.
		UserManager.Instance.User.UpdateResource(m_reward);

        StatsManager.Instance.LogEvent("PurchaseWheelDialogClose", new Dictionary<string, object> { { "totalCredits", m_reward.Count} });

		SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip, 1.0f); 
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/DailyWin") as AudioClip, 1.0f);

		//Update credit display
		var lobby = FindObjectOfType<LobbyOrthoLogic>();
		// In the lobby, this refreshes the lobby's credit view. Otherwise it rolls the current
		// slot machine's credit display to the new balance over two seconds.
		if (lobby != null)
		{
			lobby.StartCreditView();
		}
        else
        {
            var UI = FindObjectOfType<UILogic>();
            if (UI != null)
            {
                if (UI.CurrentSlotMachineUI != null)
                {
                    UI.CurrentSlotMachineUI.UpdateCreditsManual(UserManager.Instance.User.Credits, 2.0f);
                }
            }
        }

            
		Close();
	}
	
	public override void Close()
	{
		if(m_OnClose != null)
		{
			m_OnClose();
		}
		
		base.Close();
	}
	
	/// <summary>
	/// Clears the spinning flag and resets the wheel each time the dialog is enabled.
	/// </summary>
	void OnEnable()
	{
		ResetWheel();
	}
}

public class SaleWheelSlice : Engine.SpinningWheelSlice
{
	public double PercentageDiscount;

	/// <summary>
	/// Reads the experiment on every call, so the label follows the current WheelSale setting: 3
	/// shows "3x" in multiplier mode, and 0.25 shows "25%" otherwise.
	/// </summary>
	public override string GetText()
	{
        if (UserManager.Instance.GetExperiment("WheelSale") == (int)ExperimentWrapper.WheelSale.MULT)
        {
            return PercentageDiscount.ToString() + "x";
        }
        else
        {
		    return ((int)(PercentageDiscount * 100)).ToString() + "%";
        }
	}
}
