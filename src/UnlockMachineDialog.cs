/*
 * Shows a dialog offering to unlock a lobby machine card for a resource cost. Init must run with
 * the card before the unlock button is pressed, because the click handler reads the stored Card.
 * On a click with enough of the cost resource, it deducts the cost and grants one
 * MachineUnlockToken. It then runs a purchase handler built with a callback that plays the card's
 * unlock animation, logs analytics, bumps the unlock counter and pushes a fresh unlock cost to
 * every enabled lobby card. Without enough of the resource it queues a dialog saying keys are
 * missing. The dialog closes in both cases.
 */
using Engine;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnlockMachineDialog : DialogView
{
    public tk2dUIItem UnlockButton;
    public tk2dUIItem XButton;
    public tk2dTextMesh CostText;
    public tk2dSprite CardSprite;
    /// <summary>
    /// Set only by Init and dereferenced in UnlockButton_OnClick, so a click before Init would have
    /// no card to work with.
    /// </summary>
    LobbyCard Card;

    void Start()
    {
        XButton.OnClick += Close;
        UnlockButton.OnClick += UnlockButton_OnClick;
    }

    public void Init(LobbyCard card)
    {
        Card = card;

        // A remotely loaded texture takes priority over the built-in sprite. If the bundle name is
        // in the map but its texture is null, neither branch changes the sprite, so it keeps
        // whatever it showed before.
        if (Util.RemoteLobbyCardMap.ContainsKey(card.Bundle.Name))
        {
            var tex = Util.RemoteLobbyCardMap[card.Bundle.Name];
            if (tex != null)
            {
                Tk2dUtil.SwitchToTexture(CardSprite, tex);
            }
        }
        else
        {
            CardSprite.SetSprite(card.MachineName);
        }

        if (CostText != null)
        {
            // Only the amount is shown, not which resource it is.
            CostText.text = card.UnlockCost.Count.ToString();
        }

        StatsManager.Instance.LogEvent("UnlockMachineDialogView", new Dictionary<string, object>
        {
            {"Machine", card.MachineName}
        });
    }

    void UnlockButton_OnClick()
    {
        // Equality is enough to unlock; for example, holding 3 against a cost of 3 passes.
        if (UserManager.Instance.User.GetResource(Card.UnlockCost.Name).Count >= Card.UnlockCost.Count)
        {
            var handler = Util.CreateMachinePurchaseHandler(Card.Bundle, () =>
            {
                Card.PlayUnlockAnimation(false);
            });

            // The cost is passed as a negative count so the user's balance of that resource goes
            // down.
            UserManager.Instance.User.UpdateResource(new Resource { Name = Card.UnlockCost.Name, Count = -Card.UnlockCost.Count });
            UserManager.Instance.User.UpdateResource(new Resource { Name = "MachineUnlockToken", Count = 1 });
            // The handler runs only after both resource updates.
            handler();

            StatsManager.Instance.LogEvent("UnlockMachine", new Dictionary<string, object>
            {
                {"Machine", Card.MachineName}
            });

            UserManager.Instance.User.Stats.TrackGenericOutflow(Card.UnlockCost.Name, "machineUnlockDialog", Card.UnlockCost.Count);

            // Read, add one, write back; a count of 4 becomes 5.
            double val = UserManager.Instance.User.GetResource("MachineUnlockCount").Count + 1;
            UserManager.Instance.User.SetResource("MachineUnlockCount", val);

            var page = GameObject.FindObjectOfType<LobbyPage>();
            if (page != null)
            {
                // The cost is fetched after the counter is bumped, then applied to every enabled
                // card, but only if a LobbyPage exists in the scene.
                var cost = ConfigManager.Instance.UnlockMachineCosts.GetUnlockCost();
                foreach (var iCard in page.GetEnabledCards())
                {
                    iCard.UpdateUnlockCost(cost);
                }
            }

        }
        else
        {
            // Not enough of the resource: nothing is deducted, and the key prompt is queued only
            // if both UILogic and the dialog prefab are found.
            var ui = GameObject.FindObjectOfType<UILogic>();
            if (ui != null)
            {
                var keyModal = ui.DialogManager.CreateDialog<KeyIntroDialog>("KeyIntroDialog", "DialogPrefabs/");
                if (keyModal != null)
                {
                    keyModal.Init("NOT ENOUGH KEYS\nCOLLECT KEYS BY LEVELING UP");
                    ui.DialogManager.Queue(keyModal);
                }
            }
        }

        // Reached on both branches.
        Close();
    }
}
