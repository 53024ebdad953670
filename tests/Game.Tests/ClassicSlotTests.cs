using System;
using System.Collections.Generic;
using System.IO;
using Engine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The classic machine of GameLogic: its SlotMachineView runs a spin through the slot states,
/// from idle through spinning, stopping and the awards back to idle.
/// </summary>
[Collection("Engine")]
public class ClassicSlotTests
{
    [Fact]
    public void ASpinRunsThroughTheSlotStatesLandsTheReelsAndPaysTheSpin()
    {
        EngineHost.Reset();
        EngineHost.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "classic-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(EngineHost.PersistentDataPath);
        UserManager.Instance.User = new User();
        _ = UnityRunner.Instance;
        EngineHost.RunFor(0.2f);
        Dictionary<string, object> config = Util.LoadDeserializedConfigObjectFromApp("Config");
        // No hot seat bonus on top of the spin's win.
        config["HotSeatConfig"] = new Dictionary<string, object> { { "Enabled", false } };
        new RemoteConfig().PopulateConfigData(1, config);
        System.Collections.IEnumerator loadGame = new LoadGameConfig("Game.bytes").Execute();
        while (loadGame.MoveNext())
        {
        }
        UserManager.Instance.NewUser();
        User user = UserManager.Instance.User;
        // Credits past the first-time experience's balance: the spin lands where the seed stops it.
        user.Credits = 30000;
        user.SetBet(100, 0);

        // A seed (the game's QA seed) whose spin wins credits, but no free spins or bonus round.
        TextAsset orchard = Resources.Load<TextAsset>("Machines/Orchard");
        uint seed = 1;
        while (!WinsCreditsOnly(new Engine.SlotMachine(new SlotConfig(orchard.bytes), null, null).Spin(100, new User { Credits = 10000 }, new SpinOptions { PRNG = new LCG(seed) })))
        {
            seed++;
        }
        SlotLogic.OverwriteSeed(seed);
        try
        {
            SpinOnce(orchard, user);
        }
        finally
        {
            SlotLogic.SeedOverwrite = 0;
        }
    }

    static void SpinOnce(TextAsset orchard, User user)
    {
        // The classic machine scene: its UI, the game and the main slot screen.
        SlotMachineView view = null;
        EngineHost.RegisterScene("Classic", () =>
        {
            UILogic ui = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UILogic"))).GetComponent<UILogic>();
            ui.enabled = false;
            ui.CurrentSlotMachineUI = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("MachineUI/DefaultMachineSpecificUI"))).GetComponent<BaseMachineSpecificUI>();
            ui.CurrentSlotMachineUI.enabled = false;
            GameLogic game = new GameObject("Game").AddComponent<GameLogic>();
            game.enabled = false;
            game.UI = ui;
            game.Background = new GameObject("Background").AddComponent<BGManager>();
            view = new GameObject("MainSlot").AddComponent<SlotMachineView>();
            view.ConfigAsset = orchard;
            game.MainSlot = view;
            game.Screens = new ScreenBehavior[] { view };
            game.CurrentScreen = view;
        });
        SceneManager.LoadScene("Classic");
        EngineHost.Frame();

        SlotsStateMachine slot = (SlotsStateMachine)view.GetStateMachine();
        Assert.IsType<IdleGameState>(slot.CurrentState);

        view.Spin();
        Assert.IsType<SpinningGameState>(slot.CurrentState);
        Assert.True(view.IsSpinning());
        EngineHost.RunFor(20f);

        // A win's lines keep cycling until the player moves on, as a bet change or the menu does.
        Assert.IsType<PlayPostSpinAnimationGameState>(slot.CurrentState);
        view.RaiseClearAnimations();
        Assert.IsType<IdleGameState>(slot.CurrentState);
        Assert.False(view.IsSpinning());
        for (int i = 0; i < view.Reels.Count; i++)
        {
            Assert.Equal(slot.LastSpin.Result.FinalPositions[i], (int)view.Reels[i].ReelPosition);
        }
        Assert.Equal(30000 - 100 + slot.LastSpin.GetCreditsAwarded(), user.Credits);
    }

    static bool WinsCreditsOnly(Spin spin)
    {
        return spin.GetCreditsAwarded() > 0 && spin.AllWinnings().TrueForAll(r => r.Name == "Credits");
    }
}
