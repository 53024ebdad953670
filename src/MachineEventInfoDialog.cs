/*
 * Shows a machine event's info screen with its art, texts and up to three bet buttons. Init reads
 * the bet list, then sets the sprites, the texts and the click handlers. Picking a bet makes it
 * the current machine's bet and closes the dialog.
 */
using Holoville.HOTween;
using System.Collections.Generic;
using UnityEngine;

public class MachineEventInfoDialog : MachineEventsBaseDialog
{
    public const string PREFAB_NAME = "MachineEventInfoDialog";

    public tk2dSprite BackgroundRight;
    public tk2dSprite BackgroundLeft;
    public tk2dSprite Logo;
    public tk2dSprite Graphic;

    public tk2dUIItem BetButton1;
    public tk2dUIItem BetButton2;
    public tk2dUIItem BetButton3;
    public tk2dUIItem CloseButton;

    public tk2dTextMesh Bet1Text;
    public tk2dTextMesh Bet2Text;
    public tk2dTextMesh Bet3Text;
    public tk2dTextMesh QualifyingBetsText;
    public tk2dTextMesh NonQualifyingBetsText;
    public tk2dTextMesh CallToActionText;
    public tk2dTextMesh SubtitleText;

    /// <summary>
    /// Needs at least three entries, because buttons 1 to 3 read indices 0 to 2.
    /// </summary>
    private List<double> Bets;

    public void Init(MachineEvent machineEvent)
    {
        Bets = machineEvent.GetInfoBets();

        ConfigureImages(machineEvent.Metadata.InfoDialogBackgroundSprite, machineEvent.Metadata.InfoDialogLogoSprite, machineEvent.Metadata.InfoDialogGraphicSprite);
        ConfigureText(machineEvent.Metadata.InfoDialogCallToActionText, machineEvent.Metadata.InfoDialogSubtitleText);
        ConfigureButtons();
    }

    private void ConfigureImages(string backgroundAsset, string logoAsset, string graphicAsset)
    {
        Logo.SetSprite(logoAsset);
        Graphic.SetSprite(graphicAsset);
        BackgroundRight.SetSprite(backgroundAsset);
        // The left and right halves use the same background sprite.
        BackgroundLeft.SetSprite(backgroundAsset);
    }

    private void ConfigureText(string callToActionText, string subtitleText)
    {
        CallToActionText.text = callToActionText;
        SubtitleText.text = subtitleText;

        SetBetButton(BetButton1, Bet1Text, Bets[0]);
        SetBetButton(BetButton2, Bet2Text, Bets[1]);
        SetBetButton(BetButton3, Bet3Text, Bets[2]);
    }

    private void ConfigureButtons()
    {
        CloseButton.OnClick += OnClose;
        // Each lambda captures a fixed index, so a button always applies the bet in the same list
        // position.
        BetButton1.OnClick += () => { OnBetClick(0); };
        BetButton2.OnClick += () => { OnBetClick(1); };
        BetButton3.OnClick += () => { OnBetClick(2); };
    }

    private void SetBetButton(tk2dUIItem button, tk2dTextMesh buttonText, double bet)
    {
        // A zero or negative bet hides its button; a positive one is shown with thousands
        // separators, for example 25000 becomes "25,000".
        if(bet <= 0)
        {
            button.gameObject.SetActive(false);
        }
        else
        {
            buttonText.text = string.Format("{0:N0}", bet);
        }
    }

    private void OnBetClick(int index)
    {
        // Passes the chosen bet to the event manager before closing.
        MachineEventManager.Instance.UpdateBetForCurrentMachine(Bets[index]);
        Close();
    }

    private void OnClose()
    {
        Close();
    }
}
