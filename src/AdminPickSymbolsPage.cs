/*
 * For single-line slot machines, finds the running machine and collects each payout bucket's
 * result as text between the begin and end of a horizontal layout group.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AdminPickSymbolsPage : AdminPage
{
    private const string PICK_SYMBOLS_TITLE = "Pick Symbols";
    public AdminPickSymbolsPage(AdminController controller) : base(controller) { }

    protected override string GetTitle()
    {
        return PICK_SYMBOLS_TITLE;
    }

    protected override void Draw()
    {
        // Nothing is drawn until a slot machine UI is current.
        if (ati.UI.CurrentSlotMachineUI == null)
        {
            return;
        }

        GUILayout.BeginHorizontal();

        if (ati.UI.CurrentSlotMachineUI.SlotConfig is Engine.SingleLineSlotConfig)
        {
            List<string> results = new List<string>();
            Engine.ISlotMachine slotMachine = null;

            // Searched on every draw, GameLogic first and then SimpleMachineRoot; the cast leaves
            // slotMachine null for any other machine type.
            GameLogic gameLogic = UnityEngine.Object.FindObjectOfType<GameLogic>();
            if (gameLogic != null)
            {
                slotMachine = gameLogic.CurrentSlotMachine as Engine.SingleLineSlotMachine;
            }
            else
            {
                SimpleMachineRoot machineRoot = UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>();
                if (machineRoot != null)
                {
                    slotMachine = machineRoot.Logic.CurrentMachine as Engine.SingleLineSlotMachine;
                }
            }

            if (slotMachine != null)
            {
                foreach (Engine.SingleLineSlotMachine.PayoutBucket bucket in (slotMachine as Engine.SingleLineSlotMachine).Buckets)
                {
                    // A bucket without a payout is recorded as "Loss"; otherwise its payout value
                    // is recorded as text.
                    if (bucket.Payout != null)
                    {
                        results.Add(bucket.Payout.Payout.ToString());
                    }
                    else
                    {
                        results.Add("Loss");
                    }
                }
            }
        }

        GUILayout.EndHorizontal();
    }
}
