using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The bonus families, each played from the start as a player plays it: the lobby,
/// the machine's card, a spin that triggers the bonus (the game's QA seed, SlotLogic.SeedOverwrite,
/// makes it land) and the player's taps, in the game's own process.
/// </summary>
[Collection("Engine")]
public class SeededBonusTests
{
    const string UI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";
    const string Classic = "PersistedElements/UICamera/SlotMachineUI/ClassicMachineSpecificUI(Clone)/";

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
    static void Play(string machine, uint seed, Action<List<Spin>> test, string ui = UI)
    {
        TextWriter console = Console.Out;
        GameHost.Start(Path.Combine(Path.GetTempPath(), "game-seeded-bonus-" + Guid.NewGuid().ToString("N")));
        try
        {
            Do("wait 15");
            InProcess.PastScriptedWins();
            Do("click " + HostSession.CardInView(InProcess.Run, machine));
            Do("wait 10");
            List<Spin> spins = new List<Spin>();
            SimpleMachineRoot root = UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>();
            if (root != null)
            {
                root.OnSpinObserver += spins.Add;
            }
            SlotLogic.SeedOverwrite = seed;
            Do("click " + ui + "SpinButton");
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
            Assert.Equal((30000 - 100 + Won(spins)).ToString("#,###0"), Text(UI + "CreditDisplay"));
        });
    }

    [Fact]
    public void WildsLandedInTheFreeSpinsStickUntilTheFreeSpinsEnd()
    {
        Play("StickyWilds", 583, spins =>
        {
            Do("wait 60");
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
            Assert.Equal(140, Won(spins));
            Assert.Equal("140", Text(UI + "WinDisplay"));
            Do("wait 5");
            Assert.Empty(GameObject.Find("WildMultipliers/Reels").GetComponentsInChildren<tk2dTextMesh>());
        });
    }

    [Fact]
    public void ACascadeBonusDropsGridsWhoseMatchesClearAndPayInChains()
    {
        Play("Cascade", 10983, spins =>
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
            Assert.Equal(2710, Won(spins));
            Assert.Equal("2,710", Text(UI + "WinDisplay"));
            Assert.Equal("32,610", Text(UI + "CreditDisplay"));
        });
    }

    [Fact]
    public void APickBonusPaysThePrizesItsTapsRevealUntilTheEnd()
    {
        Play("PickBonus", 10, spins =>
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
            Assert.Equal("30,600", Text(UI + "CreditDisplay"));
            // The next spin is the reels' again: it is charged and earns experience.
            Do("click " + UI + "SpinButton");
            Assert.Equal(200, Player.Exp);
        });
        // The classic machines' picks: prizes until the end, or a board's tiles turned until an end
        // tile, each showing its picture, the second of a pair the pair's pay. The round's win is
        // what it paid.
        foreach ((string machine, string view, uint seed, string shown, string won) in new[] { ("PickPrizes", "PickRandom", 21u, "200 200 100 200 EndBonus", "700"),
            ("FindPairs", "FindPair", 8u, "Crown Seven Bell Cherry Bar 300 2,200 1,200 EndBonus", "3,700") })
        {
            Play(machine, seed, spins =>
            {
                Do("wait 8");
                Do("click PersistedElements/UICamera/TransitionDialog");
                Do("wait 12");
                string items = machine + "/" + view + "BonusView/Item";
                string[] picks = shown.Split(' ');
                for (int i = 1; i <= picks.Length; i++)
                {
                    Do("click " + items + i);
                }
                Assert.Equal(picks, picks.Select((p, i) => Text(items + (i + 1) + "/Value")));
                Assert.Equal(won, Text(machine + "/" + view + "BonusView/WinText"));
                Do("wait 25");
                Assert.Equal(won, Text(UI + "WinDisplay"));
                Assert.Equal((29900 + double.Parse(won, System.Globalization.NumberStyles.Number)).ToString("#,###0"), Text(UI + "CreditDisplay"));
            });
        }
    }

    [Fact]
    public void MatchingThreeTilesWinsTheFreeSpinsOfTheTileMatched()
    {
        Play("MatchThree", 31, spins =>
        {
            Do("wait 15");
            foreach (int tile in new[] { 1, 2, 3, 4, 5 })
            {
                Do("click MatchThree/Tiles/Item" + tile + "/Tile(Clone)");
            }
            Assert.Equal(new[] { "Gem", "Gem", "Coin", "Gem", null }, new[] { 1, 2, 3, 4, 5 }.Select(i => Text("MatchThree/Tiles/Item" + i + "/Tile(Clone)/Gem") ?? Text("MatchThree/Tiles/Item" + i + "/Tile(Clone)/Coin")));
            Assert.Equal("Match", Text("MatchThree/Tiles/Item4/Tile(Clone)/Matched"));
            Assert.Null(Text("MatchThree/Tiles/Item3/Tile(Clone)/Matched"));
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
        Play("CashGrab", 10, spins =>
        {
            Do("wait 15");
            for (int i = 0; i < 5; i++)
            {
                Do("click CashGrab/Grab/Cyclone/Token(Clone)");
            }
            Assert.Equal(new[] { "100", "100", "200", "200", "200" }, GameObject.Find("CashGrab/Grab/Cyclone").transform.Cast<Transform>().Select(t => t.GetComponent<tk2dTextMesh>()?.text).Where(t => t != null).OrderBy(t => t));
            Assert.False(Shows("CashGrab/Grab/Cyclone/Token(Clone)"));
            Do("wait 10");

            Assert.True(Shows("CashGrab/Reels"));
            Assert.Equal("800", Text(UI + "WinDisplay"));
            Assert.Equal("30,700", Text(UI + "CreditDisplay"));
        });
    }

    [Fact]
    public void ASevenOnTheMiddleRowLocksItsReelForFreeRespinsWhoseWinsClimbTheMultipliers()
    {
        Play("Respins", 1834, spins =>
        {
            Do("wait 4");
            // The fourth reel's seven locks it for three respins, shown on their counter, the round at x1.
            LockedReelBuff locked = Player.BuffManager.ActiveBuffs.OfType<LockedReelBuff>().Single();
            Assert.Equal((3, 3), (locked.ReelIndex, locked.TurnsRemaining));
            Assert.Equal("3", Text("PersistedElements/Dialogs/RespinCounterDialog/RewardTextMiddle"));
            Assert.Equal("x1", Text("Respins/Reels/Trigger(Clone)/Multiplier"));
            Do("wait 5");
            Assert.Equal("Locked", Text("Respins/Reels/Reel4/VFX_Respin_Reel(Clone)"));
            for (int i = 0; i < 80 && Text("Respins/Reels/BigWinCelebration(Clone)/TextField") != "1,020"; i++)
            {
                Do("wait 0.5");
            }

            // The round's total celebrates: the respins were free, the reel held its seven, and each
            // winning respin paid at the next multiplier.
            Assert.Equal("1,020", Text("Respins/Reels/BigWinCelebration(Clone)/TextField"));
            Assert.Equal(4, spins.Count);
            Assert.All(spins.Skip(1), s => Assert.Equal((0.0, spins[0].Result.FinalPositions[3]), (s.Result.SpinCost.Count, s.Result.FinalPositions[3])));
            Assert.Equal(new[] { 2.0, 3.0, 5.0 }, spins.Skip(1).Select(s => s.Result.Winnings.Max(w => w.Multiplier)));
            Assert.Equal(1020, Won(spins));
            Do("wait 5");
            Assert.False(Shows("PersistedElements/Dialogs/RespinCounterDialog"));
            Assert.Equal("1,020", Text(UI + "WinDisplay"));
            Assert.Equal("30,920", Text(UI + "CreditDisplay"));

            // The next spin is charged again, the round's buffs gone.
            Do("click " + UI + "SpinButton");
            Assert.Equal(-100, spins[4].Result.SpinCost.Count);
            Assert.Empty(Player.BuffManager.ActiveBuffs.OfType<LockedReelBuff>());
        });
    }

    [Fact]
    public void ALockedReelsRoundOnAMachineWithNoCustomWinAnimationEndsAndTheNextSpinPlays()
    {
        Play("Respins", 1834, spins =>
        {
            // With no custom win animation the round's big total has nothing to celebrate: the
            // round still ends, paid, and the machine spins again.
            UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>().CustomWinAnimation = null;
            Do("wait 40");
            Assert.Equal(4, spins.Count);
            Assert.Equal("30,920", Text(UI + "CreditDisplay"));

            Do("click " + UI + "SpinButton");
            Assert.Equal(-100, spins[4].Result.SpinCost.Count);
        });
    }

    [Fact]
    public void AMegaSymbolAndABurstOfWildsCoverTheReelsAndPayAsTheyCover()
    {
        Play("Respins", 1001, spins =>
        {
            Do("wait 3");
            SpinResult result = spins[0].Result;
            MegaSymbolDisplayMechanic mega = result.DisplayMechanics.OfType<MegaSymbolDisplayMechanic>().Single();
            WildBurstDisplayMechanic burst = result.DisplayMechanics.OfType<WildBurstDisplayMechanic>().Single();
            // A mega bell over the first three reels, a wild burst from the fourth reel's bottom row.
            Assert.Equal(("Bell", 0, 0, 3, 3), (mega.Symbol.Name, mega.Points[0].X, mega.Points[0].Y, mega.Shape.Width, mega.Shape.Height));
            Assert.Equal((3, 2), (burst.Points.Single().X, burst.Points.Single().Y));
            Assert.All(result.MachineSymbols.Take(3), reel => Assert.All(reel, symbol => Assert.Equal("Bell", symbol.Name)));
            Assert.True(result.MachineSymbols[3][2].IsWild());
            Assert.Equal("Mega Bell", Text("Respins/Reels/Reel2/VFX_Win_Bell(Clone)"));
            Assert.Equal("Wild", Text("Respins/Reels/Reel4/VFX_Win_Wild(Clone)"));
            Do("wait 8");

            // The bells pay their three lines.
            Assert.Equal(new[] { 0, 1, 2 }, result.Winnings.Cast<WinningLine>().Select(w => w.Payline.Index).OrderBy(i => i));
            Assert.Equal(600, Won(spins));
            Assert.Equal("600", Text(UI + "WinDisplay"));
            Assert.Equal("30,500", Text(UI + "CreditDisplay"));
        });
    }

    [Fact]
    public void AMysteryRevealsAReelSlidesIntoTheLineAndAWinReplays()
    {
        Play("Mystery", 55, spins =>
        {
            Do("wait 3");
            // The second reel's mystery turns on the line as the third reel slides its own onto it.
            Assert.True(Shows("Mystery/Reels/Reel2/Mystery_MysteryReel(Clone)"));
            Do("wait 10");
            SpinResult revealed = spins[0].Result;
            Assert.Equal(new[] { 0, 0, -1 }, revealed.PositionShifts);
            Assert.Equal(new[] { "Bell", "Bell", "Bell" }, revealed.MysteryReveal.ActualResults.Select(s => s.Name));
            Assert.Equal(new[] { "Bell", "Bell", "Bell" }, new[] { 1, 2, 3 }.Select(i => GameObject.Find("Mystery/Reels/Reel" + i).GetComponent<SimpleReelView>().GetSymbolAtIndex(1).Symbol.Name));
            Assert.Equal("500", Text(Classic + "WinDisplay"));
            Assert.Equal("30,400", Text(Classic + "CreditDisplay"));

            // Three cherries replay once: the reels land so again, and the win pays twice.
            SlotLogic.OverwriteSeed(171);
            Do("click " + Classic + "SpinButton");
            Do("wait 4");
            Assert.Equal(1, spins[1].Result.ReplayCount);
            Assert.Equal("300", Text(Classic + "WinDisplay"));
            Do("wait 10");
            Assert.Equal(600, spins[1].GetCreditsAwarded());
            Assert.Equal("600", Text(Classic + "WinDisplay"));
            Assert.Equal("30,900", Text(Classic + "CreditDisplay"));
        }, Classic);
    }

    [Fact]
    public void TheWeeksMatchPickEventPaysTheTileMatchedThreeTimes()
    {
        Play("MatchThree", 38, spins =>
        {
            // The spin hits the event: its corner UI plays the trigger and its pick dialog opens
            // with each tile's prize at the bet, the gem's the running progressive.
            Do("wait 6");
            const string dialog = HostSession.Dialogs + "MatchThreeBonusDialog/View/";
            Assert.True(spins[0].Result.AnyBasicFeaturesHit);
            Assert.Equal("Match bonus!", Text(UI + "BasicFeatureUILayer/MatchThreeBonusEventUI(Clone)/Trigger"));
            Assert.Equal(new[] { "2,000", "1,000" }, new[] { "Bell", "Coin" }.Select(a => Text(dialog + a + "Meter/Winnings")));
            double progressive = double.Parse(Text(dialog + "GemMeter/Winnings"), System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(progressive, 50000, 60000);
            for (int i = 1; i <= 9; i++)
            {
                Do("click " + dialog + "Spot" + i + "/Tile(Clone)");
            }
            // The picks end on the third tile of one kind: its three tiles match.
            string[] tiles = Enumerable.Range(1, 9).Select(i => dialog + "Spot" + i + "/Tile(Clone)/").ToArray();
            string[] matched = tiles.Where(t => Text(t + "Matched") == "Match").Select(t => new[] { "Gem", "Bell", "Coin" }.Single(a => Text(t + a) != null)).ToArray();
            Assert.Equal(3, matched.Length);
            Assert.Single(matched.Distinct());
            Do("wait 12");

            // The round pays the prize of the kind matched, the gem's the progressive.
            double won = Player.Credits - 29900;
            if (matched[0] == "Gem")
            {
                Assert.InRange(won, progressive, progressive * 1.1);
            }
            else
            {
                Assert.Equal(matched[0] == "Bell" ? 2000 : 1000, won);
            }
            Assert.False(Shows(HostSession.Dialogs + "MatchThreeBonusDialog"));
            Assert.Equal(Util.CreditFormat(Player.Credits, false, false, Util.DecimalFormat.NoDecimals), Text(UI + "CreditDisplay"));
            Assert.Equal(Util.CreditFormat(won), Text(UI + "WinDisplay"));
        });
    }

    [Fact]
    public void FourStarsAnywherePayTheirJackpotBesideTheFreeSpins()
    {
        Play("StickyWilds", 2391, spins =>
        {
            const string jackpots = "StickyWilds/Reels/Jackpots/";
            Assert.Equal(new[] { "1,000", "5,000", "25,000" }, new[] { 1, 2, 3 }.Select(i => Text(jackpots + "Jackpot" + i + "/Reward")));
            // The jackpot of four blinks while the others stay.
            bool blinked = false;
            for (int i = 0; i < 20; i++)
            {
                Do("wait 0.25");
                blinked |= Text(jackpots + "Jackpot2/Reward") == null && Text(jackpots + "Jackpot1/Reward") != null;
            }
            Assert.True(blinked);
            Assert.Equal(4, spins[0].Result.MultiScatterJackpotResult.MatchCount);
            Assert.Equal(5000, spins[0].GetCreditsAwarded());
            Assert.Equal(5, Player.GetResource("FreeSpin").Count);
            Assert.Equal("5,000", Text(UI + "WinDisplay"));
            Do("wait 60");

            Assert.True(Shows("StickyWilds/Reels") && !Shows("StickyWilds/FreeSpinReels"));
            Assert.Equal((30000 - 100 + Won(spins)).ToString("#,###0"), Text(UI + "CreditDisplay"));
        });
    }

    [Fact]
    public void FourStarsOnAMachineWithNoJackpotModulesStillPayAndPlayTheFreeSpins()
    {
        Play("StickyWilds", 2391, spins =>
        {
            // Nothing to highlight: the jackpot is paid all the same and the free spins play out.
            UnityEngine.Object.FindObjectOfType<MultiScatterJackpotFeatureView>().JackpotModules.Clear();
            Do("wait 60");
            Assert.Equal(0, Player.GetResource("FreeSpin").Count);
            Assert.Equal((30000 - 100 + Won(spins)).ToString("#,###0"), Text(UI + "CreditDisplay"));
        });
    }

    [Fact]
    public void AWildLandedOnMeadowFillsItsReelAndPaysTheLinesThroughIt()
    {
        Play("Meadow", 4627, spins =>
        {
            Do("wait 4");
            // The wild on the second reel's bottom row fills the reel: the middle line's tulips
            // pay through it.
            Assert.All(spins[0].Result.MachineSymbols[1], s => Assert.True(s.IsWild()));
            Assert.Equal("Wild", Text("Meadow/Reels/Reel2/Wild(Clone)"));
            Assert.False(Shows("Meadow/Reels/Reel1/Wild(Clone)"));
            WinningLine line = spins[0].Result.Winnings.Cast<WinningLine>().Single();
            Assert.Equal(new[] { "Tulip", "Wild", "Tulip" }, line.GetWinningPaylineSymbols().Select(p => p.Symbol.Name));
            Assert.Equal(1, line.Symbols[1].y);
            Assert.Equal("30", Text(UI + "WinDisplay"));
        });
    }

    [Fact]
    public void TreasureTrailsLanternLightsItsTrailItsCoinsPayTheirLevelAndTurboShowsThePayAtOnce()
    {
        Play("TreasureTrail", 46, spins =>
        {
            Do("wait 9");
            // Three coins pay their level's bonus credit (twice the bet at the first level), which
            // the reels show.
            Assert.Equal(2, spins[0].Result.Winnings.Single().Multiplier);
            Assert.Equal(200, spins[0].GetCreditsAwarded());
            Assert.Equal("200", Text("TreasureTrail/Reels/BonusCredit"));
            // Once the win has shown, the lantern lights the trail's first lamp, and the machine
            // spins again.
            Assert.Equal("Lit", Text("TreasureTrail/Reels/Trail/Step1"));
            Assert.False(Shows("TreasureTrail/Reels/Trail/Step2"));
            Assert.Equal(1, Player.GetResource("TreasureTrail_TrailPosition").Count);
            Do("wait 5");
            Assert.Equal(2, spins.Count);

            // Turbo on, a spin's pay (from the QA seed, its coins alone) shows in the credits as
            // soon as the reels stop, without the bet's and the win's rollups.
            const string bar = UI + "BottomUIAnchor/MinimalBottomUI(Clone)/";
            Assert.True(Shows(bar + "TurboButton/Off"));
            Do("click " + bar + "TurboButton");
            Assert.True(Shows(bar + "TurboButton/On") && !Shows(bar + "TurboButton/Off"));
            SlotLogic.OverwriteSeed(15);
            Do("click " + bar + "SpinButton");
            Do("wait 3");
            Assert.Equal(200, spins[2].GetCreditsAwarded());
            Assert.Equal(Player.Credits.ToString("#,###0"), Text(UI + "CreditDisplay"));
        });
    }

    [Fact]
    public void APickThatContinuesLeadsToAChoiceOfFreeSpinsWhoseMeterCountsThem()
    {
        Play("TreasureTrail", 42, spins =>
        {
            Do("wait 15");
            foreach (int item in new[] { 1, 2, 3, 4 })
            {
                Do("click TreasureTrail/Picks/Item" + item);
            }
            // Three prizes, then the way on.
            List<tk2dTextMesh> revealed = GameObject.Find("TreasureTrail/Picks").GetComponentsInChildren<tk2dTextMesh>()
                .OrderBy(t => -t.transform.position.y).ThenBy(t => t.transform.position.x).ToList();
            Assert.Equal(new[] { "1x", "3x", "1x" }, revealed.Take(3).Select(t => t.text));
            Assert.Equal("Continue(Clone)", revealed[3].name);
            Do("wait 10");

            // The choice: each round of free spins the machine has, with the spins it grants.
            Assert.Equal(new[] { "10 FreeSpin", "5 SuperSpin" }, new[] { "FreeSpin", "SuperSpin" }.Select(b => Text("TreasureTrail/Choices/" + b + "/Label")));
            Do("click TreasureTrail/Choices/FreeSpin");
            Assert.Equal(10, Player.GetResource("FreeSpin").Count);
            Do("wait 10");
            Assert.True(Shows("TreasureTrail/FreeSpinReels") && !Shows("TreasureTrail/Choices"));
            const string meter = "TreasureTrail/FreeSpinReels/FreespinMeter/";
            Assert.Equal("10", Text(meter + "Of"));
            Assert.Equal(spins.Count(s => s.Result.SpinCost.Name == "FreeSpin").ToString(), Text(meter + "Spin"));
            Do("wait 60");

            // The picks paid 500, the free spins what they won.
            Assert.True(Shows("TreasureTrail/Reels") && !Shows("TreasureTrail/FreeSpinReels"));
            Assert.Equal(10, spins.Count(s => s.Result.SpinCost.Name == "FreeSpin"));
            Assert.Equal(30000 - 100 + 500 + Won(spins), Player.Credits);
        });
    }

    [Fact]
    public void GatesOpenFreeSpinsThatPayTheMultiplierPicked()
    {
        Play("Gates", 1, spins =>
        {
            Do("wait 6");
            Do("click Gates/Background/FreeSpinTransition/Gate2");
            int multiplier = Player.BuffManager.FreeSpinMultiplier["Gates"];
            Assert.Equal(multiplier + "x", Text("Gates/Background/FreeSpinTransition/Gate2/Value"));
            SlotsStateMachine slot = (SlotsStateMachine)UnityEngine.Object.FindObjectOfType<GameLogic>().FreeSpinSlot.GetStateMachine();
            List<Spin> free = new List<Spin>();
            string summary = null;
            for (int i = 0; i < 40; i++)
            {
                Do("wait 1");
                if (slot.LastSpin != null && !free.Contains(slot.LastSpin))
                {
                    free.Add(slot.LastSpin);
                }
                summary = Text("PersistedElements/UICamera/FreeSpinSummaryDialog") ?? summary;
            }

            // Every win of the five free spins paid times the multiplier picked, which ends with them.
            Assert.Equal(5, free.Count);
            Assert.All(free.SelectMany(s => s.Result.Winnings), w => Assert.Equal(multiplier, w.Multiplier));
            Assert.True(Won(free) > 0);
            Assert.Equal("You won " + Won(free).ToString("#,###0") + " credits!", summary);
            Assert.Equal(29900 + Won(free), Player.Credits);
            Assert.False(Player.BuffManager.FreeSpinMultiplier.ContainsKey("Gates"));
        });
    }

    [Fact]
    public void TheWheelStoppingItsMusicAsItFadesForIdlenessEndsTheFadeQuietly()
    {
        Play("WheelBonus", 8, spins =>
        {
            const string Wheel = "WheelBonus/TalvirioWheel70MachineView/";
            Do("wait 8");
            Assert.True(Shows(Wheel + "SpinButton"));
            // The player lingers until the wheel's music fades; the wheel stops it as it lands.
            Do("wait 7");
            Do("click " + Wheel + "SpinButton");
            Do("wait 20");

            Assert.DoesNotContain("FadeMusicIfIdle", HostSession.LogIn(EngineHost.PersistentDataPath));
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

    /// <summary>
    /// One row of three reels whose wild S locks its reel; A A A pays 1.
    /// </summary>
    static SlotMachine Locking(string round) => new SlotMachine(new SlotConfig(System.Text.Encoding.UTF8.GetBytes(@"{ ""Name"": ""L"", ""VisibleSymbolsPerReel"": 1, " + round + @"
        ""Symbols"": [ { ""Name"": ""A"" }, { ""Name"": ""B"" }, { ""Name"": ""S"", ""Type"": ""Wild"" } ],
        ""Layout"": [ [""A"", ""S"", ""B""], [""A"", ""S"", ""B""], [""A"", ""B""] ], ""Paylines"": [ [0, 0, 0] ],
        ""Payouts"": [ { ""Symbols"": [""A""], ""Count"": 3, ""Amount"": 1 } ] }")), null, null);

    static SpinResult Charged(SlotMachine machine, User user, params int[] stops) =>
        machine.Spin(10, user, new SpinOptions { PRNG = new LCG(1), FinalPositionsOverride = stops.ToList() }).Result;

    [Fact]
    public void LockedReelsHoldTheirStopsThroughFreeRespinsPayingAtClimbingMultipliersUntilTheRoundEnds()
    {
        var user = new User();
        SlotMachine machine = Locking(@"""LockedReelsConfigs"": [ { ""Symbol"": ""S"", ""Respins"": 2, ""Multipliers"": [ 2, 3 ] } ],");
        LockedReelsFeature feature = machine.GetFeature<LockedReelsFeature>();

        // The first reel lands S: it locks for two respins; the spin is charged and pays as usual.
        SpinResult trigger = Charged(machine, user, 1, 0, 0);
        Assert.Equal((-10.0, 10.0), (trigger.SpinCost.Count, trigger.Winnings.Single().GetResource().Count));
        LockedReelBuff locked = user.BuffManager.GetLockedReels("L").Single();
        Assert.Equal((0, 1, 2, 2), (locked.ReelIndex, locked.Stop, locked.TotalTurns, locked.TurnsRemaining));
        // A free respin holds the reel whatever it drew; its win pays at the first multiplier.
        SpinResult respin = Charged(machine, user, 0, 0, 0);
        Assert.Equal((0.0, 1, 20.0, 1), (respin.SpinCost.Count, respin.FinalPositions[0], respin.Winnings.Single().GetResource().Count, locked.TurnsRemaining));
        Assert.Equal(2, feature.CurrentMultiplier);
        // The last respin loses: the round ends with it.
        SpinResult last = Charged(machine, user, 0, 2, 0);
        Assert.True(last.IsLockedReelsLastSpin && feature.LockedReelResult.OnSpinEnd);
        Assert.Empty(last.Winnings);
        // Then spins are charged again, the round's buffs gone.
        SpinResult after = Charged(machine, user, 0, 0, 0);
        Assert.Equal((-10.0, 10.0), (after.SpinCost.Count, after.Winnings.Single().GetResource().Count));
        Assert.Empty(user.BuffManager.ActiveBuffs);

        // Sticky respins lock each reel that lands S too, for the respins left; a round until a
        // loss ends at its first losing respin.
        var other = new User();
        SlotMachine sticky = Locking(@"""StickyPattern"": ""MultiStickyRespin"", ""LockedReelsConfigs"": [ { ""Symbol"": ""S"", ""Respins"": 3, ""EndCondition"": ""untillose"" } ],");
        Charged(sticky, other, 1, 0, 0);
        Charged(sticky, other, 0, 1, 0);
        Assert.Equal(new[] { (0, 2, 3), (1, 2, 2) }, other.BuffManager.GetLockedReels("L").Select(b => (b.ReelIndex, b.TurnsRemaining, b.TotalTurns)));
        SpinResult lost = Charged(sticky, other, 0, 0, 1);
        Assert.Equal(new[] { 1, 1, 1 }, lost.FinalPositions);
        Assert.True(lost.IsLockedReelsLastSpin);
        Assert.All(other.BuffManager.GetLockedReels("L"), b => Assert.Equal(0, b.TurnsRemaining));

        // A machine without locked reels locks nothing.
        Charged(Locking(""), other = new User(), 1, 0, 0);
        Assert.Empty(other.BuffManager.ActiveBuffs);
    }

    static string[] Rows(SpinResult result) => new[] { 0, 1 }.Select(y => string.Join(" ", result.MachineSymbols.Select(reel => reel[y].Name))).ToArray();

    [Fact]
    public void MechanicsCoverTheirCellsWithTheSymbolsTheyDrewAndTheLinesPayAsCovered()
    {
        // Both play: a wild bursts from the first reel's lower row (down to the reels' end), then a
        // mega A covers two reels of the upper row from its corner: both lines pay.
        SlotMachine machine = Reels(@"""Mechanics"": [ { ""Type"": ""WildBurst"", ""Chance"": 1, ""Height"": 2 }, { ""Type"": ""MegaSymbol"", ""Chance"": 1, ""Width"": 2 } ],
            ""MechanicWeights"": [ [""W""], [""A""] ],");
        SpinResult result = machine.Spin(10, new User(), new SpinOptions { FreeSpin = true, PRNG = new LCG(2), FinalPositionsOverride = new List<int> { 0, 0, 0 } }).Result;
        WildBurstDisplayMechanic burst = result.DisplayMechanics.OfType<WildBurstDisplayMechanic>().Single();
        MegaSymbolDisplayMechanic mega = result.DisplayMechanics.OfType<MegaSymbolDisplayMechanic>().Single();
        Assert.Equal(("W", 0, 1, "A", 0, 0), (burst.WildSymbol.Name, burst.Points.Single().X, burst.Points.Single().Y, mega.Symbol.Name, mega.Points.Single().X, mega.Points.Single().Y));
        Assert.Equal(new[] { "B A A", "A W A" }, Rows(SpinAt(Reels(""), new User(), 0, 0, 0)));
        Assert.Equal(new[] { "A A A", "W W A" }, Rows(result));
        Assert.Equal(2, result.Winnings.Count);

        // None plays at no chance, nor a mega symbol wider than the reels.
        SpinResult plain = SpinAt(Reels(@"""Mechanics"": [ { ""Type"": ""WildBurst"", ""Chance"": 0 }, { ""Type"": ""MegaSymbol"", ""Chance"": 1, ""Width"": 4 } ],
            ""MechanicWeights"": [ [""W""], [""A""] ],"), new User(), 0, 0, 0);
        Assert.Empty(plain.DisplayMechanics);
        Assert.Equal("B", plain.MachineSymbols[0][0].Name);
    }

    /// <summary>
    /// One line, the middle of three rows; the mystery M turns into B.
    /// </summary>
    static SlotMachine Line(string extra) => new SlotMachine(new SlotConfig(System.Text.Encoding.UTF8.GetBytes(@"{ ""Name"": ""M"", " + extra + @"
        ""Symbols"": [ { ""Name"": ""A"" }, { ""Name"": ""B"" }, { ""Name"": ""C"" }, { ""Name"": ""M"" } ],
        ""Layout"": [ [""A"", ""M"", ""C"", ""C""], [""B"", ""A"", ""C"", ""C""], [""B"", ""A"", ""C"", ""C"", ""C""] ], ""Paylines"": [ [1, 1, 1] ],
        ""MysterySymbolConfigs"": [ { ""SymbolName"": ""M"", ""Substitutes"": [""B""] } ],
        ""Payouts"": [ { ""Symbols"": [""A""], ""Count"": 3, ""Amount"": 1 }, { ""Symbols"": [""B""], ""Count"": 3, ""Amount"": 2 } ] }")), null, null);

    static string Middle(SpinResult result) => string.Join(" ", result.MachineSymbols.Select(reel => reel[1].Name));

    [Fact]
    public void AMysteryRevealsOnTheLineALosingReelSlidesIntoAWinAndAPlainWinReplays()
    {
        SlotMachine machine = Line(@"""MaxPositionShift"": 1, ""PositionShiftChance"": 1, ""ReplayWeights"": [0, 1],");

        // M B B: the mystery turns into B on the line, which pays; a revealed win does not replay.
        SpinResult revealed = SpinAt(machine, new User(), 0, 3, 4);
        Assert.Equal(("B B B", "B B B", 20.0, 0.0), (Middle(revealed), string.Join(" ", revealed.MysteryReveal.ActualResults), revealed.AllWinnings().Single().Count, revealed.ReplayCount));
        // A A C: the third reel slides a row back onto an A, from where it landed.
        SpinResult slid = SpinAt(machine, new User(), 3, 0, 1);
        Assert.Equal(("A A A", 10.0, 0.0), (Middle(slid), slid.AllWinnings().Single().Count, slid.ReplayCount));
        Assert.Equal(new[] { 0, 0, -1 }, slid.PositionShifts);
        Assert.Equal(new[] { 3, 0, 1 }, slid.FinalPositions);
        Assert.Null(slid.MysteryReveal);
        // A A A as landed replays once: it pays twice.
        SpinResult replayed = SpinAt(machine, new User(), 3, 0, 0);
        Assert.Equal((1.0, 20.0), (replayed.ReplayCount, replayed.AllWinnings().Single().Count));

        // Without slides the loss stays.
        SpinResult lost = SpinAt(Line(""), new User(), 3, 0, 1);
        Assert.Equal(("A A C", 0), (Middle(lost), lost.Winnings.Count));
        Assert.Null(lost.PositionShifts);
    }

    [Fact]
    public void AWildExpandsOverItsReelAndFreeSpinsPayThePickedMultiplierOneSpinOfThemAtATime()
    {
        // The first reel shows B over W, the others A over A: the lower line pays, the upper one
        // too once the wild fills its reel.
        SlotMachine Machine(string extra) => new SlotMachine(new SlotConfig(System.Text.Encoding.UTF8.GetBytes(@"{ ""Name"": ""X"", ""VisibleSymbolsPerReel"": 2, " + extra + @"
            ""Symbols"": [ { ""Name"": ""A"" }, { ""Name"": ""B"" }, { ""Name"": ""W"", ""Type"": ""Wild"" } ],
            ""Layout"": [ [""B"", ""W""], [""A"", ""A""], [""A"", ""A""] ], ""Paylines"": [ [0, 0, 0], [1, 1, 1] ],
            ""Payouts"": [ { ""Symbols"": [""A""], ""Count"": 3, ""Amount"": 1 } ] }")), null, null);
        Assert.Single(SpinAt(Machine(""), new User(), 0, 0, 0).Winnings);
        SpinResult expanded = SpinAt(Machine(@"""ExpandingWilds"": true,"), new User(), 0, 0, 0);
        Assert.All(expanded.MachineSymbols[0], s => Assert.True(s.IsWild()));
        Assert.Equal(2, expanded.Winnings.Count);

        // The multiplier picked for the machine's free spins pays on their wins alone; a free
        // spin takes one of them, whatever the bet.
        var user = new User();
        user.BuffManager.FreeSpinMultiplier["X"] = 3;
        Assert.Equal(new[] { 1.0 }, SpinAt(Machine(""), user, 0, 0, 0).Winnings.Select(w => w.Multiplier));
        SlotMachine free = Machine(@"""MachineCategory"": ""FreeSpin"", ""BetResource"": ""FreeSpin"",");
        user.SetResource("FreeSpin", 1);
        Assert.True(free.CanSpin(100, user));
        Spin spin = free.Spin(100, user, new SpinOptions { PRNG = new LCG(1), FinalPositionsOverride = new List<int> { 0, 0, 0 } });
        Assert.Equal(300, spin.GetCreditsAwarded());
        Assert.False(free.CanSpin(100, user));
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
