/*
 * Admin page of display toggles. One button switches the controller's large admin button. One
 * shows or hides the machine UI, dialog layer, tournament UI and big-win object together. One
 * enables spin-result override. Draw adds the symbol-picking row only while the override is on and
 * a slot machine UI exists, and removes it otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdminVideoRecordingPage : AdminPage
{
    private const string VIDEO_RECORDING_TITLE = "Video Recording";
    private List<List<AdminElement>> Rows;
    /// <summary>
    /// Starts false whatever the actual UI state is, so the first press always activates.
    /// </summary>
    private bool ShowMachineUI = false;
    private bool OverrideFinalPosition = false;
    private List<AdminElement> OverrideSymbolsElement;

    public AdminVideoRecordingPage(AdminController controller) : base(controller)
    {
        Rows = new List<List<AdminElement>>();

        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON, Controller.LargeAdminButton ? "Hide Admin Button" : "Show Admin Button", (element) =>
            {
                Controller.LargeAdminButton = !Controller.LargeAdminButton;
                // element is the pressed button, so its label is updated in place.
                element.Text = Controller.LargeAdminButton ? "Hide Admin Button" : "Show Admin Button";
            })
        });

        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON, ShowMachineUI ? "Hide UI" : "Show UI", (element) =>
            {
                ShowMachineUI = !ShowMachineUI;
                if (ShowMachineUI)
                {
                    Controller.UI.ActivateUI();
                    Controller.UI.ShowDialogLayer();
                    Controller.UI.ActivateTournamentUI();
                    Controller.UI.BigWin.gameObject.SetActive(true);
                }
                else
                {
                    Controller.UI.DeactivateUI();
                    Controller.UI.HideDialogLayer();
                    Controller.UI.DeactivateTournamentUI();
                    Controller.UI.BigWin.gameObject.SetActive(false);
                }
                element.Text = ShowMachineUI ? "Hide UI" : "Show UI";
            })
        });

        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON, OverrideFinalPosition ? "[Disable Override Spin Results]" : "[Enable Override Spin Results]", (element) =>
            {
                OverrideFinalPosition = !OverrideFinalPosition;
                element.Text = OverrideFinalPosition ? "[Disable Override Spin Results]" : "[Enable Override Spin Results]";
            })
        });

        // Kept outside Rows and added or removed by Draw; the same list instance is used, so
        // Contains and Remove match it by reference.
        OverrideSymbolsElement = new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON, "Select Symbols to Override Spin Results", (element) =>
            {
                Controller.State = AdminState.PICK_SYMBOLS;
            })
        };
    }

    protected override string GetTitle()
    {
        return VIDEO_RECORDING_TITLE;
    }

    protected override void Draw()
    {
        if (OverrideFinalPosition && Controller.UI.CurrentSlotMachineUI != null)
        {
            // This check keeps the row from being added twice across repeated Draw calls.
            if (!Rows.Contains(OverrideSymbolsElement))
            {
                Rows.Add(OverrideSymbolsElement);
            }
        }
        else
        {
            // Removing a list that is not present returns false and changes nothing, so this runs
            // on every Draw.
            Rows.Remove(OverrideSymbolsElement);
        }

        DrawElements(Rows, false);
    }
}
