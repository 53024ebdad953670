/*
 * Runs the game in this process and opens the first single card's machine. It fixes the spin seed,
 * so one spin's charge and payout can be checked against the user and the machine's displays. The
 * seed goes back to 0 and the game is ended in finally, so later facts spin unseeded even when an
 * assert throws.
 */
using System;
using System.IO;
using Engine;
using GameServer;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class StartTests
{
    const string MachineUI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";

    [Fact]
    public void FromTheLobbyTheMachineOpensAndASpinChargesTheBetAndPaysTheLineItLands()
    {
        StringWriter screen = new StringWriter();
        TextWriter console = Console.Out;
        GameHost.Start(Path.Combine(Path.GetTempPath(), "game-start-" + Guid.NewGuid().ToString("N")));
        try
        {
            GameHost.Execute("wait 15", screen);
            // Called before the machine opens, so the seeded spin below is not replaced by a
            // scripted win.
            InProcess.PastScriptedWins();
            GameHost.Execute("click Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/SingleCardPrefab(Clone)#1", screen);
            GameHost.Execute("wait 10", screen);
            User user = UserManager.Instance.User;
            double credits = user.Credits;
            Spin spin = null;
            UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>().OnSpinObserver += s => spin = s;
            // The game's QA seed: four cherries from the left on the middle line.
            SlotLogic.SeedOverwrite = 5;
            GameHost.Execute("click " + MachineUI + "SpinButton", screen);

            // The spin is observed as soon as the button is pressed, with the 100 bet charged and
            // 50 paid.
            Assert.Equal(100, spin.BetAmount);
            Assert.Equal(50, spin.GetCreditsAwarded());
            Assert.Equal(credits - 100 + 50, user.Credits);
            GameHost.Execute("wait 10", screen);
            // Ten seconds later the display shows the net loss of 50, formatted with thousands
            // separators.
            Assert.Equal((credits - 50).ToString("#,###0"), GameObject.Find(MachineUI + "CreditDisplay").GetComponent<tk2dTextMesh>().text);
            Assert.Equal("50", GameObject.Find(MachineUI + "WinDisplay").GetComponent<tk2dTextMesh>().text);
        }
        finally
        {
            SlotLogic.SeedOverwrite = 0;
            HostSession.EndInProcess(console);
        }
    }
}
