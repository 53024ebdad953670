/*
 * Rate-a-machine survey. Five radio tabs set a rating from 1 to 5, and the action button becomes
 * active only after the first choice, when it turns yellow and shows the credit reward. Start
 * wires the buttons and reads the configured reward. Init sets the machine art and logs the view.
 * Collecting marks the machine as rated, grants and saves the credits, logs stats, raises OnAward
 * and plays the lobby coin effect. The X button stores the dismissal time and logs a cancel.
 */
using Engine;
using UnityEngine;
using System.Collections.Generic;
using System;

public class NPSDialog : DialogView
{

	public tk2dSlicedSprite Background;
	public tk2dSprite Image;
	public tk2dTextMesh TitleText;
	public tk2dTextMesh RewardText;
	public TabSet RadioButtons;
	public tk2dUIItem ActionButton;
	public tk2dUIItem XButton;

	public event System.Action OnAward;
	private System.Action ClickAction;
	private string MachineName;
	private double SpinCount;
	private int Rating;
	/// <summary>
	/// This default is used when the configured reward is negative.
	/// </summary>
	private double Reward = 3000;

	// Use this for initialization
	void Start () {
		XButton.OnClick += XButton_Click;

		// Set the action button as a Continue Type
		GenericButton actionbutton = ActionButton.GetComponent<GenericButton>();
		actionbutton.SetBackground("ui_button_chrome_gray");

		RadioButtons.TabClick += OnRadioButtonsClicked;

		// Config override or default 3000
		double reward = GameConfig.Instance.ManagedGameConfig.NPSSurveyReward;
		// Any non-negative value replaces the default, including 0. A value of −1 keeps 3000.
		if (reward >= 0)
		{
			Reward = reward;
		}

		if (RewardText != null)
		{
			RewardText.text = "Please Rate";
		}
	}

	public void Init(string machineName, double spinCount)
	{
		MachineName = machineName;
		SpinCount = spinCount;

		// A remote lobby card texture takes precedence over the sprite. If the key exists but its
		// texture is null, the image is left unchanged.
		if(Util.RemoteLobbyCardMap.ContainsKey(MachineName)) {
			Texture2D tex = Util.RemoteLobbyCardMap[MachineName];
			if (tex != null) {
				Tk2dUtil.SwitchToTexture(Image, tex);
			}
		} else {
			Image.SetSprite(MachineName);	
		}

		var logData = new Dictionary<string, object>() {
			{"machine", MachineName}
		};

		StatsManager.Instance.LogEvent("rateMachineDialogView", logData);
	}

	public void OnRadioButtonsClicked(object sender, TabEventArgs e)
	{
		OnRadioButtonClicked(e.Tab);
	}

	public void OnRadioButtonClicked(Tab tabClicked)
	{
		// A tab that is not among the first five gives a rating of 1.
		int rating = 1;
		if (tabClicked == RadioButtons.Tabs[0])
		{
			rating = 1;
		}
		else if (tabClicked == RadioButtons.Tabs[1])
		{
			rating = 2;
		}
		else if (tabClicked == RadioButtons.Tabs[2])
		{
			rating = 3;
		}
		else if (tabClicked == RadioButtons.Tabs[3])
		{
			rating = 4;
		}
		else if (tabClicked == RadioButtons.Tabs[4])
		{
			rating = 5;
		}

		Rating = rating;

		GenericButton actionbutton = ActionButton.GetComponent<GenericButton>();
		// The gray background works as a "not yet enabled" flag. Only the first choice subscribes
		// ActionButton_Click and turns the button yellow, so later choices just update Rating
		// without adding duplicate handlers.
		if (actionbutton.BackgroundId == "ui_button_chrome_gray")
		{
			ActionButton.OnClick += ActionButton_Click;
			actionbutton.SetBackground("ui_button_chrome_yellow");

			if (RewardText != null)
			{
				// The button label is cleared and the reward shown only when RewardText is
				// assigned.
				actionbutton.SetText(string.Empty);
				RewardText.text = "Collect " + Util.CreditFormat(Reward, false, false, Util.DecimalFormat.NoDecimals);
			}
		}
	}
	

	private void XButton_Click()
	{
		User user = UserManager.Instance.User;

		// The dismissal is stored as UTC seconds elapsed since DateTime.MinValue, in a double.
		double dismissedTime = DateTime.UtcNow.Subtract(DateTime.MinValue).TotalSeconds;
		user.SetResource("NPSDismissedTime", dismissedTime);

		StatsManager.Instance.LogEvent("rateMachineDialogCancel",
		  new Dictionary<string, object>() {
				{"machine", MachineName}
			}
		);

		OnClose();
	}

	private void ActionButton_Click()
	{
		User user = UserManager.Instance.User;

		// The rated flag is kept per machine: machine "X" gets resource "X_NPSRated" with count 1.
		user.UpdateResource(new Resource
		{
			Name = MachineName + "_NPSRated",
			Count = 1d
		});

		UserManager.Instance.User.Credits += Reward;
		UserManager.Instance.Save(true);

		StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "npsSurvey", Reward);

		StatsManager.Instance.LogEvent("rateMachineDialogCompleted",
		  new Dictionary<string, object>() {
				{"rating", Rating},
				{"machine", MachineName},
				{"spinsPriorToReview", SpinCount},
				{"isFeatured", UserManager.Instance.User.GetResource("isFeatured").Count == 1d},
			}
		);

		if (OnAward != null)
		{
			OnAward();
		}
		// If NPS has been collected, juice animation
		LobbyBaseBehaviour lob = (LobbyBaseBehaviour) FindObjectOfType(typeof(LobbyBaseBehaviour));
		// Unity's object test is false when no lobby is found, so the coin effect is skipped
		// outside the lobby.
		if (lob)
		{
				lob.EmitCoinDoobers();
		}

		OnClose();
	}

	private void OnClose()
	{
		Close();
	}

}
