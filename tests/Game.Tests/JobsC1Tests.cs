using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The bonus families (jobs 19-25), each played from the start as a player plays it: the lobby,
/// the machine's card, a spin that triggers the bonus (the game's QA seed, SlotLogic.SeedOverwrite,
/// makes it land) and the player's taps, in the game's own process.
/// </summary>
[Collection("Engine")]
public class JobsC1Tests
{
    const string UI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";

    static readonly StringWriter Screen = new StringWriter();

    static void Do(string command) => GameHost.Execute(command, Screen);

    static string Text(string path) => GameObject.Find(path)?.GetComponent<tk2dTextMesh>()?.text;

    static bool Shows(string path) => GameObject.Find(path) != null;

    static User Player => UserManager.Instance.User;

    static double Won(List<Spin> spins) => spins.Sum(s => s.GetCreditsAwarded());

    /// <summary>
    /// A new player taps the machine's card in the lobby and spins once from the seed; then the
    /// test plays on, seeing the spins from the trigger on.
    /// </summary>
    static void Play(string machine, uint seed, Action<List<Spin>> test)
    {
        TextWriter console = Console.Out;
        GameHost.Start(Path.Combine(Path.GetTempPath(), "game-c1-" + Guid.NewGuid().ToString("N")));
        try
        {
            Do("wait 15");
            InProcess.PastScriptedWins();
            Do("click " + HostSession.CardInView(InProcess.Run, machine));
            Do("wait 10");
            List<Spin> spins = new List<Spin>();
            UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>().OnSpinObserver += spins.Add;
            SlotLogic.SeedOverwrite = seed;
            Do("click " + UI + "SpinButton");
            test(spins);
        }
        finally
        {
            SlotLogic.SeedOverwrite = 0;
            HostSession.EndInProcess(console);
        }
    }

    [Fact]
    public void ThreeScattersPlayTheFreeSpinsAndPayTheirTotal()
    {
        Play("Orchard", 52, spins =>
        {
            Assert.Equal(5, Player.GetResource("FreeSpin").Count);
            Do("wait 8");
            Assert.True(Shows("Orchard/FreeSpinReels") && !Shows("Orchard/Reels"));
            Assert.Equal("4", Text(UI + "FreeSpinButtonText"));
            Do("wait 40");

            Assert.True(Shows("Orchard/Reels") && !Shows("Orchard/FreeSpinReels"));
            Assert.Equal(0, Player.GetResource("FreeSpin").Count);
            Assert.True(Won(spins) > 0);
            Assert.Equal(Won(spins).ToString("#,###0"), Text(UI + "WinDisplay"));
            Assert.Equal((25000 - 100 + Won(spins)).ToString("#,###0"), Text(UI + "CreditDisplay"));
        });
    }

    [Fact]
    public void WildsLandedInTheFreeSpinsStickUntilTheFreeSpinsEnd()
    {
        Play("StickyWilds", 2, spins =>
        {
            Do("wait 50");
            List<Spin> free = spins.Skip(1).ToList();
            Assert.Equal(5, free.Count);
            var wilds = free.Select(s => s.Result.MachineSymbols.SelectMany((reel, x) => reel.Select((symbol, y) => symbol.IsWild() ? x * 10 + y : -1)).Where(c => c >= 0).ToList()).ToList();
            for (int i = 1; i < wilds.Count; i++)
            {
                Assert.Empty(wilds[i - 1].Except(wilds[i]));
            }
            Assert.Equal(wilds.Last().Count, GameObject.Find("StickyWilds/FreeSpinReels").GetComponentsInChildren<tk2dTextMesh>().Count(t => t.text == "Sticky"));
            Assert.True(wilds.Last().Count > wilds.First().Count);
            Do("wait 10");

            Assert.True(Shows("StickyWilds/Reels") && !Shows("StickyWilds/FreeSpinReels"));
            Assert.Empty(Player.BuffManager.ActiveBuffs);
            Assert.Equal(Won(spins).ToString("#,###0"), Text(UI + "WinDisplay"));
        });
    }

    [Fact]
    public void EachWildCarriesAMultiplierThatItsLinesPay()
    {
        Play("WildMultipliers", 16, spins =>
        {
            Do("wait 11");
            var wilds = spins[0].Result.DisplayMechanics.OfType<RandomWildSymbolMultiplierDisplayMechanic>().ToList();
            Assert.Equal(new[] { "x2", "x2", "x3" }, wilds.Select(w => "x" + w.Multiplier).OrderBy(m => m));
            Assert.Equal(new[] { "x2", "x2", "x3" }, GameObject.Find("WildMultipliers/Reels").GetComponentsInChildren<tk2dTextMesh>().Select(t => t.text).OrderBy(m => m));
            // The line through two wilds pays their six times; the third wild is on no win.
            Assert.Equal(new[] { 1.0, 6.0 }, spins[0].Result.Winnings.Select(w => w.Multiplier).OrderBy(m => m));
            Assert.Equal(350, Won(spins));
            Assert.Equal("350", Text(UI + "WinDisplay"));
            Do("wait 5");
            Assert.Empty(GameObject.Find("WildMultipliers/Reels").GetComponentsInChildren<tk2dTextMesh>());
        });
    }

