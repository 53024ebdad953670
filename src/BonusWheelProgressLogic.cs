/*
 * Drives a lobby widget that shows progress toward a bonus wheel spin, active only while the
 * user's BonusWheelHourlyProgress experiment value is above zero. Start finds the lobby, sets the
 * lobby's collect requirement from the number of progress bars, and wires the button. Each Update
 * then spins the wheel graphic and rereads the BonusWheelProgressTrigger resource count to light
 * the bars and choose an hourly state. In replace mode that state decides which child panels show
 * and what the shared button does on click; otherwise only the collect button's sprites are
 * swapped.
 */
using UnityEngine;
using System;
using Engine;


public class BonusWheelProgressLogic : MonoBehaviour
{
	private const string BONUS_WHEEL_PROGRESS_EXPERIMENT = "BonusWheelHourlyProgress";
	public GameObject BonusWheelLobbyUI;
	private LobbyOrthoLogic Lobby { get; set; }
	public System.Collections.Generic.List<GameObject> ProgressBars;
	/// <summary>
	/// When true, this widget hides the lobby's default collect, rate-app and rewarded-video panels
	/// and takes over their role through the hourly states.
	/// </summary>
	public bool IsReplaceDefaultCollectButton;
	public tk2dUIItem ButtonUIItem;

	public GameObject HourlyReadyUI;
	public GameObject HourlyRateAppUI;
	public GameObject HourlyRewardedVideoUI;
	public tk2dTextMesh RemainingTimeText;
	public GameObject HourlySpinNowUI;
	public GameObject HourlyCollectedUI;
	public GameObject HourlyStatsUI;
	public GameObject Wheel;
	public GameObject DefaultCollectUI;
	public GameObject DefaultRateAppUI;
	public GameObject DefaultRewardedVideoUI;
	public tk2dSlicedSprite CollectButtonUp;
	public tk2dSlicedSprite CollectButtonDown;

	/// <summary>
	/// Last state passed to UpdateHourlyUI; ButtonUIItemClick reads it to decide the click action.
	/// </summary>
	private HourlyUIState CurrentHourlyUI { get; set; }

	private double HourlyCollected { get; set; }

	private enum HourlyUIState
	{
		Ready,
		SpinNow,
		Collected,
		RateApp,
		RewardedVideo,
	}

	void Start()
	{
		// Runs before Lobby is looked up, so the default panels are not toggled here; Update
		// repeats this call once the lobby is known.
		ActivateFeatureUI();

		if (Wheel == null || ProgressBars == null)
		{
			Debug.LogError("BonusWheelProgressLogic is used but prefabs not linked properly.");
		}

		Lobby = FindObjectOfType<LobbyOrthoLogic>();
		if (Lobby != null)
		{
			// One more than the bar count. With 4 bars the requirement is 5, and a count of 4
			// switches to the spin state.
			Lobby.WheelBonusCollectRequirement = ProgressBars.Count + 1;
		}
		InitRateApp();
		InitListeners();
	}

	private void ActivateFeatureUI()
	{
		if (IsActiveFeature())
		{
			ToggleDefaultBonusCollectUIVisible(false);
			BonusWheelLobbyUI.gameObject.SetActive(true);
		}
		else
		{
			ToggleDefaultBonusCollectUIVisible(true);
			BonusWheelLobbyUI.gameObject.SetActive(false);
		}
	}

	private bool IsActiveFeature()
	{
		if (UserManager.Instance.GetExperiment(BONUS_WHEEL_PROGRESS_EXPERIMENT) > 0)
		{
			return true;
		}
		return false;
	}

	private void InitRateApp()
	{
		if (HourlyRateAppUI != null && PlatformConstants.GetConfig<RateAppConfig>() != null)
		{
			Transform remainingTextTransform = HourlyRateAppUI.transform.Find("Text");
			if (remainingTextTransform != null)
			{
				// Replaces any assigned RemainingTimeText with the Text child of the rate-app
				// panel.
				RemainingTimeText = remainingTextTransform.GetComponent<tk2dTextMesh>();
			}
		}
	}

