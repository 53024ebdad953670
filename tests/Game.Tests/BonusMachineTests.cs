/*
 * Plays each bonus machine through the same steps the game uses and checks the outcome against
 * rules derived from its config, not fixed results. A JSON config is turned into its typed config
 * by peeking its "Type" and parsing again from the same stream. The machine is spun with a seeded
 * LCG so its random choices repeat from run to run, and then the view's call (BuildWinnings,
 * TakeTurn or the spin result) is checked. The collapsing reel and slot machine configs are built
 * directly from JSON bytes instead. All tests share the "Engine" collection, so xUnit runs them
 * one at a time with the other tests of that collection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Collapsing;
using Engine;
using Engine.Machine.M59.PrizeWalk;
using Xunit;

/// <summary>
/// The bonus machines' rules, each played as the game plays it: the config built from its JSON
/// the way SimpleMachineRoot builds a secondary machine's config (by its "Type"), the machine
/// spun as SlotLogic spins the current machine, then the call its view makes.
/// </summary>
[Collection("Engine")]
public class BonusMachineTests
{
    /// <summary>
    /// The cast throws InvalidCastException if the JSON's Type builds a config class other than T.
    /// </summary>
    private static T Config<T>(string json) where T : MachineConfig
    {
        var stream = new MemoryStream(Encoding.UTF8.GetBytes(json));
        string type = MachineConfig.PeekType(stream);
        // PeekType reads from the stream, so it is rewound before the full config is parsed from
        // the same bytes.
        stream.Position = 0;
        return (T)MachineConfig.CreateBonusConfigBasedOnType(type, stream);
    }

    /// <summary>
    /// The resource is named as each machine's BetResource. The first test shows that one unit lets
    /// CanSpin pass and that spinning uses it up.
    /// </summary>
    private static User UserWith(string resource)
    {
        var user = new User();
        user.SetResource(resource, 1);
        return user;
    }

    [Fact]
    public void APickRevealsPrizesUntilTheEndPick()
    {
        // Two prizes weighted 3:1, a 5x credit prize and the EndBonus pick. At a bet of 10, every
        // pick before the end pick should be Credits 50 (5 × 10).
        var machine = new PickRandomBonusMachine(Config<PickRandomConfig>(@"{ ""Type"": ""PickRandom"", ""BetResource"": ""PickBonus"", ""NumItems"": 12,
            ""Prizes"": [ { ""Multiplier"": 5, ""Weight"": 3 }, { ""RewardType"": ""EndBonus"", ""Multiplier"": 1, ""Weight"": 1 } ] }"));
        User user = UserWith("PickBonus");

        Assert.True(machine.CanSpin(1, user));
        machine.Spin(10, user, new SpinOptions());
        Queue<Resource> nonWinnings;
        // The picks come back up to and including the end pick, and the unrevealed items go into
        // nonWinnings, so the two together account for all 12 items.
        List<Resource> picks = machine.BuildWinnings(10, out nonWinnings, new LCG(7)).ToList();

        // Spin used the user's only unit of PickBonus, so a second spin is refused.
        Assert.False(machine.CanSpin(1, user));
        Assert.Equal("EndBonus", picks.Last().Name);
        Assert.All(picks.Take(picks.Count - 1), p => Assert.Equal(new Resource { Name = "Credits", Count = 50 }.ToString(), p.ToString()));
        Assert.Equal(12, picks.Count + nonWinnings.Count);
    }

    [Fact]
    public void AWheelPaysTheSliceItLandsOnTimesTheWheelMultiplier()
    {
        // The middle slice has weight 0, so the seeded spin must never land on index 1.
        var machine = new MegaWheelBonusMachine(Config<MegaWheelConfig>(@"{ ""Type"": ""MegaWheel"", ""BetResource"": ""WheelBonus"",
            ""Payouts"": [ { ""BetMultiplier"": 2, ""Weight"": 1 }, { ""BetMultiplier"": 30, ""Weight"": 0 }, { ""BetMultiplier"": 7, ""Weight"": 1 } ] }"));
        User user = UserWith("WheelBonus");
        // The wheel multiplier is read from this user resource. Landing on slice 2, for example,
        // pays 7 × 100 × 3 = 2100.
        user.SetResource(MegaWheelConfig.WHEEL_MULTIPLIER_RESOURCE_NAME, 3);

        Spin spin = machine.Spin(100, user, new SpinOptions { PRNG = new LCG(11) });

        // The wheel's single position is the index of the slice it landed on in Payouts.
        int slice = spin.Result.FinalPositions[0];
        Assert.NotEqual(1, slice);
        Assert.Equal(machine.Config.Payouts[slice].BetMultiplier * 100 * 3, user.Credits);
        Assert.Equal(user.Credits, spin.GetCreditsAwarded());
    }

    [Fact]
    public void ThePrizeWalkMovesTheSpinnerAndPaysTheTokensItWalksOver()
    {
        // The walk starts at (2,1) and has two turns, with one token kind worth 3. With BetAmount
        // 10, each collected token is expected to pay 30.
        var machine = new PrizeWalk59BonusMachine(Config<PrizeWalk59Config>(@"{ ""Type"": ""PrizeWalk59"", ""BetResource"": ""Walk"", ""TurnLimit"": 2,
            ""InitialCursorPosition"": { ""X"": 2, ""Y"": 1 }, ""Tokens"": [ { ""ElementType"": ""CreditToken"", ""Value"": 3 } ] }"));
        User user = UserWith("Walk");
        user.BetAmount = 10;
        machine.Spin(10, user, new SpinOptions { PRNG = new LCG(5) });
        // Turns are taken only after Spin and then BeginSession.
        machine.BeginSession(user);

        machine.TakeTurn();

        var turn = machine.Events.OfType<PrizeWalk59TookTurn>().Single().Events;
        Point move = turn.OfType<PrizeWalk59SpunSpinner>().Single().MoveVector;
        PrizeWalk59MovedCursor cursor = turn.OfType<PrizeWalk59MovedCursor>().Single();
        Assert.Equal(new Point(2 + move.X, 1 + move.Y), cursor.ToPosition);
        // Steps are the move's Manhattan length. A move of (1,-2) crosses 3 cells, collects 3
        // tokens, pays 90 and has the collapse add 3 new elements.
        int steps = System.Math.Abs(move.X) + System.Math.Abs(move.Y);
        Assert.Equal(steps, turn.OfType<PrizeWalk59CollectedTokens>().Single().Events.Count);
        Assert.Equal(steps * 30, user.Credits);
        Assert.Equal(steps, turn.OfType<PrizeWalk59Collapsed>().Single().Events.OfType<PrizeWalk59AddedElement>().Count());
        Assert.True(machine.CanTakeTurn());
        machine.TakeTurn();
        // With TurnLimit 2, the second turn is the last one.
        Assert.False(machine.CanTakeTurn());
    }

    [Fact]
    public void AMatchThreePickEndsOnTheThirdOfTheAssetWon()
    {
        // A result ends once RewardRequiredPicks (3) picks of one asset have been made, and the
        // pay is that asset's prize at the bet.
        var machine = new PickMatchThreeBonusMachine(Config<PickMatchThreeBonusConfig>(@"{ ""Type"": ""PickMatchThreeBonus"", ""BetResource"": ""Match"", ""RewardRequiredPicks"": 3,
            ""PossibleResults"": [ { ""Asset"": ""gem"", ""Multiplier"": 20 }, { ""Asset"": ""coin"", ""Multiplier"": 5 }, { ""Asset"": ""bell"", ""RewardType"": ""FreeSpin"", ""Multiplier"": 8 } ] }"));
        User user = UserWith("Match");

        SpinResult result = machine.Spin(10, user, new SpinOptions { PRNG = new LCG(3) }).Result;

        var picks = result.TotalPicks.Cast<PickRandomResult>().Select(p => p.Asset).ToList();
        Assert.Equal(result.WinningAssetName, picks.Last());
        Assert.Equal(3, picks.Count(a => a == result.WinningAssetName));
        // Every other asset may appear at most twice; a third copy would have ended the picks on
        // that asset first.
        Assert.All(picks.GroupBy(a => a).Where(g => g.Key != result.WinningAssetName), g => Assert.True(g.Count() < 3));
        BonusPrize won = machine.Config.PossibleResults.Single(p => p.Asset == result.WinningAssetName);
        Assert.Equal(won.ToResource(10).ToString(), result.WinningResources.Single().ToString());
    }

    [Fact]
    public void ACollapseClearsGroupsPaysThemAndRefillsTheColumns()
    {
        // A 4×4 grid where only groups of at least three cells clear. Symbol a pays 1 per cell and
        // b pays 2.
        var config = new CollapsingReelConfig(new MemoryStream(Encoding.UTF8.GetBytes(@"{ ""GridWidth"": 4, ""GridHeight"": 4, ""MinMatch"": 3,
            ""Symbols"": [ { ""Name"": ""a"", ""CreditPerCell"": 1 }, { ""Name"": ""b"", ""CreditPerCell"": 2 } ] }")));
        var user = new User();

        CollapsingReelGameResult result = new CollapsingReelGame(config).Play(10, user, new LCG(1));

        var operations = result.OperationGraphResults.SelectMany(cascade => cascade).Select(o => o.Result).ToList();
        Assert.NotEmpty(operations);
        Assert.All(operations, o => Assert.True(o.GridPoints.Count >= 3));
        // The column queues hold the 16 starting cells plus one refill for each cleared cell. Two
        // cascades clearing 3 and 4 cells, for example, give 23 symbols.
        Assert.Equal(16 + operations.Sum(o => o.GridPoints.Count), result.ColumnSymbolQueue.Sum(q => q.Count));
        // The win is the sum of each cleared cell's CreditModifier, and the same amount reaches
        // the user.
        Assert.Equal(operations.Sum(o => o.GridPoints.Sum(p => p.CreditModifier)), result.TotalWin);
        Assert.Equal(result.TotalWin, user.Credits);
    }

    [Fact]
    public void ASpinRollsItsBasicFeaturesAndPaysTheMultiScatterJackpot()
    {
        // Three reels each show one S, and a jackpot is set for 2 or 3 scatters. All three reels
        // match, so the 3-count jackpot of 500 applies.
        var config = new SlotConfig(Encoding.UTF8.GetBytes(@"{ ""Name"": ""M"", ""VisibleSymbolsPerReel"": 1,
            ""Symbols"": [ { ""Name"": ""S"", ""Type"": ""Scatter"" } ], ""Layout"": [ [""S""], [""S""], [""S""] ], ""Paylines"": [ [0, 0, 0] ],
            ""MultiScatterJackpots"": [ { ""Symbol"": ""S"", ""MatchCounts"": [2, 3], ""Jackpots"": [100, 500] } ] }"));
        var user = new User();
        // With FreeSpin set, the new user's credits are expected to end at exactly the 500
        // jackpot. The watermark's HitRate of 1 is expected to make it both hit and anticipate.
        var options = new SpinOptions { FreeSpin = true, PRNG = new LCG(9), ActiveBasicFeatures = new List<BasicBonusFeature> { new WatermarkFeature { HitRate = 1 } } };

        SpinResult result = new SlotMachine(config, null, null).Spin(10, user, options).Result;

        Assert.True(result.AnyBasicFeaturesHit && result.AnyBasicFeaturesAnticipating);
        Assert.Equal(3, result.MultiScatterJackpotResult.MatchCount);
        Assert.Equal(500, user.Credits);
    }
}
