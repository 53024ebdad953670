/*
 * Runs a pick bonus on screen. Start builds the bonus machine from ConfigAsset, hands it to a
 * BonusStateMachine together with this view, and wires each item's click to Pick. InitWinnings
 * loads the queue of results to reveal and the queue of leftovers. Each new pick dequeues the next
 * result and adds credit results to the running total. The last result reveals the leftovers on
 * the unpicked items and raises OnComplete after CompleteDelay seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Engine;
using UnityEngine;

/// <summary>
/// Pick bonus screen: each item picked reveals the next of the round's results; once they run
/// out, the items left show what they held and the bonus completes.
/// </summary>
public class PickRandomBonusView : BonusView, IPickRandomBonusView
{
    public List<tk2dUIItem> Items = new List<tk2dUIItem>();
    public tk2dTextMesh WinText;
    public float CompleteDelay = 2f;

    private Queue<Resource> Winnings = new Queue<Resource>();
    private Queue<Resource> NonWinnings = new Queue<Resource>();
    private List<tk2dUIItem> Picked = new List<tk2dUIItem>();
    private double Won;

    public event Action OnComplete;

    void Start()
    {
        using (Stream stream = new MemoryStream(ConfigAsset.bytes))
        {
            // The board of a find-the-pair config is played here too, its tiles as the items. PeekType
            // reads from the stream, so it is rewound before the config is parsed.
            bool pairs = MachineConfig.PeekType(stream) == "FindPair";
            stream.Position = 0;
            ISlotMachine machine = pairs ? (ISlotMachine)new FindPairBonusMachine(new FindPairConfig(stream)) : new PickRandomBonusMachine(new PickRandomConfig(stream));
            StateMachine = new BonusStateMachine(machine, UserManager.Instance.User, this, GameLogic);
        }
        foreach (tk2dUIItem item in Items)
        {
            // A per-iteration local, so each click handler captures its own item.
            tk2dUIItem picked = item;
            item.OnClick += () => Pick(picked);
        }
    }

    public void InitWinnings(Queue<Resource> winnings, Queue<Resource> nonWinnings)
    {
        // Reset clears the labels, the picked list and the running total; the empty queues it sets
        // are then replaced by the ones passed in.
        Reset();
        Winnings = winnings;
        NonWinnings = nonWinnings;
    }

    public void Reset()
    {
        Winnings = new Queue<Resource>();
        NonWinnings = new Queue<Resource>();
        Picked.Clear();
        Won = 0;
        foreach (tk2dUIItem item in Items)
        {
            Show(item, string.Empty);
        }
        ShowWon();
    }

    private void Pick(tk2dUIItem item)
    {
        // Ignores a second pick of the same item and any pick made before InitWinnings or after
        // the results run out.
        if (Picked.Contains(item) || Winnings.Count == 0)
        {
            return;
        }
        Picked.Add(item);
        Resource result = Winnings.Dequeue();
        Show(item, Describe(result));
        // Only credits add to the running total; other resources just show their name.
        if (result.Name == User.CreditsResource)
        {
            Won += result.Count;
            ShowWon();
        }

        if (Winnings.Count == 0)
        {
            foreach (tk2dUIItem left in Items)
            {
                // Leftovers go to unpicked items in Items order; when there are fewer leftovers
                // than items, the last items stay blank.
                if (!Picked.Contains(left) && NonWinnings.Count > 0)
                {
                    Show(left, Describe(NonWinnings.Dequeue()));
                }
            }
            StartCoroutine(Complete());
        }
    }

    private static string Describe(Resource result)
    {
        return result.Name == User.CreditsResource ? Util.CreditFormat(result.Count) : result.Name;
    }

    private static void Show(tk2dUIItem item, string text)
    {
        tk2dTextMesh label = item.GetComponentInChildren<tk2dTextMesh>();
        if (label != null)
        {
            label.text = text;
            label.Commit();
        }
    }

    private void ShowWon()
    {
        if (WinText != null)
        {
            WinText.text = Util.CreditFormat(Won);
            WinText.Commit();
        }
    }

    private IEnumerator Complete()
    {
        yield return new WaitForSeconds(CompleteDelay);
        if (OnComplete != null)
        {
            OnComplete();
        }
    }
}
