/*
 * Sets up the machine UI for the web view game from Start: it wires the menu, spin, sale,
 * challenge and lobby buttons to the shared UILogic handlers and hides the double-or-nothing
 * button.
 */
using System;
public class HTML5SpecificUI : ClassicMachineSpecificUI
{
  private void Start()
  {
    Init();
  }

  public override void Init()
    {
        base.Init();
        UI = UnityEngine.Object.FindObjectOfType<UILogic>();
        if (MenuButton != null)
        {
            MenuButton.OnUp += UIMenuClicked;
        }
        if (SpinButton != null)
        {

            // Spin presses reach UILogic first and then this class's own handlers, in subscription
            // order.
            SpinButton.OnDown += UI.UISpin_Down;
            SpinButton.OnDown += OnSpinDown;
            SpinButton.OnUp += UI.UISpin_Up;
            SpinButton.OnUp += OnSpinUp;
        }
        if (DoubleOrNothingButton != null)
        {
            DoubleOrNothingButton.gameObject.SetActive(false);
        }
        if (SaleHUDButton != null)
        {
            SaleHUDButton.OnClick += UI.UIShowPurchaseDialog;
        }
        if (ChallengeUI != null)
        {
          ChallengeUI.OnClick += ChallengeUI_OnClick;        
        }
        InitSaleButton();
        LobbyButton.OnUp += UI.GotoLobby;
    }

    private void UIMenuClicked()
    {
        UI.OpenMenu("slotmachine");
    }
}
