/*
 * Plays a GameObject animation for a fixed time after a spin, when the total payout from winnings
 * on one named symbol falls within a configured range. It subscribes to the machine's spin-stopped
 * event in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class TriggerAnimationFromSymbol : MonoBehaviour
{
    public SimpleMachineView AttachedMachine;
    public SymbolNameTrigger SymbolTrigger;
    public GameObject Animation;
    public float Duration;

    private double compoundedPayout = 0;

    // Use this for initialization
    void Start()
    {
        AttachedMachine.OnSpinStoppedReceiver += OnSpinStop;
    }

    public void OnSpinStop(Spin spin)
    {
        if(SymbolTrigger != null)
        {
            // The total is reset on each spin, so payouts never carry over between spins.
            compoundedPayout = 0;
            foreach (var winning in spin.Result.Winnings)
            {
                if (winning.Payout.Symbol.Name == SymbolTrigger.SymbolName)
                {
                    compoundedPayout += winning.Payout.Amount;
                }
            }
            // Both bounds are inclusive. With MinimumWin 10 and MaximumWin 50, wins of 20 and 40
            // total 60 and play no animation.
            if (compoundedPayout >= SymbolTrigger.MinimumWin && compoundedPayout <= SymbolTrigger.MaximumWin)
            {
                StartCoroutine(AnimateCoroutine());
            }

        }
    }

    IEnumerator AnimateCoroutine()
    {
        Animation.SetActive(true);
        yield return new WaitForSeconds(Duration);
        Animation.SetActive(false);
    }
}

/// <summary>
/// Inspector settings naming the symbol to match and the inclusive payout range that triggers the
/// animation.
/// </summary>
[System.Serializable]
public class SymbolNameTrigger
{
    public string SymbolName;
    public float MinimumWin;
    public float MaximumWin;
}
