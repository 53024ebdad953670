/*
 * Drives the in-game admin panel as a lazily created singleton. Init must run before Update,
 * because it builds the logger, the blocker and one page for every AdminState except OFF. Each
 * Update sets the GUI font sizes from the screen width. It then either draws a launcher button
 * that switches State to HOME, or shows the blocker and the page mapped to the current State.
 * Because it calls GUI.Button and GUI.skin, Update is only valid inside Unity's OnGUI pass.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class AdminController
{
	private const int FONT_RATIO = 40;

	private static AdminController instance;

	private const string LAUNCHER_TEXT = "A\nD\nM\nI\nN";

	private const string SMALL_LAUNCHER_TEXT = "Admin";

	/// <summary>
	/// Computed once, at type initialization, from the screen size at that moment: a strip at the
	/// right edge, one twentieth of the width wide and the middle third of the height tall. For
	/// 1920x1080, integer division gives x 1824, y 360, width 96 and height 360.
	/// </summary>
	private static readonly Rect LAUNCHER_DIMENSION = new Rect(Screen.width - Screen.width / 20, Screen.height / 3, Screen.width / 20, Screen.height / 3);

	/// <summary>
	/// A 70x30 pixel button anchored to the bottom-right corner, also fixed at type initialization.
	/// </summary>
	private static readonly Rect SMALL_LAUNCHER_DIMENSION = new Rect(Screen.width - 70, Screen.height - 30, 70f, 30f);

	private AdminLogger Logger;

	private AdminBlocker Blocker;

	private Dictionary<AdminState, AdminPage> Pages;

	public UILogic UI;

	public AdminState State;

	public SlotConfig MachineConfig { get { return UI.CurrentSlotMachineUI != null ? UI.CurrentSlotMachineUI.SlotConfig : null; } }

	public bool LargeAdminButton;

	public static AdminController Instance
	{
		get
		{
			return instance ?? (instance = new AdminController());
		}
	}

	public AdminController Init(UILogic ui)
	{
		UI = ui;
		State = AdminState.OFF;
		LargeAdminButton = true;
		InitLogger();
		InitBlocker();
		InitPages();
		return this;
	}

	public void Update()
	{
		SetGUIStyle();
		if (State == AdminState.OFF)
		{
			ShowOffState();
		}
		else
		{
			ShowPage();
		}
	}

	private void SetGUIStyle()
	{
		// Font size scales linearly with width. 40 to the power 1.05 is about 48.1, so a
		// 1920-pixel-wide screen gives 1920 / 48.1, about 39.9, which rounds to 40.
		int fontSize = (int)Mathf.Round((float)Screen.width / Mathf.Pow(FONT_RATIO, 1.05f));
		GUI.skin.label.fontSize = fontSize;
		GUI.skin.button.fontSize = fontSize;
		GUI.skin.textField.fontSize = fontSize;
		GUI.skin.textArea.fontSize = fontSize;
		GUI.skin.box.fontSize = fontSize;
	}

	private void InitLogger()
	{
		Logger = new AdminLogger();
	}

	private void InitBlocker()
	{
		Blocker = new AdminBlocker();
	}

	private void InitPages()
	{
		Pages = new Dictionary<AdminState, AdminPage>();
		// Pages are keyed by enum value. OFF gets no page, and any value without a case is only
		// logged, which leaves ShowPage to log again on every frame spent in that state.
		foreach (AdminState value in Enum.GetValues(typeof(AdminState)))
		{
			switch (value)
			{
			case AdminState.HOME:
				Pages[value] = new AdminHomePage(this);
				break;
			case AdminState.PLAYER_DATA:
				Pages[value] = new AdminPlayerDataPage(this);
				break;
			case AdminState.GAMEPLAY:
				Pages[value] = new AdminGameplayPage(this);
				break;
			case AdminState.INCENTIVE:
				Pages[value] = new AdminIncentivePage(this);
				break;
			case AdminState.PROMOTION_EVENTS:
				Pages[value] = new AdminPromotionEvents(this);
				break;
			case AdminState.MISC:
				Pages[value] = new AdminMiscPage(this);
				break;
			case AdminState.EXPERIMENTS:
				Pages[value] = new AdminExperimentsPage(this);
				break;
			case AdminState.ADS:
				Pages[value] = new AdminAdsPage(this);
				break;
			case AdminState.LOG:
				Pages[value] = new AdminLogPage(this, Logger);
				break;
			case AdminState.SCRATCHERS:
				Pages[value] = new AdminScratchersPage(this);
				break;
			case AdminState.VIDEO_RECORDING:
				Pages[value] = new AdminVideoRecordingPage(this);
				break;
			case AdminState.PICK_SYMBOLS:
				Pages[value] = new AdminPickSymbolsPage(this);
				break;
			case AdminState.GAME_DATA:
				Pages[value] = new AdminGameDataPage(this);
				break;
			case AdminState.SALES:
				Pages[value] = new AdminSalesPage(this);
				break;
			case AdminState.ADVENT_CALENDAR:
				Pages[value] = new AdminAdventCalendarPage(this);
				break;
			case AdminState.MISSIONS:
				Pages[value] = new AdminMissionPage(this);
				break;
			case AdminState.OFF:
				break;
			default:
				Log("Attempting to initialize unknown state: " + value);
				break;
			}
		}
	}

	private void ShowOffState()
	{
		// The blocker is hidden on every frame spent in the OFF state and shown on every page
		// frame, so it exists exactly while a page is up.
		Blocker.Hide();
		if (LargeAdminButton)
		{
			if (GUI.Button(LAUNCHER_DIMENSION, "A\nD\nM\nI\nN"))
			{
				State = AdminState.HOME;
			}
		}
		else if (GUI.Button(SMALL_LAUNCHER_DIMENSION, "Admin"))
		{
			State = AdminState.HOME;
		}
	}

	private void ShowPage()
	{
		Blocker.Show();
		if (!Pages.ContainsKey(State))
		{
			Log("Attempting to show unknown state " + State);
		}
		else
		{
			Pages[State].Show();
		}
	}

	private void Log(string message)
	{
		Debug.LogWarning("[ADMIN]: " + message);
	}

	public bool ShouldShowMachineHUD()
	{
		// The indexer throws if Init has not run; the as-cast yields null, and so false, if the
		// GAMEPLAY entry is some other page type.
		AdminGameplayPage adminGameplayPage = Pages[AdminState.GAMEPLAY] as AdminGameplayPage;
		if (adminGameplayPage != null)
		{
			return adminGameplayPage.ShowMachineHud && MachineConfig != null;
		}
		return false;
	}

	public bool ShouldShowInflowOutflow()
	{
		AdminGameplayPage adminGameplayPage = Pages[AdminState.GAMEPLAY] as AdminGameplayPage;
		if (adminGameplayPage != null)
		{
			return adminGameplayPage.ShowInflowOutflow && MachineConfig != null;
		}
		return false;
	}
}