	void Update()
	{
		// Nothing is refreshed while the experiment is off, so the visibility set in Start stays
		// as it is.
		if (IsActiveFeature())
		{
			if (Wheel != null)
			{
				// Rotates about z at 50 degrees per second, scaled by frame time, in the negative
				// direction.
				Wheel.transform.Rotate(0, 0, (-50 * Time.deltaTime));
			}
			ActivateFeatureUI();
			UpdateView();
		}
	}

	private void InitListeners()
	{
		if (ButtonUIItem != null)
		{
			ButtonUIItem.OnClickUIItem += ButtonUIItemClick;
		}
	}

	private void ToggleDefaultBonusCollectUIVisible(bool visible)
	{
		if (Lobby != null && IsReplaceDefaultCollectButton)
		{
			if (DefaultCollectUI != null)
			{
				DefaultCollectUI.SetActive(visible);
			}

			if (DefaultRateAppUI != null)
			{
				DefaultRateAppUI.SetActive(visible);
			}

			if (DefaultRewardedVideoUI != null)
			{
				DefaultRewardedVideoUI.SetActive(visible);
			}
			// Tells the lobby to stop refreshing its own bottom hourly bonus display while the
			// default panels are hidden.
			Lobby.DisableBottomHourlyBonusUpdateGUI = !visible;
		}
	}

	public void UpdateView()
	{
		HourlyCollected = UserManager.Instance.User.GetResource("BonusWheelProgressTrigger").Count;

		UpdateBars(HourlyCollected);
		UpdateUI(HourlyCollected);
	}

	private void ButtonUIItemClick(tk2dUIItem item)
	{
		if (Lobby != null)
		{
			// Ready and SpinNow both open the lobby bonus flow; Collected has no click action.
			switch (CurrentHourlyUI)
			{
				case HourlyUIState.Ready:
				case HourlyUIState.SpinNow:
					Lobby.BonusButton_OnClick();
					break;
				case HourlyUIState.RateApp:
					RateAppDialogV2 rateAppDialog = Lobby.UI.DialogManager.CreateAndQueueDialog<RateAppDialogV2>("RateAppDialog_Step1", false, "DialogPrefabs/");
					rateAppDialog.Init("bonusWheel");
					break;
				case HourlyUIState.RewardedVideo:
					AdManager.Instance.MoPubListener.ShowDailyBonusRewardedVideo();
					break;
				default:
					break;
			}
		}
	}

	private void UpdateHourlyUI(HourlyUIState hourlyUIState)
	{
		if (HourlyReadyUI != null)
		{
			HourlyReadyUI.SetActive(false);
		}

		if (HourlySpinNowUI != null)
		{
			HourlySpinNowUI.SetActive(false);
		}

		if (HourlyCollectedUI != null)
		{
			HourlyCollectedUI.SetActive(false);
		}

		if (HourlyRateAppUI != null)
		{
			HourlyRateAppUI.SetActive(false);
		}

		if (HourlyStatsUI != null)
		{
			HourlyStatsUI.SetActive(false);
		}

		if (HourlyRewardedVideoUI != null)
		{
			HourlyRewardedVideoUI.SetActive(false);
		}

		// RemainingTimeText is used without a null check here and in the three waiting states, so
		// it must be assigned in the inspector or found by InitRateApp.
		RemainingTimeText.gameObject.SetActive(false);

		// Every panel is hidden first so only the chosen state's panels show. The waiting states
		// Collected, RateApp and RewardedVideo also refresh and show the countdown and the stats
		// panel.
		CurrentHourlyUI = hourlyUIState;
		switch (CurrentHourlyUI)
		{
			case HourlyUIState.Ready:
				if (HourlyReadyUI != null)
				{
					HourlyReadyUI.SetActive(true);
				}
				break;
			case HourlyUIState.Collected:
				UpdateTimer();
				if (HourlyCollectedUI != null)
				{
					HourlyCollectedUI.SetActive(true);
				}
				RemainingTimeText.gameObject.SetActive(true);
				if (HourlyStatsUI != null)
				{
					HourlyStatsUI.SetActive(true);
				}
				break;
			case HourlyUIState.SpinNow:
				if (HourlySpinNowUI != null)
				{
					HourlySpinNowUI.SetActive(true);
				}
				break;
			case HourlyUIState.RateApp:
				UpdateTimer();
				if (HourlyRateAppUI != null)
				{
					HourlyRateAppUI.SetActive(true);
				}
				RemainingTimeText.gameObject.SetActive(true);
				if (HourlyStatsUI != null)
				{
					HourlyStatsUI.SetActive(true);
				}
				break;
			case HourlyUIState.RewardedVideo:
				UpdateTimer();
				if (HourlyRewardedVideoUI != null)
				{
					HourlyRewardedVideoUI.SetActive(true);
				}
				RemainingTimeText.gameObject.SetActive(true);
				if (HourlyStatsUI != null)
				{
					HourlyStatsUI.SetActive(true);
				}
				break;
		}
	}

