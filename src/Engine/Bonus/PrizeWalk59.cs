/*
 * Defines the prize walk's config, its element kinds, the events the bonus machine reports and the
 * machine itself, which keeps the board as a list of token Elements plus a separate spinner
 * Element. BeginSession lays out a full board and must run before TakeTurn, since it sets the
 * user, bet, generator and spinner. Each TakeTurn moves the spinner, resolves the tokens it walks
 * over and then collapses the board; EndSession clears the board. Each call replaces Events with a
 * tree in which every event nests the events that followed from it. Play only stores the random
 * generator.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine.Machine.M59.PrizeWalk;

namespace Engine
{
    /// <summary>
    /// A token of the prize walk, drawn by Weight. Value is a credit token's pay (times the bet),
    /// a life token's lives, an upgrade token's rise of the credit multiplier.
    /// </summary>
    public class PrizeWalk59TokenConfig
    {
        public PrizeWalk59ElementType ElementType { get; set; }
        /// <summary>
        /// Passed as the draw weight when NewToken picks a random token kind.
        /// </summary>
        public double Weight { get; set; } = 1;
        /// <summary>
        /// Life tokens cast this to int, so a fractional value is truncated: 1.9 gives 1 life.
        /// </summary>
        public double Value { get; set; } = 1;
    }

    /// <summary>
    /// The prize walk: a Width x Height board of tokens (row 0 at the bottom), the spinner
    /// starting at InitialCursorPosition, TurnLimit turns, InitialLives lives; a walk goes up to
    /// MaxSteps cells; getting through every turn pays JackpotMultiplier times the bet.
    /// </summary>
    public class PrizeWalk59Config : MachineConfig
    {
        public PrizeWalk59Config(Stream stream) : base(stream)
        {
        }

        public int Width { get; set; } = 5;
        public int Height { get; set; } = 3;
        /// <summary>
        /// The default (2, 1) is the centre cell of the default 5 x 3 board.
        /// </summary>
        public Point InitialCursorPosition { get; set; } = new Point(2, 1);
        public int TurnLimit { get; set; } = 10;
        public int InitialLives { get; set; } = 1;
        /// <summary>
        /// The longest walk in one turn. Walks that would leave the board are not offered, so near
        /// an edge fewer lengths are possible.
        /// </summary>
        public int MaxSteps { get; set; } = 2;
        /// <summary>
        /// Zero (the default) or less means no jackpot is ever paid.
        /// </summary>
        public double JackpotMultiplier { get; set; }
        /// <summary>
        /// NewToken reads this list both for weighted draws and, taking the first match, for the
        /// Value of a token of a forced kind.
        /// </summary>
        public List<PrizeWalk59TokenConfig> Tokens { get; set; } = new List<PrizeWalk59TokenConfig>();
    }
}

namespace Engine.Machine.M59.PrizeWalk
{
    public enum PrizeWalk59ElementType
    {
        Spinner,
        LifeToken,
        EndToken,
        CreditToken,
        UpgradeToken,
        /// <summary>
        /// Resolve has no case of its own for this kind; its default branch handles it, as it would
        /// any kind without a case.
        /// </summary>
        FireToken
    }

    /// <summary>
    /// Something that happened on the board, with what followed from it.
    /// </summary>
    public abstract class PrizeWalk59Event
    {
        /// <summary>
        /// Children that followed from this event; for example, a resolved credit token holds the
        /// WonCredits it paid.
        /// </summary>
        public List<PrizeWalk59Event> Events { get; set; } = new List<PrizeWalk59Event>();
    }

    /// <summary>
    /// An event about one element of the board.
    /// </summary>
    public abstract class PrizeWalk59ElementEvent : PrizeWalk59Event
    {
        /// <summary>
        /// The element's Id comes from a counter that BeginSession never resets, so an Id names one
        /// element for the machine's whole lifetime.
        /// </summary>
        public int Id { get; set; }
    }

    public class PrizeWalk59Initialized : PrizeWalk59Event
    {
    }

    public class PrizeWalk59TookTurn : PrizeWalk59Event
    {
    }

    public class PrizeWalk59AddedElement : PrizeWalk59ElementEvent
    {
        public PrizeWalk59ElementType ElementType { get; set; }
        public Point Position { get; set; }
        /// <summary>
        /// For a credit token this is its pay in credits at the current bet and multiplier, not the
        /// config Value.
        /// </summary>
        public double Value { get; set; }
    }

    public class PrizeWalk59RemovedElement : PrizeWalk59ElementEvent
    {
    }

    public class PrizeWalk59MovedElement : PrizeWalk59ElementEvent
    {
        public Point FromPosition { get; set; }
        public Point ToPosition { get; set; }
    }

    public class PrizeWalk59PositionedCursor : PrizeWalk59Event
    {
        public Point Position { get; set; }
    }

    public class PrizeWalk59MovedCursor : PrizeWalk59Event
    {
        public Point FromPosition { get; set; }
        public Point ToPosition { get; set; }
        /// <summary>
        /// 1 on the first turn of a session, rising by one each turn up to TurnLimit.
        /// </summary>
        public int TurnNumber { get; set; }
    }

    public class PrizeWalk59SpunSpinner : PrizeWalk59Event
    {
        /// <summary>
        /// The walk's full offset, e.g. (0, -1) for one cell down or (2, 0) for two cells right.
        /// </summary>
        public Point MoveVector { get; set; }
    }

    public class PrizeWalk59Collapsed : PrizeWalk59Event
    {
    }

    public class PrizeWalk59CollectedTokens : PrizeWalk59Event
    {
    }

    public class PrizeWalk59ResolvedLifeToken : PrizeWalk59ElementEvent
    {
    }

    public class PrizeWalk59ResolvedEndToken : PrizeWalk59ElementEvent
    {
    }

    public class PrizeWalk59ResolvedCreditToken : PrizeWalk59ElementEvent
    {
    }

    public class PrizeWalk59ResolvedUpgradeToken : PrizeWalk59ElementEvent
    {
    }

    /// <summary>
    /// A fire token burned the board from CenterPosition: its events are the credit tokens that
    /// replace the tokens burned.
    /// </summary>
    public class PrizeWalk59ResolvedFireToken : PrizeWalk59ElementEvent
    {
        public Point CenterPosition { get; set; }
    }

    public class PrizeWalk59SetTokenCredits : PrizeWalk59ElementEvent
    {
        /// <summary>
        /// The credit token's pay recomputed at the raised multiplier.
        /// </summary>
        public double Value { get; set; }
    }

    public class PrizeWalk59WonCredits : PrizeWalk59Event
    {
        public double Amount { get; set; }
    }

    public class PrizeWalk59WonLives : PrizeWalk59Event
    {
        public int Amount { get; set; }
        public int CurrentTotal { get; set; }
    }

    public class PrizeWalk59LostLives : PrizeWalk59Event
    {
        public int Amount { get; set; }
        public int CurrentTotal { get; set; }
    }

    public class PrizeWalk59IncreasedUpgradeMultiplier : PrizeWalk59Event
    {
        /// <summary>
        /// The new total multiplier, not the increase: starting from 1, an upgrade Value of 0.5
        /// gives 1.5.
        /// </summary>
        public double Multiplier { get; set; }
    }

    public class PrizeWalk59WonJackpot : PrizeWalk59Event
    {
        public double Amount { get; set; }
    }

    /// <summary>
    /// The prize walk. Each turn the spinner spins a walk of 1 to MaxSteps cells in a direction
    /// that stays on the board; the tokens walked over are collected in order: credits pay their
    /// value times the bet and the credit multiplier, a life token adds lives, an end token costs
    /// a life, an upgrade token raises the credit multiplier, a fire token turns every other token
    /// left on the board into a fresh credit token. The spinner ends on the last cell; the board
    /// then collapses (tokens fall to the bottom, new ones fill the top). The walk ends when the
    /// lives run out, or after TurnLimit turns, which wins the jackpot. Events holds what the last
    /// call did, for the view to play.
    /// </summary>
    public class PrizeWalk59BonusMachine : BonusRoundMachine<PrizeWalk59Config>
    {
        private class Element
        {
            public int Id;
            public PrizeWalk59ElementType Type;
            public Point Position;
            public double Value;
        }

        /// <summary>
        /// Every token on the board; the spinner is kept apart in spinner and never appears here.
        /// </summary>
        private readonly List<Element> tokens = new List<Element>();
        private Element spinner;
        private LCG prng;
        private User user;
        private double bet;
        private int nextId;
        private int lives;
        private int turnNumber;
        /// <summary>
        /// Starts at 1 each session and rises by each upgrade token's Value. Credit tokens pay
        /// Value * bet * multiplier as it stands when they are collected or shown.
        /// </summary>
        private double multiplier;

        public PrizeWalk59BonusMachine(PrizeWalk59Config config) : base(config)
        {
            Events = new List<PrizeWalk59Event>();
        }

        public List<PrizeWalk59Event> Events { get; private set; }

        protected override void Play(SpinResult result, double betAmount, User user, SpinOptions spinOptions, LCG random)
        {
            // Only keeps the generator; BeginSession passes it through BonusDraw.Prng for the
            // session.
            prng = random;
        }

        /// <summary>
        /// Lays out a new board at the user's bet.
        /// </summary>
        public void BeginSession(User sessionUser)
        {
            user = sessionUser;
            // The bet is read once here, so every pay and the jackpot of this session use it.
            bet = sessionUser.BetAmount;
            prng = BonusDraw.Prng(prng);
            tokens.Clear();
            lives = Config.InitialLives;
            turnNumber = 0;
            multiplier = 1;
            // On a fresh machine the spinner gets Id 0 and the first tokens follow from 1.
            spinner = new Element { Id = nextId++, Type = PrizeWalk59ElementType.Spinner, Position = Config.InitialCursorPosition };

            var initialized = new PrizeWalk59Initialized();
            initialized.Events.Add(Added(spinner));
            // Fills every cell except the spinner's with a drawn token: 14 tokens on the default 5
            // x 3 board.
            for (int x = 0; x < Config.Width; x++)
            {
                for (int y = 0; y < Config.Height; y++)
                {
                    if (new Point(x, y) != spinner.Position)
                    {
                        initialized.Events.Add(Added(NewToken(new Point(x, y), null)));
                    }
                }
            }
            // Replaces any earlier events. The view gets the board, the cursor position and the
            // starting lives as a WonLives of the full amount.
            Events = new List<PrizeWalk59Event>
            {
                initialized,
                new PrizeWalk59PositionedCursor { Position = spinner.Position },
                new PrizeWalk59WonLives { Amount = lives, CurrentTotal = lives }
            };
        }

        public bool CanTakeTurn()
        {
            // False before BeginSession and after EndSession (spinner is null), when lives reach
            // 0, or once TurnLimit turns have been taken.
            return spinner != null && lives > 0 && turnNumber < Config.TurnLimit;
        }

        public void TakeTurn()
        {
            var turn = new PrizeWalk59TookTurn();
            // Events is replaced before the check, so a refused turn still leaves a single empty
            // TookTurn.
            Events = new List<PrizeWalk59Event> { turn };
            if (!CanTakeTurn())
            {
                return;
            }
            turnNumber++;

            var moves = new List<Point>();
            // Gathers every straight walk of 1 to MaxSteps cells whose end is on the board. The
            // board is a full rectangle, so every cell between an on-board start and end is on it
            // too.
            foreach (Point direction in new[] { new Point(1, 0), new Point(-1, 0), new Point(0, 1), new Point(0, -1) })
            {
                for (int steps = 1; steps <= Config.MaxSteps; steps++)
                {
                    if (OnBoard(Add(spinner.Position, direction, steps)))
                    {
                        moves.Add(new Point(direction.X * steps, direction.Y * steps));
                    }
                }
            }
            // The draw picks one entry of moves, and each walk is its own entry, so a direction
            // with more room holds more entries. From (2,1) with MaxSteps 2, four of the six
            // entries are horizontal.
            Point move = moves[prng.Next(moves.Count)];
            // A move is along one axis, so length is the size of its non-zero part and step is the
            // unit direction: (-2, 0) gives length 2 and step (-1, 0).
            int length = System.Math.Abs(move.X) + System.Math.Abs(move.Y);
            var step = new Point(move.X / length, move.Y / length);
            Point from = spinner.Position;
            Point to = Add(from, step, length);
            turn.Events.Add(new PrizeWalk59SpunSpinner { MoveVector = move });
            turn.Events.Add(new PrizeWalk59MovedCursor { FromPosition = from, ToPosition = to, TurnNumber = turnNumber });

            // The cells from one past the start up to the end, in walk order: from (2,1) with move
            // (2,0) this is (3,1), (4,1).
            var path = Enumerable.Range(1, length).Select(i => Add(from, step, i)).ToList();
            var collected = new PrizeWalk59CollectedTokens();
            var removed = new List<Element>();
            var replaced = new List<Element>();
            // Tokens resolve in walk order, so an upgrade earlier on the path raises the pay of a
            // credit token later on it.
            foreach (Point cell in path)
            {
                Element token = tokens.FirstOrDefault(t => t.Position == cell);
                if (token != null)
                {
                    tokens.Remove(token);
                    removed.Add(token);
                    collected.Events.Add(Resolve(token, path, removed, replaced));
                }
            }
            turn.Events.Add(collected);
            turn.Events.Add(new PrizeWalk59MovedElement { Id = spinner.Id, FromPosition = from, ToPosition = to });
            // The spinner lands on the last cell, whose token was just collected. Its start cell
            // is left empty and is filled by Collapse.
            spinner.Position = to;
            // Collapse runs after the move, so the cell it keeps free is the spinner's new one.
            turn.Events.Add(Collapse(removed, replaced));

            // The jackpot is checked after the turn's tokens resolve, so an end token that takes
            // the last life on the final turn forfeits it. With TurnLimit 10 it is paid after the
            // tenth turn only while lives > 0.
            if (lives > 0 && turnNumber >= Config.TurnLimit && Config.JackpotMultiplier > 0)
            {
                // Paid at the session bet; the credit multiplier does not apply.
                double jackpot = Config.JackpotMultiplier * bet;
                var won = new PrizeWalk59WonJackpot { Amount = jackpot };
                won.Events.Add(Pay(jackpot));
                turn.Events.Add(won);
            }
        }

        public void EndSession()
        {
            // With no spinner, CanTakeTurn is false, so TakeTurn does nothing until the next
            // BeginSession.
            tokens.Clear();
            spinner = null;
        }

        /// <summary>
        /// Applies one collected token's effect and returns its event with the effect's events
        /// nested inside. The lists are shared with TakeTurn and Collapse: removed gathers tokens
        /// to report as removed, and replaced gathers the credit tokens a fire token put down, to
        /// report as added.
        /// </summary>
        private PrizeWalk59Event Resolve(Element token, List<Point> path, List<Element> removed, List<Element> replaced)
        {
            PrizeWalk59ElementEvent resolved;
            switch (token.Type)
            {
                case PrizeWalk59ElementType.CreditToken:
                    resolved = new PrizeWalk59ResolvedCreditToken();
                    resolved.Events.Add(Pay(Credits(token)));
                    break;
                case PrizeWalk59ElementType.LifeToken:
                    resolved = new PrizeWalk59ResolvedLifeToken();
                    // Adds the token's Value truncated to int: 2.0 adds 2.
                    lives += (int)token.Value;
                    resolved.Events.Add(new PrizeWalk59WonLives { Amount = (int)token.Value, CurrentTotal = lives });
                    break;
                case PrizeWalk59ElementType.EndToken:
                    resolved = new PrizeWalk59ResolvedEndToken();
                    // Lives can reach 0, or go below it, partway through a walk. The rest of the
                    // walk's tokens are still collected, and CanTakeTurn then stops further turns.
                    lives--;
                    resolved.Events.Add(new PrizeWalk59LostLives { Amount = 1, CurrentTotal = lives });
                    break;
                case PrizeWalk59ElementType.UpgradeToken:
                    resolved = new PrizeWalk59ResolvedUpgradeToken();
                    multiplier += token.Value;
                    resolved.Events.Add(new PrizeWalk59IncreasedUpgradeMultiplier { Multiplier = multiplier });
                    // Credit tokens a fire token put down this turn are skipped. Their
                    // AddedElement is only sent from Collapse, where Added reads the multiplier as
                    // it then stands, so it already shows the raised value.
                    foreach (Element credit in tokens.Where(t => t.Type == PrizeWalk59ElementType.CreditToken && !replaced.Contains(t)))
                    {
                        resolved.Events.Add(new PrizeWalk59SetTokenCredits { Id = credit.Id, Value = Credits(credit) });
                    }
                    break;
                default:
                    resolved = new PrizeWalk59ResolvedFireToken { CenterPosition = token.Position };
                    // Burns every token not on this walk, including credits an earlier fire in the
                    // same walk put down. Tokens still ahead on the walk are spared, so they are
                    // collected afterwards.
                    foreach (Element burned in tokens.Where(t => !path.Contains(t.Position)).ToList())
                    {
                        tokens.Remove(burned);
                        // A burned token that an earlier fire put down has not had its
                        // AddedElement sent yet, so it only leaves replaced. Any other token goes
                        // to removed, so Collapse reports its removal.
                        if (!replaced.Remove(burned))
                        {
                            removed.Add(burned);
                        }
                        // The new credit token takes the Value of the first CreditToken entry in
                        // Tokens, or 1 when there is none.
                        Element credit = NewToken(burned.Position, PrizeWalk59ElementType.CreditToken);
                        replaced.Add(credit);
                        resolved.Events.Add(Added(credit));
                    }
                    break;
            }
            resolved.Id = token.Id;
            return resolved;
        }

        /// <summary>
        /// Removes the tokens taken, lets every column's tokens fall to the bottom (the spinner's
        /// cell stays put) and fills the cells left at the top with new tokens.
        /// </summary>
        private PrizeWalk59Collapsed Collapse(List<Element> removed, List<Element> replaced)
        {
            var collapsed = new PrizeWalk59Collapsed();
            // One Collapsed event lists removals first, then the fire credits, then moves, with
            // new tokens last.
            collapsed.Events.AddRange(removed.Select(t => (PrizeWalk59Event)new PrizeWalk59RemovedElement { Id = t.Id }));
            collapsed.Events.AddRange(replaced.Select(Added));
            var added = new List<PrizeWalk59Event>();
            for (int x = 0; x < Config.Width; x++)
            {
                // The column's cells bottom up, leaving out the spinner's cell so that tokens fall
                // past it: with the spinner at (2,1), column 2 gives (2,0), (2,2).
                var free = Enumerable.Range(0, Config.Height).Select(y => new Point(x, y)).Where(p => p != spinner.Position).ToList();
                // The i-th token from the bottom drops to the i-th free cell, and free cells past
                // the last token get new tokens. With only (4,2) left in column 4, it drops to
                // (4,0) and new tokens fill (4,1) and (4,2).
                var column = tokens.Where(t => t.Position.X == x).OrderBy(t => t.Position.Y).ToList();
                for (int i = 0; i < free.Count; i++)
                {
                    if (i < column.Count)
                    {
                        if (column[i].Position != free[i])
                        {
                            collapsed.Events.Add(new PrizeWalk59MovedElement { Id = column[i].Id, FromPosition = column[i].Position, ToPosition = free[i] });
                            column[i].Position = free[i];
                        }
                    }
                    else
                    {
                        added.Add(Added(NewToken(free[i], null)));
                    }
                }
            }
            // New tokens are listed after the moves of every column.
            collapsed.Events.AddRange(added);
            return collapsed;
        }

        /// <summary>
        /// A forced kind takes the first config entry of that kind, or a default entry with Value 1
        /// if Tokens has none; otherwise a kind is drawn by Weight. The token is added to the board
        /// list here, so callers must not add it again.
        /// </summary>
        private Element NewToken(Point position, PrizeWalk59ElementType? type)
        {
            PrizeWalk59TokenConfig drawn = type.HasValue
                ? Config.Tokens.FirstOrDefault(t => t.ElementType == type.Value) ?? new PrizeWalk59TokenConfig { ElementType = type.Value }
                : BonusDraw.Pick(prng, Config.Tokens, t => t.Weight);
            var token = new Element { Id = nextId++, Type = drawn.ElementType, Position = position, Value = drawn.Value };
            tokens.Add(token);
            return token;
        }

        /// <summary>
        /// Credit tokens report their pay at the current bet and multiplier; other kinds report
        /// their raw Value.
        /// </summary>
        private PrizeWalk59AddedElement Added(Element element)
        {
            return new PrizeWalk59AddedElement
            {
                Id = element.Id,
                ElementType = element.Type,
                Position = element.Position,
                Value = element.Type == PrizeWalk59ElementType.CreditToken ? Credits(element) : element.Value
            };
        }

        private double Credits(Element token)
        {
            // Value 2, bet 100 and multiplier 1.5 give 300.
            return token.Value * bet * multiplier;
        }

        private PrizeWalk59WonCredits Pay(double amount)
        {
            // Credits go to the user as each token resolves, not at the end of the turn or
            // session.
            user.UpdateResource(new Resource { Name = User.CreditsResource, Count = amount });
            return new PrizeWalk59WonCredits { Amount = amount };
        }

        private bool OnBoard(Point p)
        {
            return p.X >= 0 && p.Y >= 0 && p.X < Config.Width && p.Y < Config.Height;
        }

        private static Point Add(Point p, Point step, int times)
        {
            // Moves p by step times times: Add((2,1), (1,0), 2) is (4,1).
            return new Point(p.X + step.X * times, p.Y + step.Y * times);
        }
    }
}
