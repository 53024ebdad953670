/*
 * Plays bonus animations as the reels of the attached machine stop. Awake subscribes to the
 * machine's spin start and to every reel's stop event. At spin start the per-reel heights are
 * parsed from config and the stop counter resets. Each reel stop then reads that reel's visible
 * symbols and, for every BONUS symbol, toggles each configured event's objects for its duration.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BonusWheelAnimation : MonoBehaviour
{
    public SimpleMachineView AttachedMachine;
    public List<MultiplierAnimationEvent> MultiplierAnimationEvents;
    private int iter = 0;
    private List<int> IndividualReelHeights;

    private void Awake()
    {
        AttachedMachine.OnSpinStartReceiver += OnSpinStart;
        foreach (SimpleReelView reel in AttachedMachine.Reels)
        {
            reel.OnReelStopped += OnReelStopped;
        }
    }

    public void OnSpinStart(Engine.Spin spin)
    {
        // The config holds comma-separated integers; "3,4,3" becomes [3,4,3], and a non-numeric
        // entry makes int.Parse throw.
        var output = AttachedMachine.Machine.Config.IndividualReelHeights.Split(',').ToList();
        IndividualReelHeights = output.Select(int.Parse).ToList();
        iter = 0;
    }

    public void OnReelStopped(SimpleReelView reel)
    {
		// The counter indexes heights by stop order, so the first reel to stop uses
		// IndividualReelHeights[0].
		foreach (SimpleSymbol sym in AttachedMachine.GetStoppedSymbols(reel, IndividualReelHeights[iter]))
        {
            if (sym.Symbol.Name == "BONUS")
            {
                foreach (MultiplierAnimationEvent evnt in MultiplierAnimationEvents)
                {
                    // Events missing either object are skipped. Each BONUS symbol starts its own
                    // coroutine per event, so two BONUS symbols start two.
                    if (evnt == null || evnt.TurnOn == null || evnt.TurnOff == null)
                    {
                        continue;
                    }

                    StartCoroutine(AnimateCoroutine(evnt));
                }
            }
        }
        iter++;
    }

    IEnumerator AnimateCoroutine(MultiplierAnimationEvent mEvent)
    {
        if (mEvent.TurnOn != null)
        {
            mEvent.TurnOn.SetActive(true);
        }

        if (mEvent.TurnOff != null)
        {
            mEvent.TurnOff.SetActive(false);
        }

        // The objects keep their swapped states for Duration seconds before being restored.
        yield return new WaitForSeconds(mEvent.Duration);

        if (mEvent.TurnOn != null)
        {
            mEvent.TurnOn.SetActive(false);
        }

        if (mEvent.TurnOff != null)
        {
            mEvent.TurnOff.SetActive(true);
        }
    }
}
