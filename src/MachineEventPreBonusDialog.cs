/*
 * Shows the raffle tally before the bonus: the number collected, and a win count that counts up
 * from zero and then pulses. Closing also calls the callback passed to Init.
 */
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;
using System.Collections.Generic;
using UnityEngine;

public class MachineEventPreBonusDialog : MachineEventsBaseDialog
{
    public const string PREFAB_NAME = "MachineEventPreBonusDialog";

    public tk2dSprite BackgroundLeft;
    public tk2dSprite BackgroundRight;
    public tk2dSprite Logo;
    public tk2dSprite Graphic;

    public tk2dUIItem OkButton;

    public tk2dTextMesh CollectedText;
    public tk2dTextMesh WinText;

    /// <summary>
    /// The tween reads the start value back by parsing the shown text and writes each step as an
    /// n0-formatted number.
    /// </summary>
    public double WinningResource
    {
        get { return System.Convert.ToDouble(WinText.text); }
        set
        {
            WinText.text = string.Format("{0:n0}", value);
        }
    }

    private System.Action OnClose;
    private int Collected = 0;
    private int Winning = 0;

    public void Init(MachineEvent machineEvent, System.Action onClose)
    {
        OnClose = onClose;

        Dictionary<string, object> data = machineEvent.RoundData();

        // The round data must hold a RaffleData entry under "Raffle"; the cast and the lookup both
        // depend on it.
        RaffleEventTrigger.RaffleData raffleData = (RaffleEventTrigger.RaffleData)data["Raffle"];

        Collected = raffleData.Total;
        Winning = raffleData.Winnings.Count;

        ConfigureText();

        ConfigureButtons();
    }

    private void ConfigureText()
    {
        CollectedText.text = Collected.ToString();
        WinningResource = 0;
        // When nothing was collected the win count stays at 0 with no animation; otherwise it
        // counts up over one second, grows for half a second, then returns to its saved scale.
        if (Collected > 0)
        {
            Sequence sequence = new Sequence();

            sequence.Append(HOTween.To(this, 1, new TweenParms().Prop("WinningResource", new PlugDouble(System.Convert.ToDouble(Winning))).Ease(EaseType.EaseOutCirc)));

            Vector3 originalScale = WinText.transform.localScale;
            sequence.Append(HOTween.To(WinText.transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(1.15f, 1.15f, 1f), true)));
            sequence.Append(HOTween.To(WinText.transform, 0.5f, new TweenParms().Prop("localScale", originalScale)));

            sequence.Play();
        }
    }

    private void ConfigureButtons()
    {
        OkButton.OnClick += Close;
    }

    public override void Close()
    {
        // The callback runs after the base close.
        base.Close();

        if(OnClose != null)
        {
            OnClose();
        }
    }
}
