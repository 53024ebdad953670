using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Engine;
using Xunit;

/// <summary>
/// The bonus families as a player plays them: a machine from the lobby, spins until its stars
/// start the bonus, then the bonus's own taps.
/// </summary>
[Collection("Engine")]
public class BonusGameTests
{
    const string MachineUI = "PersistedElements/UICamera/SlotMachineUI/DefaultMachineSpecificUI(Clone)/";

    /// <summary>
    /// A new player on the machine of the lobby card showing that name, the lobby scrolled along
    /// until the card shows.
    /// </summary>
    internal static HostSession Open(string machine)
    {
        HostSession game = new HostSession();
        game.Wait(15);
        for (int i = 0; i < 10; i++)
        {
            string[] cards = game.Do("tree").Split("SingleCardPrefab(Clone) (button)");
            int card = Array.FindIndex(cards, c => c.Contains("Image [" + machine + "]"));
            if (card > 0)
            {
                game.Click("Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/SingleCardPrefab(Clone)#" + card);
                game.Wait(10);
                return game;
            }
            game.Do("scroll Lobby/ScrollArea " + Math.Min(1, 0.2 * (i + 1)).ToString(System.Globalization.CultureInfo.InvariantCulture));
            game.Wait(1);
        }
        throw new InvalidOperationException("no card " + machine);
    }

    /// <summary>
    /// Spins from the game's QA seed whose first spin lands the stars until the path shows (the
    /// bonus has started), each spin left to settle (the bet and the win roll through the credits);
    /// before is what the credits showed before that spin.
    /// </summary>
    static Dictionary<string, TreeNode> SpinUntil(HostSession game, string path, out double before)
    {
        Seed(game, 8);
        before = 0;
        for (int i = 0; i < 30; i++)
        {
            Dictionary<string, TreeNode> tree = Settled(game);
            if (tree.ContainsKey(path))
            {
                return tree;
            }
            if (tree.ContainsKey(MachineUI + "SpinButton"))
            {
                before = Credits(tree);
                game.Click(MachineUI + "SpinButton");
                game.Wait(6);
            }
        }
        throw new InvalidOperationException("no bonus after 30 spins: " + game.Do("tree"));
    }

    /// <summary>The screen once the credits and the win shown (if shown) have stopped rolling.</summary>
    static Dictionary<string, TreeNode> Settled(HostSession game)
    {
        Dictionary<string, TreeNode> tree = game.Tree();
        for (int i = 0; i < 15; i++)
        {
            game.Wait(2);
            Dictionary<string, TreeNode> next = game.Tree();
            if (Shown(next) == Shown(tree))
            {
                return next;
            }
            tree = next;
        }
        return tree;
    }

    static string Shown(Dictionary<string, TreeNode> tree) => string.Join("|", new[] { "CreditDisplay", "WinDisplay" }
        .Select(n => tree.TryGetValue(MachineUI + n, out TreeNode shown) ? shown.Text : ""));