    [Fact]
    public void ACascadeBonusDropsGridsWhoseMatchesClearAndPayInChains()
    {
        Play("Cascade", 2, spins =>
        {
            Assert.Equal(3, Player.GetResource("Cascade").Count);
            Do("wait 14");
            // The first drop's matches chain on, the pay scale rising tier by tier.
            Assert.Equal("2", Text("Cascade/Cascade/Multiplier/Text"));
            Do("wait 6");
            Assert.Equal("3", Text("Cascade/Cascade/Multiplier/Text"));
            Assert.Equal(25, GameObject.Find("Cascade/Cascade/Grid").GetComponentsInChildren<Collapsing.CollapsingSymbol>().Length);
            Assert.Equal(2, Player.GetResource("Cascade").Count);
            Do("wait 60");

            Assert.True(Shows("Cascade/Reels") && !Shows("Cascade/Cascade"));
            Assert.Equal(2220, Won(spins));
            Assert.Equal("2,220", Text(UI + "WinDisplay"));
            Assert.Equal("27,120", Text(UI + "CreditDisplay"));
        });
    }

    [Fact]
    public void APickBonusPaysThePrizesItsTapsRevealUntilTheEnd()
    {
        Play("PickBonus", 21, spins =>
        {
            Do("wait 15");
            Do("click PickBonus/Picks/Item1");
            Do("click PickBonus/Picks/Item5");
            Do("click PickBonus/Picks/Item3");
            Assert.Equal(new[] { "2x", "5x", "End" }, GameObject.Find("PickBonus/Picks").GetComponentsInChildren<tk2dTextMesh>()
                .OrderBy(t => t.transform.position.x).Select(t => t.text));
            Assert.True(Shows("PickBonus/Picks/Item2"));
            Do("wait 10");

            Assert.True(Shows("PickBonus/Reels") && !Shows("PickBonus/Picks"));
            Assert.Equal("700", Text(UI + "WinDisplay"));
            Assert.Equal("25,600", Text(UI + "CreditDisplay"));
            // The next spin is the reels' again: it is charged and earns experience.
            Do("click " + UI + "SpinButton");
            Assert.Equal(200, Player.Exp);
        });
    }

    [Fact]
    public void MatchingThreeTilesWinsTheFreeSpinsOfTheTileMatched()
    {
        Play("MatchThree", 2, spins =>
        {
            Do("wait 15");
            foreach (int tile in new[] { 1, 2, 3, 4, 5 })
            {
                Do("click MatchThree/Tiles/Item" + tile + "/Tile(Clone)");
            }
            Assert.Equal(new[] { "Gem", "Coin", "Gem", "Gem", null }, new[] { 1, 2, 3, 4, 5 }.Select(i => Text("MatchThree/Tiles/Item" + i + "/Tile(Clone)/Gem") ?? Text("MatchThree/Tiles/Item" + i + "/Tile(Clone)/Coin")));
            Assert.Equal("Match", Text("MatchThree/Tiles/Item4/Tile(Clone)/Matched"));
            Assert.Null(Text("MatchThree/Tiles/Item2/Tile(Clone)/Matched"));
            Assert.Equal(10, Player.GetResource("FreeSpin").Count);
            Do("wait 5");

            Assert.True(Shows("MatchThree/FreeSpinReels") && !Shows("MatchThree/Tiles"));
            Do("wait 60");
            Assert.True(Shows("MatchThree/Reels"));
            Assert.Equal(Won(spins).ToString("#,###0"), Text(UI + "WinDisplay"));
        });
    }

    [Fact]
    public void GrabbingTheCycloneTokensPaysTheirPresetWins()
    {
        Play("CashGrab", 2, spins =>
        {
            Do("wait 15");
            for (int i = 0; i < 5; i++)
            {
                Do("click CashGrab/Grab/Cyclone/Token(Clone)");
            }
            Assert.Equal(new[] { "100", "100", "100", "300", "300" }, GameObject.Find("CashGrab/Grab/Cyclone").transform.Cast<Transform>().Select(t => t.GetComponent<tk2dTextMesh>()?.text).Where(t => t != null).OrderBy(t => t));
            Assert.False(Shows("CashGrab/Grab/Cyclone/Token(Clone)"));
            Do("wait 10");

            Assert.True(Shows("CashGrab/Reels"));
            Assert.Equal("900", Text(UI + "WinDisplay"));
            Assert.Equal("25,800", Text(UI + "CreditDisplay"));
        });
    }

    // The rules these bonus families rest on, played on the engine's machines as SlotLogic spins them.