	private void UpdateButtonUI(double count)
	{
		string buttonUpSpriteName = "Button_Collect";
		string buttonDownSpriteName = "Button_Collect_Down";

		if (CollectButtonUp != null && CollectButtonDown != null)
		{
			// The spin sprites are used only when count is exactly one below the requirement, for
			// example 4 with a requirement of 5.
			if (Lobby != null && count == (Lobby.WheelBonusCollectRequirement - 1))
			{
				buttonUpSpriteName = "Button_SpinWheel";
				buttonDownSpriteName = "Button_SpinWheel_Down";
			}

			if (CollectButtonUp.Collection.GetSpriteIdByName(buttonUpSpriteName) > 1)
			{
				CollectButtonUp.SetSprite(buttonUpSpriteName);
			}

			if (CollectButtonDown.Collection.GetSpriteIdByName(buttonDownSpriteName) > 1)
			{
				CollectButtonDown.SetSprite(buttonDownSpriteName);
			}
		}
	}

	private void UpdateUI(double count)
	{
		if (IsReplaceDefaultCollectButton)
		{
			// States are chosen in priority order: a collectable bonus, then a rewarded video that
			// is available under the RewardedVideo2 experiment, then a due rate-app prompt, and
			// finally the plain collected countdown.
			if (Lobby != null && Lobby.CanCollectDailyBonus())
			{
				// A count at or above the requirement minus one means the next collect fills the
				// wheel, so spin is offered instead of a plain collect.
				if (Lobby != null && count >= (Lobby.WheelBonusCollectRequirement - 1))
				{
					UpdateHourlyUI(HourlyUIState.SpinNow);
				}
				else
				{
					UpdateHourlyUI(HourlyUIState.Ready);
				}
			}
			else if ((UserManager.Instance.GetExperiment("RewardedVideo2") == 1) &&
				 AdManager.Instance.MoPubListener.HasDailyBonusRewardedVideo())
			{
				UpdateHourlyUI(HourlyUIState.RewardedVideo);
			}
			// Show rate app if collect is on prompt frequency
			else if (Lobby != null && Lobby.CanShowRateApp())
			{
				UpdateHourlyUI(HourlyUIState.RateApp);
			}
			else
			{
				UpdateHourlyUI(HourlyUIState.Collected);
			}
		}
		else
		{
			UpdateButtonUI(count);
		}
	}

	private void UpdateTimer()
	{
		Engine.User user = UserManager.Instance.User;
		// The next reset is the last collection plus DailyBonusMinuteDuration minutes. Only the
		// Minutes and Seconds fields of the remainder are shown, so 7 min 5 s displays as 07:05.
		DateTime resetTime = user.LastCollection + TimeSpan.FromMinutes(user.DailyBonusMinuteDuration);

		TimeSpan remaining = resetTime - DateTime.Now;
		string remainingTimeString = String.Format("{0:00}:{1:00}", remaining.Minutes, remaining.Seconds);
		RemainingTimeText.text = remainingTimeString;
	}

	/// <summary>
	/// Updates the progress bars based on the counter value
	/// </summary>
	/// <param name="count">The current value of the progress aka collected daily bonuses.</param>
	private void UpdateBars(double count)
	{
		if (ProgressBars != null)
		{
			// Toggle active on every bar that precedes count position.
			for (int i = 0; i < ProgressBars.Count; i++)
			{
				// Bar i lights when i is below count: a count of 2 lights bars 0 and 1, and a
				// count of 0 lights none.
				ProgressBars[i].SetActive(i < count);
			}
		}
	}
}
