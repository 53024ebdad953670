using System;
using Engine;
using UnityEngine;

/// <summary>
/// The screen of a machine event's bonus round, played over the main machine: it shows the
/// credits the round drew and ends (once) when CollectButton is tapped, or after ShowSeconds when
/// it has none. The machine event manager pays the round when it ends.
/// </summary>
public class MainMachineEventBonusMachine : ScreenBehavior
{
    public tk2dTextMesh WinText;
    public tk2dUIItem CollectButton;
    public float ShowSeconds = 3f;

    private Action OnComplete;

    public MachineEvent MachineEvent { get; private set; }

    public void Init(MachineEvent machineEvent, Action onComplete)
    {
        MachineEvent = machineEvent;
        OnComplete = onComplete;
        if (WinText != null)
        {
            WinText.text = string.Format("{0:#,###0}", machineEvent.RoundWinnings().SumResource(User.CreditsResource));
        }
        if (CollectButton != null)
        {
            CollectButton.OnClick += Complete;
        }
        else
        {
            Invoke("Complete", ShowSeconds);
        }
    }

    private void Complete()
    {
        if (CollectButton != null)
        {
            CollectButton.OnClick -= Complete;
        }
        Action done = OnComplete;
        OnComplete = null;
        if (done != null)
        {
            done();
        }
    }
}