    static SlotMachine Reels(string extra) => new SlotMachine(new SlotConfig(System.Text.Encoding.UTF8.GetBytes(@"{ ""Name"": ""R"", ""VisibleSymbolsPerReel"": 2, " + extra + @"
        ""Symbols"": [ { ""Name"": ""A"" }, { ""Name"": ""B"" }, { ""Name"": ""W"", ""Type"": ""Wild"" } ],
        ""Layout"": [ [""B"", ""A"", ""W"", ""A""], [""A"", ""W"", ""A""], [""A"", ""A""] ], ""Paylines"": [ [0, 0, 0], [1, 1, 1] ],
        ""Payouts"": [ { ""Symbols"": [""A""], ""Count"": 3, ""Amount"": 1 } ] }")), null, null);

    static SpinResult SpinAt(SlotMachine machine, User user, params int[] stops) =>
        machine.Spin(10, user, new SpinOptions { FreeSpin = true, PRNG = new LCG(1), FinalPositionsOverride = stops.ToList() }).Result;

    [Fact]
    public void StuckWildsHoldTheirCellsAndPayUntilTheirBuffsClear()
    {
        var user = new User();
        SlotMachine sticky = Reels(@"""StickyPattern"": ""Wilds"", ""BetResource"": ""FreeSpin"",");

        // The first reel lands A over W, the second A over A: the wild sticks.
        SpinAt(sticky, user, 1, 2, 0);
        Assert.Single(user.BuffManager.ActiveBuffs);
        // Next the first reel lands A over B: the wild held over the B lets the second line pay too.
        SpinResult held = SpinAt(sticky, user, 3, 2, 0);
        Assert.True(held.MachineSymbols[0][1].IsWild());
        Assert.Equal(new[] { 0, 1 }, held.Winnings.Cast<WinningLine>().Select(w => w.Payline.Index).OrderBy(i => i));
        user.BuffManager.ClearBuffs("R", "FreeSpin");
        SpinResult cleared = SpinAt(sticky, user, 3, 2, 0);
        Assert.Equal("B", cleared.MachineSymbols[0][1].Name);
        Assert.Single(cleared.Winnings);

        var other = new User();
        SpinAt(Reels(""), other, 1, 2, 0);
        Assert.Empty(other.BuffManager.ActiveBuffs);
    }

    [Fact]
    public void AWildsMultiplierPaysOnlyOnTheLinesItWins()
    {
        var user = new User();
        // Row 0: A A A; row 1: W W A. Every wild carries 3.
        SpinResult result = SpinAt(Reels(@"""WildMultipliers"": [ { ""Multiplier"": 3, ""Weight"": 1 } ],"), user, 1, 0, 0);

        Assert.Equal(2, result.DisplayMechanics.OfType<RandomWildSymbolMultiplierDisplayMechanic>().Count(m => m.Multiplier == 3 && m.IsActiveInSpin));
        Assert.Equal(new[] { 1.0, 9.0 }, result.Winnings.Select(w => w.Multiplier).OrderBy(m => m));
        Assert.Equal(100, user.Credits);
        Assert.Empty(SpinAt(Reels(""), new User(), 1, 0, 0).DisplayMechanics);
    }

    [Fact]
    public void ABonusRoundSpendsOneOfItsResourcePaysWhatItDrewAndHandsOn()
    {
        var config = (Collapsing.CollapsingReelConfig)MachineConfig.CreateBonusConfigBasedOnType("CollapsingReel", new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
            @"{ ""Type"": ""CollapsingReel"", ""BetResource"": ""Drops"", ""GridWidth"": 4, ""GridHeight"": 4, ""Symbols"": [ { ""Name"": ""a"", ""CreditPerCell"": 1 }, { ""Name"": ""b"", ""CreditPerCell"": 2 } ] }")));
        var cascade = new CollapsingReelBonusMachine(config);
        var user = new User();
        user.SetResource("Drops", 1);

        Spin drop = cascade.Spin(10, user, new SpinOptions { PRNG = new LCG(4) });
        Assert.True(drop.Result.CollapsingResult.TotalWin > 0);
        Assert.Equal(drop.Result.CollapsingResult.TotalWin, drop.GetCreditsAwarded());
        Assert.Equal(drop.GetCreditsAwarded(), user.Credits);
        Assert.False(cascade.CanSpin(1, user));
        Assert.True(cascade.ShouldAutoSpinInTransition());

        var grab = new PickIndependentBonusMachine((PickIndependentConfig)MachineConfig.CreateBonusConfigBasedOnType("PickIndependent", new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
            @"{ ""BetResource"": ""Grab"", ""NumPicks"": 4, ""Prizes"": [ { ""Multiplier"": 1 }, { ""Multiplier"": 5 } ] }"))));
        var grabber = new User();
        grabber.SetResource("Grab", 1);
        SpinResult grabbed = grab.Spin(10, grabber, new SpinOptions { PRNG = new LCG(4) }).Result;
        Assert.Equal(4, grabbed.WinningResources.Count);
        Assert.All(grabbed.WinningResources, r => Assert.Contains(r.Count, new[] { 10.0, 50.0 }));
        Assert.Equal(grabbed.WinningResources.Sum(r => r.Count), grabber.Credits);
        Assert.Equal(0, grabber.GetResource("Grab").Count);
    }
}