    static double Number(Dictionary<string, TreeNode> tree, string path)
    {
        return double.Parse(tree[path].Text, NumberStyles.Number, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Back on a classic machine's slot after its bonus (its machine pays no lines): the spin
    /// that started it shows the bonus's pay as its win, and the credits have risen by it.
    /// </summary>
    static void AssertPaid(HostSession game, double before, string bonus)
    {
        game.Wait(12);
        Dictionary<string, TreeNode> tree = Settled(game);
        Assert.DoesNotContain(tree.Keys, k => k.Contains("BonusView/"));
        Assert.Equal(bonus, tree[MachineUI + "WinDisplay"].Text);
        Assert.Equal(before + Win(tree), Credits(tree));
    }

    static double Credits(Dictionary<string, TreeNode> tree) => Number(tree, MachineUI + "CreditDisplay");

    static double Win(Dictionary<string, TreeNode> tree) => Number(tree, MachineUI + "WinDisplay");

    [Fact]
    public void StarsSpinTheWheelsThatPayCreditsOrPickTheFreeSpinsPrizes()
    {
        // The chained wheels: credits, or free spins.
        using (HostSession game = Open("WheelBonus"))
        {
            const string wheel = "WheelBonus/TalvirioWheel70MachineView/";
            SpinUntil(game, wheel + "SpinButton", out double before);
            game.Click(wheel + "SpinButton");
            bool freeSpins = false;
            Dictionary<string, TreeNode> tree = game.Tree();
            for (int i = 0; i < 30 && (!tree.ContainsKey("WheelBonus/Reels") || tree.ContainsKey(wheel + "WheelContainer") || tree.ContainsKey("WheelBonus/FreeSpinReels")); i++)
            {
                game.Wait(3);
                tree = game.Tree();
                freeSpins |= tree.ContainsKey("WheelBonus/FreeSpinReels");
            }
            tree = Settled(game);
            // Back on the reels (the machine pays no lines): the spin's bet paid and the wheels'
            // credits or the free spins' wins shown as its win.
            Assert.True(freeSpins || Win(tree) > 0);
            Assert.Equal(before - 100 + Win(tree), Credits(tree));
        }
        // The wheel before free spins: its pick is what each star pays in them.
        using (HostSession game = Open("PreFSWheel"))
        {
            const string wheel = "PreFSWheel/PreFSWheelMachine/";
            SpinUntil(game, wheel + "SkipButton", out _);
            Assert.Equal(new[] { "$100", "$200", "$300", "$400", "$100", "$200", "$300", "$800" },
                Regex.Matches(game.Do("tree"), "Prize \"([^\"]*)\"").Select(m => m.Groups[1].Value));
            // The wheel picks a box, then the free spins play and the reels come back.
            double pick = 0;
            Dictionary<string, TreeNode> tree = game.Tree();
            for (int i = 0; i < 30 && !tree.ContainsKey("PreFSWheel/Reels"); i++)
            {
                game.Wait(2);
                tree = game.Tree();
                pick = tree.ContainsKey(wheel + "CreditsRewardPerRespinBonusLandingTextNum") ? Number(tree, wheel + "CreditsRewardPerRespinBonusLandingTextNum") : pick;
            }
            Assert.Contains(pick, new double[] { 100, 200, 300, 400, 800 });
            Assert.Equal(0, Win(Settled(game)) % pick);
        }
        // The mega wheel of a classic machine: the slice landed times the bet.
        using (HostSession game = Open("MegaWheel"))
        {
            const string wheel = "MegaWheel/MegaWheelBonusView/";
            double before = Credits(SpinUntil(game, "PersistedElements/UICamera/TransitionDialog", out _));
            game.Click("PersistedElements/UICamera/TransitionDialog");
            game.Wait(6);
            game.Click(wheel + "SpinButton");
            game.Wait(8);
            Dictionary<string, TreeNode> tree = game.Tree();
            Assert.Equal(Number(tree, wheel + "WheelMultiplierText") * 100, Number(tree, wheel + "WinText"));
            AssertPaid(game, before, tree[wheel + "WinText"].Text);
        }
    }

    [Fact]
    public void StarsCastTheLineAndTheFishCaughtPaysItsPrize()
    {
        using HostSession game = Open("Fishing");
        const string fishing = "Fishing/SimpleFishingMachine/";
        Dictionary<string, TreeNode> tree = SpinUntil(game, fishing + "SpinButton", out double before);
        // The prizes of the wheel's fish at the bet of 100.
        string[] prizes = Enumerable.Range(0, 5).Select(i => tree[fishing + "Scene/Fish" + i + "/SimpleFishObject(Clone)/Value"].Text).ToArray();
        Assert.Equal(new[] { "2,500", "200", "500", "100", "800" }, prizes);

        game.Click(fishing + "SpinButton");
        game.Wait(2);
        game.Click(fishing + "TouchObject");
        game.Wait(8);
        tree = Settled(game);

        // The catch's prize is the spin's win (the machine pays no lines).
        Assert.True(tree.ContainsKey("Fishing/Reels"));
        Assert.Contains(tree[MachineUI + "WinDisplay"].Text, prizes);
        Assert.Equal(before - 100 + Win(tree), Credits(tree));

        // The next round (the seed again) opens with no win shown.
        Seed(game, 8, 8);
        game.Click(MachineUI + "SpinButton");
        game.Wait(8);
        tree = game.Tree();
        Assert.True(tree.ContainsKey(fishing + "SpinButton"));
        Assert.DoesNotContain(tree.Keys, k => k.StartsWith(fishing + "Win"));
    }

    [Fact]
    public void StarsStartThePrizeWalkWhoseStepsCollectCreditsUntilTheLivesOrTurnsRunOut()
    {
        using HostSession game = Open("PrizeWalk");
        const string walk = "PrizeWalk/PrizeWalk59MachineView/";
        Dictionary<string, TreeNode> tree = SpinUntil(game, walk + "SpinButton", out double before);
        Assert.Equal("2", tree[walk + "LivesText"].Text);
        Assert.Equal("6", tree[walk + "TurnLimitText"].Text);
        // The reels' spin button is refused while the board is up (no bet is charged).
        game.Click(MachineUI + "SpinButton");

        // Each tap the spinner is ready for takes a turn, up to the limit.
        int turn = 0;
        for (int i = 0; tree.ContainsKey(walk + "SpinButton"); i++)
        {
            Assert.True(i < 20);
            game.Click(walk + "SpinButton");
            game.Wait(10);
            tree = game.Tree();
            if (tree.ContainsKey(walk + "TurnNumberText"))
            {
                Assert.InRange(int.Parse(tree[walk + "TurnNumberText"].Text), turn, 6);
                turn = int.Parse(tree[walk + "TurnNumberText"].Text);
            }
        }
        tree = Settled(game);

        Assert.True(tree.ContainsKey("PrizeWalk/Reels"));
        // The walk's credits are the spin's win (the machine pays no lines).
        Assert.Equal(before - 100 + Win(tree), Credits(tree));
    }

    [Fact]
    public void StarsBringOffersTakenOrPassedAndTheOfferTakenIsPaid()
    {
        foreach (string machine in new[] { "DealNoDeal", "MoneyBags" })
        {
            using HostSession game = Open(machine);
            string view = machine + "/" + machine + "BonusView/";
            double before = Credits(SpinUntil(game, "PersistedElements/UICamera/TransitionDialog", out _));
            game.Click("PersistedElements/UICamera/TransitionDialog");
            game.Wait(12);
            Dictionary<string, TreeNode> tree = game.Tree();
            Assert.Equal(machine == "DealNoDeal" ? "You have 2 tries left..." : "2", tree[view + "RemainingText"].Text);

            game.Click(view + "RetryButton");
            game.Wait(12);
            tree = game.Tree();
            Assert.Equal(machine == "DealNoDeal" ? "You have 1 tries left..." : "1", tree[view + "RemainingText"].Text);
            string offer = tree[view + "OfferText"].Text;

            game.Click(view + "TakeButton");
            AssertPaid(game, before, offer);
        }
    }

    [Fact]
    public void StarsDealHigherOrLowerWhereEachRightChoiceRaisesThePayOrDropPachinkoBallsThatPayTheirBuckets()
    {
        const string begin = "PersistedElements/UICamera/TransitionDialog";
        using (HostSession game = Open("HiLo"))
        {
            const string view = "HiLo/HiLoBonusView/";
            double before = Credits(SpinUntil(game, begin, out _));
            game.Click(begin);
            game.Wait(6);
            Dictionary<string, TreeNode> tree = game.Tree();
            string[] pays = { "100", "200", "500", "1,000", "2,500", "5,000" };
            Assert.Equal(pays, Enumerable.Range(0, 6).Select(i => tree[view + "Reward" + i].Text));

            // Higher on a low card, lower on a high one, until a wrong choice ends the round.
            int right = 0;
            while (!tree.ContainsKey(view + "WinText"))
            {
                int card = int.Parse(tree[view + "Card/Front"].Sprite.Split('_').Last());
                game.Click(view + (card < 8 ? "HiButton" : "LoButton"));
                game.Wait(2);
                tree = game.Tree();
                int next = int.Parse(tree[view + "Card/Front"].Sprite.Split('_').Last());
                right += card < 8 ? (next > card ? 1 : 0) : (next < card ? 1 : 0);
            }
            Assert.Equal(pays[right], tree[view + "WinText"].Text);
            AssertPaid(game, before, pays[right]);
        }
        using (HostSession game = Open("Pachinko"))
        {
            const string view = "Pachinko/PachinkoBonusView/";
            double before = Credits(SpinUntil(game, begin, out _));
            game.Click(begin);
            game.Wait(8);
            Assert.Equal("5", game.Text(view + "BallsText"));
            for (int i = 0; i < 5; i++)
            {
                game.Click(view + "DropButton");
                game.Wait(1.3);
            }
            game.Wait(4);
            // Each of the five balls paid its bucket's prize once: the bet each (the fourth, in a
            // bucket of the bet, grazes the next one, of four times the bet, before it is destroyed).
            Dictionary<string, TreeNode> tree = game.Tree();
            Assert.Equal("0", tree[view + "BallsText"].Text);
            Assert.Equal("500", tree[view + "WinText"].Text);
            AssertPaid(game, before, tree[view + "WinText"].Text);
        }
    }

    /// <summary>
    /// Sets the game's QA seed on the admin's Gameplay page (its field showing the seed set last,
    /// or 0): the spins from here on replay from it. A new player's credits are first raised past
    /// the first-time experience's balance (25,000) on the Player Data page, where its scripted
    /// wins would stop the reels in place of the seed.
    /// </summary>
    internal static void Seed(HostSession game, uint seed, uint last = 0)
    {
        if (last == 0)
        {
            AdminPageTests.Open(game, "Player Data");
            AdminPageTests.Type(game, "100000", "10000");
            AdminPageTests.Press(game, "Set Credits");
            AdminPageTests.Press(game, "X");
        }
        AdminPageTests.Open(game, "Gameplay");
        AdminPageTests.Type(game, last.ToString(CultureInfo.InvariantCulture), seed.ToString(CultureInfo.InvariantCulture));
        AdminPageTests.Press(game, "Overwrite Seed");
        AdminPageTests.Press(game, "X");
    }

    [Fact]
    public void SummitsPromptOffersTheJackpotsBetAtWhichItsJackpotSymbolsPayTheJackpotAsItStands()
    {
        // Summit opens at level 2: the player's level set just short of it, a spin (the QA seed's
        // plain win) reaches it.
        using HostSession game = Open("Orchard");
        Seed(game, 5);
        AdminPageTests.Open(game, "Player Data");
        AdminPageTests.Type(game, "20", "2");
        AdminPageTests.Press(game, "Set User Level");
        AdminPageTests.Press(game, "X");
        game.Click(MachineUI + "SpinButton");
        game.Wait(20);
        game.DeclineEmailRequest();
        game.Click(MachineUI + "MenuButtonSM");
        game.Wait(1);
        game.Click(HostSession.Dialogs + "MenuDialog/LobbyMenuButton");
        game.Wait(10);
        game.Click("Lobby/ClassicTab");
        game.Wait(1);
        game.Click("Lobby/ScrollArea/Pages/LobbyPage(Clone)/CardParent/BigCardPrefab(Clone)");
        game.Wait(10);

        // Below the jackpots' bet (200) by default, the machine offers it or the lowest bet.
        const string prompt = HostSession.Dialogs + "SimpleProgressiveBetDialog/";
        Dictionary<string, TreeNode> tree = game.Tree();
        Assert.Equal(("200", "100"), (tree[prompt + "QualifyingBtn/Bet"].Text, tree[prompt + "NonQualifyingBtn/Bet"].Text));
        game.Click(prompt + "QualifyingBtn");
        game.Wait(2);
        Assert.Equal("$200", game.Text(MachineUI + "BetDisplay"));
        // The first tap of spin past the level up ends the first-time experience with its dialog.
        game.Click(MachineUI + "SpinButton");
        game.Wait(1);
        game.Click(HostSession.Dialogs + "Bet_Level_Up/OKButton");

        // The QA seed lands five jackpot symbols: the grand jackpot, 100,000 and this spin's share.
        Seed(game, 1893, 5);
        double before = Credits(Settled(game));
        game.Click(MachineUI + "SpinButton");
        game.Wait(8);
        Assert.Equal("100,002", game.Text(MachineUI + "MachineProgressiveJackpotGUI/JackpotAmount"));
        game.Click(MachineUI + "MachineProgressiveJackpotGUI/CollectButton");
        tree = Settled(game);
        Assert.Equal("100,002", tree[MachineUI + "WinDisplay"].Text);
        // The day's first win on Summit is in the hot seat too: as much again.
        Assert.Equal(before - 200 + 2 * 100002, Credits(tree));
        Assert.Equal("100,000", tree[MachineUI + "GrandJackpot"].Text);
    }

    [Fact]
    public void FishMoveThePlayerPastTheTrophiesToTheGoalWhileTheCatsRaceAndThePlayersCatsPlaceIsPaid()
    {
        using HostSession game = Open("AlleyCats");
        const string reels = "AlleyCats/Reels/";
        Seed(game, 7);
        // Each spin's fish move the player along the forty to the goal: three of the eleven spins
        // before it pass a trophy, which pays half the bet.
        int trophies = 3;
        for (int spin = 0; spin < 11; spin++)
        {
            double before = Credits(Settled(game));
            game.Click(MachineUI + "SpinButton");
            game.Wait(6);
            Dictionary<string, TreeNode> tree = Settled(game);
            int left = Regex.Matches(game.Do("tree"), "Trophy\\(Clone\\) ").Count;
            Assert.InRange(trophies - left, 0, 1);
            Assert.True(left == trophies || Win(tree) >= 50);
            Assert.Equal(before - 100 + Win(tree), Credits(tree));
            trophies = left;
        }
        Assert.Equal(0, trophies);
        // The twelfth spin brings the player to the goal (twice the bet) as the player's cat comes
        // home first (twice the bet), which waits for its prize to be collected.
        double credits = Credits(Settled(game));
        game.Click(MachineUI + "SpinButton");
        game.Wait(10);
        Dictionary<string, TreeNode> finish = game.Tree();
        Assert.Equal("1st", finish[reels + "RaceFinished/Place"].Text);
        Assert.True(finish.ContainsKey(reels + "RaceGoal"));
        game.Click(reels + "RaceFinished/CollectButton");
        finish = Settled(game);
        Assert.Equal("400", finish[MachineUI + "WinDisplay"].Text);
        Assert.Equal(credits - 100 + 400, Credits(finish));
    }

    [Fact]
    public void StarsStartTheCatBoardWhereCatsLockAlongItsPathAsWildsEachWithOneMoreFreeSpin()
    {
        using HostSession game = Open("AlleyCats");
        Seed(game, 152);
        double before = Credits(Settled(game));
        game.Click(MachineUI + "SpinButton");
        // Eight free spins (five and three for the cats locked), each lock shown as a locked cat.
        string locked = null;
        int shown = 0;
        Dictionary<string, TreeNode> tree = game.Tree();
        for (int i = 0; i < 40 && (locked == null || tree.ContainsKey("AlleyCats/FreeSpinReels")); i++)
        {
            game.Wait(3);
            tree = game.Tree();
            if (tree.ContainsKey("AlleyCats/FreeSpinReels/CatsLocked"))
            {
                locked = tree["AlleyCats/FreeSpinReels/CatsLocked"].Text;
                shown = Math.Max(shown, Regex.Matches(game.Do("tree"), "symbol_FGLOCKEDCAT").Count);
            }
        }
        Assert.Equal(("3", 3), (locked, shown));
        tree = Settled(game);
        Assert.Equal("1,600", tree[MachineUI + "WinDisplay"].Text);
        Assert.Equal(before - 100 + 1600, Credits(tree));
    }

    [Fact]
    public void KeysFillTheMegaWheelsMeterAndFiveAreTradedForFreeSpins()
    {
        using HostSession game = Open("MegaWheel");
        Seed(game, 26);
        // A key lights a mark of the meter; the fifth trades them for eight free spins.
        int marks = 0;
        Dictionary<string, TreeNode> tree = game.Tree();
        for (int i = 0; i < 20 && !tree.ContainsKey("PersistedElements/UICamera/TransitionDialog"); i++)
        {
            marks = tree.Keys.Count(k => k.StartsWith("MegaWheel/FragmentMeter/Mark"));
            game.Click(MachineUI + "SpinButton");
            game.Wait(6);
            tree = Settled(game);
        }
        Assert.Equal(4, marks);
        Assert.DoesNotContain(tree.Keys, k => k.StartsWith("MegaWheel/FragmentMeter/Mark"));
        double before = Credits(tree);
        game.Click("PersistedElements/UICamera/TransitionDialog");
        game.Wait(2);
        Assert.Equal("8", game.Text(MachineUI + "FreeSpinButtonText"));
        for (int i = 0; i < 20 && game.Tree().ContainsKey(MachineUI + "FreeSpinButtonText"); i++)
        {
            game.Wait(5);
        }
        // Back on the slot, the free spins' wins are the spin's win, paid as the player moves on.
        game.Wait(10);
        tree = Settled(game);
        game.Click(MachineUI + "MenuButtonSM");
        Assert.Equal(before + Win(tree), Credits(Settled(game)));
        Assert.True(Win(tree) > 0);
    }

    [Fact]
    public void TheWeeksWatermarkEventPaysItsRewardOnTheFeaturedMachine()
    {
        using HostSession game = Open("PreFSWheel");
        const string overlay = MachineUI + "BasicFeatureUILayer/WatermarkBonusEventUI(Clone)/";
        Seed(game, 7);
        Dictionary<string, TreeNode> tree = game.Tree();
        Assert.Equal("500", tree[overlay + "Reward3"].Text);
        Assert.Equal("2,000", tree[overlay + "Reward5"].Text);

        // Spins (none while the machine's own bonus hides the spin button) until marks match.
        for (int i = 0; i < 40 && !tree.Keys.Any(k => k.Contains("WatermarkWinCelebration")); i++)
        {
            if (tree.ContainsKey(MachineUI + "SpinButton"))
            {
                game.Click(MachineUI + "SpinButton");
            }
            game.Wait(10);
            tree = game.Tree();
        }
        // The marks matched pay their reward: three the small one, five the big one.
        string celebration = tree.Keys.Single(k => k.EndsWith("(Clone)/TextField") && k.Contains("WatermarkWinCelebration"));
        Assert.Equal(celebration.Contains("_Small") ? "500" : "2,000", tree[celebration].Text);

        // From the QA seed 7 the second spin also starts the machine's free spins: each one's win
        // shows on the meters, which end at the balance the lobby shows.
        game.Wait(50);
        string credits = Settled(game)[MachineUI + "CreditDisplay"].Text;
        game.Click(MachineUI + "MenuButtonSM");
        game.Wait(1);
        game.Click(HostSession.Dialogs + "MenuDialog/LobbyMenuButton");
        game.Wait(10);
        Assert.Equal(credits, game.Text("Lobby/CreditView/CreditText"));
    }

    /// <summary>A config as the machine ships it, built by its "Type" as the game builds it (none: a reel machine's).</summary>
    static T Shipped<T>(string name) where T : MachineConfig
    {
        using Stream stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Resources", "Machines", name + ".json"));
        string type = MachineConfig.PeekType(stream);
        stream.Position = 0;
        return (T)(MachineConfig.CreateBonusConfigBasedOnType(type, stream) ?? new SlotConfig(stream));
    }

    [Fact]
    public void TheWheelsChainOnBaseWinsTheFishingWheelDropsWhatItCaughtAndThePreFSWheelAddsUpItsBoxes()
    {
        // The chained wheels go on after a base win or a respin only; a multiplier multiplies the
        // last base win; a bonus slice grants the free spins.
        var wheels = new TalvirioWheel70BonusMachine(Shipped<TalvirioWheel70Config>("WheelBonus_Bonus"));
        var prng = new LCG(7);
        for (int spin = 0; spin < 300; spin++)
        {
            List<TalvirioWheel70WheelResult> result = wheels.GetResult(100, new User(), new SpinOptions { PRNG = prng }).WheelResults;
            Assert.All(result.Take(result.Count - 1), w => Assert.Contains(w.WinType, new[] { "CreditsBase", "Respin" }));
            TalvirioWheel70WheelResult last = result.Last();
            Assert.True(result.Count == 4 || (last.WinType != "CreditsBase" && last.WinType != "Respin"));
            double paid = last.Resources.Sum(r => r.Count);
            if (last.WinType == "CreditsMultiplier")
            {
                double multiplier = wheels.Config.Wheels[result.Count - 1].Payouts[last.StopPosition].BetMultiplier;
                Assert.Equal(result.Last(w => w.WinType == "CreditsBase").Resources[0].Count * (multiplier - 1), paid);
            }
            Assert.True(last.WinType != "Bonus" || (last.Resources[0].Name == "FreeSpin" && paid == 5));
        }

        // The fish caught can't be caught again from the next cast on, until the jackpot (the
        // first fish, or the last one left) makes the pond whole again.
        var fishing = new SimpleMemoryWheelBonusMachine(Shipped<SimpleMemoryWheelConfig>("Fishing_Bonus"), false);
        var user = new User();
        user.SetResource("FishingCast", 40);
        var caught = new List<int>();
        for (int cast = 0; cast < 40; cast++)
        {
            SpinResult result = fishing.Spin(100, user, new SpinOptions { PRNG = prng }).Result;
            int fish = (int)result.Winnings.Single(w => w.Payout.RewardType == "IndexRemoved").Payout.Amount;
            Assert.DoesNotContain(fish, caught);
            Assert.Equal(fishing.Config.Payouts[fish].BetMultiplier * 100, result.Winnings[0].Payout.Amount);
            caught = fish == 0 || caught.Count == 4 ? new List<int>() : caught.Append(fish).ToList();
        }

        // The wheel before free spins selects a box, and a star then pays its multiple; each
        // extra trigger held selects one more, their multiples added up.
        var boxes = new PreFSWheelBonusMachine(Shipped<PreFSWheelConfig>("PreFSWheel_Bonus"));
        user.SetResource("Bonus", 3);
        var states = new CrossFeatureStateContainer();
        var picked = (PreFSWheelBonusResult)boxes.Spin(100, user, new SpinOptions { PRNG = new LCG(5), CFStateContainer = states }).Result;
        Assert.Equal(3, picked.Selected.Select(b => b.Index).Distinct().Count());
        Assert.Equal(picked.Selected.Sum(b => b.BetMultiplier), states.GetState<DynamicScatterCFState>().ScatterValue);
    }

    [Fact]
    public void OffersEndOnTheLastTryHiLoForcesItsRoundsEndAndPachinkoPaysTheBucketTimesTheBall()
    {
        // An offer is one of the deal's multiples, or two or three of the money bags; the last
        // try's offer stays; taking it pays it.
        var deal = new DealNoDealBonusMachine(Shipped<DealNoDealConfig>("DealNoDeal_Bonus"));
        var bags = new MoneyBagsBonusMachine(Shipped<MoneyBagsConfig>("MoneyBags_Bonus"));
        List<double> values = bags.Config.BagValues;
        var sums = new HashSet<double>(from a in values.Select((v, i) => (v, i)) from b in values.Select((v, i) => (v, i)) where a.i < b.i
            from c in values.Select((v, i) => (v, i)).Append((0, 99)) where c.i > b.i select (a.v + b.v + c.v) * 100);
        foreach (uint seed in new uint[] { 1, 2, 3 })
        {
            deal.Begin(100, new LCG(seed));
            bags.Begin(100, new LCG(seed));
            for (int tries = 2; tries >= 0; tries--)
            {
                Assert.Contains(deal.NextOffer() / 100, deal.Config.Offers.Select(o => o.Multiplier));
                Assert.Contains(bags.NextOffer(), sums);
                Assert.Equal(tries, deal.TriesLeft);
            }
            Assert.Equal(deal.CurrentOffer, deal.NextOffer());
            var user = new User();
            Assert.Equal(deal.CurrentOffer, deal.TakeOffer(user));
            Assert.Equal(deal.CurrentOffer, user.Credits);
        }

        // Hi-lo: a tie is wrong; the step before the last is forced right, the last forced wrong;
        // the pay is that of the right choices made, the top step's beyond.
        var hilo = new HiLoBonusMachine(Shipped<HiLoConfig>("HiLo_Bonus"));
        Assert.Contains(hilo.GetTotalPicks(new LCG(4)), hilo.Config.TotalPicks.Keys);
        for (int card = 2; card <= 14; card++)
        {
            Assert.Equal(hilo.GetNextValue(card, HiLoChoice.Hi, HiLoNextFilter.Normal, out int next), next > card);
            Assert.Equal(card < 14, hilo.GetNextValue(card, HiLoChoice.Hi, HiLoNextFilter.OverrideOnce, out next) && next > card);
            Assert.False(hilo.GetNextValue(card, HiLoChoice.Lo, HiLoNextFilter.OverrideEnd, out next));
            Assert.True(next >= card);
        }
        Assert.Equal(new[] { 100.0, 500, 5000 }, new[] { 0, 2, 9 }.Select(steps => hilo.GetReward(steps, 100)));

        // A pachinko ball pays its bucket times the bet, times its multiplier (at least once).
        var pachinko = new PachinkoBonusMachine(Shipped<PachinkoConfig>("Pachinko_Bonus"));
        Assert.Equal(800, pachinko.GetReward(2, 100, 2).Reward.Count);
        Assert.Equal(100, pachinko.GetReward(3, 100, 0).Reward.Count);
    }

    static Spin SpinAt(SlotMachine machine, User user, double bet, params int[] stops)
    {
        return machine.Spin(bet, user, new SpinOptions { FinalPositionsOverride = stops.ToList(), ProgressiveJackpotEnabled = true });
    }

    [Fact]
    public void AJackpotPaysItsTierAsItStandsOnlyAtAQualifyingBetAndEachQualifyingSpinRaisesEveryJackpot()
    {
        // The game's progressive jackpots as it ships them (the game loads them so).
        string game = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Game.json"));
        GameConfig.Instance.ProgressiveJackpotConfigs = Newtonsoft.Json.JsonConvert.DeserializeObject<GameConfig>(game).ProgressiveJackpotConfigs;
        var summit = new SlotMachine(Shipped<SlotConfig>("Summit"), null, null);
        var user = new User();
        user.SetResource("Credits", 100000);
        user.InitJackpotCounters();
        Assert.Equal(new[] { 5000.0, 25000, 100000 }, User.JackpotNames.Select(j => user.GetJackpot("Summit", j)));

        // Three, four and five jackpot symbols pay the mini, major and grand jackpot, raised by
        // this spin's share of the bet (a twentieth, a fiftieth, a hundredth); once shown it
        // starts again from its reset value.
        foreach ((int[] stops, string tier, double share) in new[] { (new[] { 7, 7, 7 }, "MiniJackpot", 10.0), (new[] { 5, 7, 7 }, "MajorJackpot", 4), (new[] { 5, 5, 7 }, "GrandJackpot", 2) })
        {
            double jackpot = user.GetJackpot("Summit", tier);
            double credits = user.Credits;
            WinningProgressiveJackpot won = SpinAt(summit, user, 200, stops).Result.Winnings.OfType<WinningProgressiveJackpot>().Single();
            Assert.Equal(tier, won.JackPotTier);
            Assert.Equal(jackpot + share, won.Payout.Amount);
            Assert.Equal(credits - 200 + jackpot + share, user.Credits);
            user.ResetJackpot("Summit", tier);
            user.InitJackpotCounters();
        }
        Assert.Equal(new[] { 5020.0, 25004, 100000 }, User.JackpotNames.Select(j => user.GetJackpot("Summit", j)));

        // Below the minimum bet, or on a view that is not progressive, the symbols pay nothing and
        // the jackpots stand still.
        foreach (Spin spin in new[] { SpinAt(summit, user, 100, 7, 7, 7),
            summit.Spin(200, user, new SpinOptions { FinalPositionsOverride = new List<int> { 7, 7, 7 } }) })
        {
            Assert.Empty(spin.Result.Winnings);
            Assert.Empty(spin.AllWinnings());
        }
        Assert.Equal(new[] { 5020.0, 25004, 100000 }, User.JackpotNames.Select(j => user.GetJackpot("Summit", j)));
    }

    [Fact]
    public void FishMoveThePlayerPastTheTrophiesToTheGoalAndTheRacersPlaceIsPaidAsItComesHome()
    {
        // Reels of one row: a blank (0), a fish (1), and the racers Tabby (2) and Siamese (3).
        var track = new SlotMachine(new SlotConfig(System.Text.Encoding.UTF8.GetBytes(@"{ ""Name"": ""Track"", ""VisibleSymbolsPerReel"": 1,
            ""Symbols"": [ { ""Name"": ""Blank"" }, { ""Name"": ""Fish"" }, { ""Name"": ""Tabby"" }, { ""Name"": ""Siamese"" } ],
            ""Layout"": [ [ ""Blank"", ""Fish"", ""Tabby"", ""Siamese"" ], [ ""Blank"", ""Fish"", ""Tabby"", ""Siamese"" ], [ ""Blank"", ""Fish"", ""Tabby"", ""Siamese"" ] ],
            ""Paylines"": [ [ 0, 0, 0 ] ],
            ""MachineProgressionConfigs"": [ { ""SymbolName"": ""Fish"", ""TrophySpawnLocation"": [ 0.5 ], ""SymbolsToGoal"": 4, ""TrophyReward"": 2, ""GoalReward"": 10 },
                { ""SymbolName"": ""Fish"", ""TrophySpawnLocation"": [ 0.5 ], ""SymbolsToGoal"": 2, ""TrophyReward"": 3, ""GoalReward"": 20 } ],
            ""RacingConfigs"": [ { ""Contenders"": [ ""Tabby"", ""Siamese"" ], ""Goal"": 3, ""PlacementPrizes"": [ 10, 4 ] } ] }")), null, null);
        var user = new User();
        user.SetResource("Credits", 100000);

        // A fish is a quarter of the first track: the trophy at its half pays twice the bet, the
        // goal ten times (the fish past it count for nothing); the spin after the goal starts the
        // second track, whose trophy pays three times.
        foreach ((int[] stops, float progress, double paid) in new[] { (new[] { 1, 0, 0 }, 0.25f, 0.0), (new[] { 1, 1, 0 }, 0.75f, 200), (new[] { 1, 1, 1 }, 1f, 1000), (new[] { 1, 0, 0 }, 0.5f, 300) })
        {
            double credits = user.Credits;
            SpinAt(track, user, 100, stops);
            MachineProgressionData data = user.MachineProgressions["Track"];
            Assert.Equal(progress, data.Progress);
            Assert.Equal(credits - 100 + paid, user.Credits);
            Assert.Equal(progress == 1 ? paid : 0, data.GoalAmount);
        }
        Assert.Equal((1, 300.0), (user.MachineProgressions["Track"].CurrentStage, user.MachineProgressions["Track"].CurrentTrophyRewardAmount));

        // The race: the other racer home first leaves the player's second, which pays four times
        // the bet as it comes home; the next race, the player's racer home first pays ten times.
        RacingFeature race = track.GetFeature<RacingFeature>();
        foreach (double prize in new[] { 400.0, 1000 })
        {
            SpinAt(track, user, 100, 0, 0, 0);
            int player = race.ChosenContender.Symbol == "Tabby" ? 2 : 3, other = 5 - player;
            SpinAt(track, user, 100, prize == 400 ? new[] { other, other, other } : new[] { player, player, other });
            Assert.False(race.GoalReached);
            double credits = user.Credits;
            SpinAt(track, user, 100, player, player, player);
            Assert.True(race.GoalReached);
            Assert.Equal(prize == 400 ? 2 : 1, race.ChosenContender.Placement);
            Assert.Equal(credits - 100 + prize, user.Credits);
        }
    }

    [Fact]
    public void CatsLockOnlyInThePathsOrderAndPlayAsWildsAndFragmentsAreTradedForFreeSpinsOnceEnoughAreHeld()
    {
        // Free spins on four reels of one row, whose path runs over the third, second and fourth.
        var board = new SlotMachine(new SlotConfig(System.Text.Encoding.UTF8.GetBytes(@"{ ""Name"": ""Board"", ""BetResource"": ""FreeSpin"", ""VisibleSymbolsPerReel"": 1,
            ""StickyPattern"": ""Wilds"", ""LockPath"": { ""Symbol"": ""Cat"", ""LockedSymbol"": ""Locked"", ""Reels"": [ 2, 1, 3 ] },
            ""Symbols"": [ { ""Name"": ""A"" }, { ""Name"": ""Cat"" }, { ""Name"": ""Locked"", ""Type"": ""Wild"" } ],
            ""Layout"": [ [ ""A"", ""Cat"" ], [ ""A"", ""Cat"" ], [ ""A"", ""Cat"" ], [ ""A"", ""Cat"" ] ],
            ""Paylines"": [ [ 0, 0, 0, 0 ] ], ""Payouts"": [ { ""Symbols"": [ ""A"" ], ""Count"": 4, ""Amount"": 5 } ] }")), null, null);
        var user = new User();
        user.SetResource("FreeSpin", 1);
        Assert.True(board.CanSpin(100, user));

        // The reels stop in order: a cat on the second reel, stopped before the path's first step,
        // stays; each lock adds a free spin.
        Assert.Equal(1, SpinAt(board, user, 100, 0, 1, 1, 0).AllWinnings().SumResource("FreeSpin"));
        Assert.Equal(2, SpinAt(board, user, 100, 0, 1, 0, 1).AllWinnings().SumResource("FreeSpin"));
        Assert.Equal(2, user.GetResource("FreeSpin").Count);
        Assert.Equal(new[] { "A", "Locked", "Locked", "Locked" }, SpinAt(board, user, 100, 0, 0, 0, 0).Result.MachineSymbols.Select(r => r[0].Name));
        Assert.Equal(500, user.Credits);

        // Leaving the free spins clears the locks, and the path starts again from its first step.
        user.BuffManager.ClearBuffs("Board", "FreeSpin");
        Assert.Equal(new[] { "A", "Cat", "A", "A" }, SpinAt(board, user, 100, 0, 1, 0, 0).Result.MachineSymbols.Select(r => r[0].Name));
        Assert.Equal(500, user.Credits);

        // Bonus fragments (one a spin that shows a key) are traded, three for five free spins.
        var keys = new SlotMachine(new SlotConfig(System.Text.Encoding.UTF8.GetBytes(@"{ ""Name"": ""Keys"", ""VisibleSymbolsPerReel"": 1,
            ""Symbols"": [ { ""Name"": ""A"" }, { ""Name"": ""Key"", ""Type"": ""Scatter"" } ], ""Layout"": [ [ ""A"", ""Key"" ], [ ""A"", ""Key"" ] ], ""Paylines"": [ [ 0, 0 ] ],
            ""Payouts"": [ { ""Type"": ""Scatter"", ""Symbols"": [ ""Key"" ], ""Count"": 1, ""Amount"": 1, ""RewardType"": ""BonusFragmentKeys"" } ],
            ""Trade"": { ""Count"": 3, ""RewardType"": ""FreeSpin"", ""Amount"": 5 } }")), null, null);
        user = new User();
        user.SetResource("Credits", 1000);
        foreach (int[] stops in new[] { new[] { 1, 0 }, new[] { 0, 0 }, new[] { 1, 1 } })
        {
            Assert.DoesNotContain(SpinAt(keys, user, 100, stops).Result.Winnings, w => w is TradeSource || w is TradeResult);
        }
        Assert.Equal(2, user.GetResource("BonusFragmentKeys").Count);
        List<Winning> trade = SpinAt(keys, user, 100, 0, 1).Result.Winnings;
        Assert.Equal("BonusFragmentKeys", trade.OfType<TradeSource>().Single().Payout.RewardType);
        Assert.Equal("FreeSpin", trade.OfType<TradeResult>().Single().Payout.RewardType);
        Assert.Equal((0.0, 5.0), (user.GetResource("BonusFragmentKeys").Count, user.GetResource("FreeSpin").Count));
    }
}
