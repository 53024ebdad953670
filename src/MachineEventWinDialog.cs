/*
 * Shows a machine event's bonus result: the raffle total, the number of winnings and the win
 * amount. It plays the bonus-end sound, and closing also calls the callback passed to Init.
 */
using Holoville.HOTween;
using System.Collections.Generic;
using UnityEngine;

public class MachineEventWinDialog : MachineEventsBaseDialog
{
    public const string PREFAB_NAME = "MachineEventWinDialog";

    public tk2dSprite BackgroundLeft;
    public tk2dSprite BackgroundRight;
    public tk2dSprite Logo;
    public tk2dSprite Graphic;
    public tk2dSprite InfoA;
    public tk2dSprite InfoB;
    public tk2dSprite Win;
    public tk2dSprite WinDividerTop;
    public tk2dSprite WinDividerBottom;


    public tk2dUIItem OkButton;

    public tk2dTextMesh InfoAText;
    public tk2dTextMesh InfoBText;
    public tk2dTextMesh WinText;

    private System.Action OnClose;

    public void Init(MachineEvent machineEvent, double winAmount, System.Action onClose)
    {
        OnClose = onClose;

        Dictionary<string, object> data = machineEvent.RoundData();

        RaffleEventTrigger.RaffleData raffleData = (RaffleEventTrigger.RaffleData)data["Raffle"];

        string collected = raffleData.Total.ToString();
        // The number of raffle winnings is shown as the second info figure.
        string spun = raffleData.Winnings.Count.ToString();

        // The win amount gets thousands separators and no decimals, so 12500 shows as "12,500".
        ConfigureText(collected, spun, string.Format("{0:N0}", winAmount));

        ConfigureButtons();

        machineEvent.PlaySound(MachineEventSound.BONUS_END);
    }

    private void ConfigureImages(string backgroundAsset, string logoAsset, string graphicAsset, string infoAAsset, string infoBAsset, string winAsset, string dividerAsset)
    {
        Logo.SetSprite(logoAsset);
        Graphic.SetSprite(graphicAsset);
        BackgroundRight.SetSprite(backgroundAsset);
        BackgroundLeft.SetSprite(backgroundAsset);

        InfoA.SetSprite(infoAAsset);
        InfoB.SetSprite(infoBAsset);
        Win.SetSprite(winAsset);
        WinDividerTop.SetSprite(dividerAsset);
        WinDividerBottom.SetSprite(dividerAsset);
    }

    private void ConfigureText(string infoAText, string infoBText, string winText)
    {
        InfoAText.text = infoAText;
        InfoBText.text = infoBText;
        WinText.text = winText;
    }

    private void ConfigureButtons()
    {
        OkButton.OnClick += Close;
    }

    public override void Close()
    {
        // The base close runs first, then the callback passed to Init.
        base.Close();

        if (OnClose != null)
        {
            OnClose();
        }
    }
}
