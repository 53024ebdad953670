using System;
using System.Collections.Generic;
using System.IO;
using GameServer;
using UnityEngine;
using Xunit;

// Jobs 55 to 63: purchases, offers, the menu, support, consent and connectivity, saves and
// cross-promotion, as the player runs them.
public class JobsFGTests
{
    const string Card = "Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/SingleCardPrefab(Clone)";
    const string MachineUI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";
    const string Dialogs = "PersistedElements/UICamera/Dialogs/";

    static HostSession InMachine()
    {
        HostSession game = new HostSession();
        game.Wait(15);
        game.Click(Card);
        game.Wait(10);
        return game;
    }

    [Fact]
    public void BuyingACreditPackageTheStoreRefusesAndThePlayerKeepsHisCredits()
    {
        using HostSession game = InMachine();
        game.Click(MachineUI + "AddCreditesButton");
        game.Wait(1);
        Assert.Equal("20,000", game.Text(Dialogs + "VIPPurchaseDialog/Row6/CreditText"));
        Assert.Equal("$1", game.Text(Dialogs + "VIPPurchaseDialog/Row6/ButtonDollarText"));
        Assert.Equal("+200 VIP", game.Text(Dialogs + "VIPPurchaseDialog/Row6/VIPPointText"));

        game.Click(Dialogs + "VIPPurchaseDialog/Row6/BuyButton");
        game.Wait(1);
        Assert.Equal(PurchaseMessageDialog.DefaultErrorText, game.Text(Dialogs + "PurchaseExecutor/MessageDialog/Text"));
        game.Click(Dialogs + "PurchaseExecutor/MessageDialog/CloseButton");
        game.Wait(1);
        Dictionary<string, TreeNode> tree = game.Tree();
        Assert.DoesNotContain(Dialogs + "PurchaseExecutor", tree.Keys);
        Assert.Equal("20,000", tree[MachineUI + "CreditDisplay"].Text);
    }
}
