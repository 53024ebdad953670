/*
 * Sweepstakes intro dialog. Init wires the three buttons and records the intro as seen. Enter
 * closes the dialog and opens the purchase dialog through the scene's UILogic, Info opens the
 * active event's info page, and Close just dismisses it.
 */
using UnityEngine;
using System;

public class SweepstakesIntroDialog : DialogView
{
    public tk2dUIItem EnterButton;

    public tk2dUIItem InfoButton;

    public tk2dUIItem CloseButton;

	// Use this for initialization
	public void Init()
    {
        // Handlers are added on every call, so Init is meant to run once per dialog.
        if (EnterButton != null)
        {
            EnterButton.OnClick += EnterButton_OnClick;
        }

        if (InfoButton != null)
        {
            InfoButton.OnClick += InfoButton_OnClick;
        }

        if (CloseButton != null)
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }

        SweepstakesMananger.Instance.SeenIntro();
    }

    private void EnterButton_OnClick()
    {
        this.Close();
        UILogic logic = UnityEngine.Object.FindObjectOfType<UILogic>();
        if (logic != null)
        {
            logic.ShowPurchaseDialog("SweepstakesIntro", string.Empty, null, "MainPage");
        }
    }

    private void InfoButton_OnClick()
    {
        // Without an active sweepstakes, the button does nothing.
        SweepstakesEvent activeEvent = SweepstakesMananger.Instance.GetActiveSweepstakesOrNull();
        if (activeEvent != null)
        {
            Application.OpenURL(activeEvent.InfoUrl);
        }
    }

    private void CloseButton_OnClick()
    {
        this.Close();
    }
}
