/*
 * Shows the last spin's wins on a slot machine view. It dims the board and may play a symbol
 * callout first. It then either shows every win at once for a fixed wait, or cycles through the
 * wins one at a time with a combined view in between. Each shown win goes through ShowWin, which
 * fades the reels through CreateWinMaskAndFadeNonWinningSymbols, hides winning reel symbols and
 * spawns animated copies, recording both in an AnimatedEffect so that ClearAnimatingLines or
 * OnSkippedOrCompleted can undo them. With automatic payline generation, lines and optional boxes
 * are built as point lists and drawn into the view's FastLineRenderer pool. CreateAnimatedSymbol
 * sets CurrentTallAnimatedSymbolVFX and the caller reads and clears it right afterwards, so those
 * two steps must stay together.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DigitalRuby.FastLineRenderer;
using Engine;
using UnityEngine;

/// <summary>
/// Process is the coroutine this operation runs; OnSkippedOrCompleted undoes what Process left on
/// screen: the dimmer, spawned animations, hidden symbols, drawn lines and payline text.
/// </summary>
public class ShowPaylinesOperation : MachineViewOperation
{
    /// <summary>
    /// Records which reel symbols one shown win deactivated and which objects it spawned, so Reset
    /// can undo exactly that win's visuals.
    /// </summary>
    private class AnimatedEffect
    {
        #region Properties

        public int LineIndex { get; set; }

        /// <summary>
        /// Symbols whose reel sprite was deactivated for this effect; Reset turns each back on.
        /// </summary>
        public List<SimpleSymbol> SymbolsModified = new List<SimpleSymbol>();
        /// <summary>
        /// Animated symbol copies and wild overlays created for this effect; Reset destroys each.
        /// </summary>
        public List<GameObject> SpawnedObjects = new List<GameObject>();

        #endregion Properties

        #region Public Methods and Operators

        /// <summary>
        /// Lists are cleared at the end, so a second call on the same effect does nothing; this
        /// matters because an effect can sit in m_animatingLines more than once.
        /// </summary>
        public void Reset()
        {
            // Revert any symbols that we modified
            foreach (SimpleSymbol modified in SymbolsModified)
            {
                // Skips entries whose symbol or its object has been destroyed since it was
                // recorded.
                if (modified != null && modified.gameObject != null)
                {
                    // Reactivates every recorded symbol, including wilds that ShowWin had left
                    // active because of an expanding wild feature.
                    modified.SetSymbolActive(true);
                }
            }

            // Destroy any symbols that we added
            foreach (GameObject go in SpawnedObjects)
            {
                if (go != null)
                {
                    Object.Destroy(go);
                }
            }

            SymbolsModified.Clear();
            SpawnedObjects.Clear();
        }

        #endregion Public Methods and Operators
    }

    #region Public Fields

    /// <summary>
    /// When false, ShowWin does not call View.Paylines.ShowLine and ShowAutomatedWinLine draws
    /// nothing; symbol animations still play.
    /// </summary>
    public bool ShowPaylineAnimations = true;

    #endregion Public Fields

    #region Fields

    /// <summary>
    /// -1 means the combined view of all wins; 0 to winnings.Count-1 selects one win while cycling.
    /// ShowWin also receives it, and -1 there spreads tall-symbol effects over every piece.
    /// </summary>
    private int m_cycleIndex;
    /// <summary>
    /// Effects of the current display pass. ShowWin adds each new effect here itself and most
    /// callers add the returned effect again, so one effect may be listed twice; Reset is
    /// repeatable, so clearing handles that.
    /// </summary>
    private readonly List<AnimatedEffect> m_animatingLines;
    /// <summary>
    /// Scatter and wild effects built once by BuildGlobalAnimations before cycling starts; only
    /// OnSkippedOrCompleted resets them.
    /// </summary>
    private readonly List<AnimatedEffect> m_globalAnimations;
    /// <summary>
    /// Credits won divided by the bet, used to choose a WinMessageConfig range. It stays 0 when
    /// there is no spin or the bet is 0, and a ratio of 0 suppresses win messages.
    /// </summary>
    private readonly double m_winRatio;

    /// <summary>
    /// Count of completed passes through all wins; while it is 0 the combined view is always shown,
    /// even with fewer than three wins.
    /// </summary>
    private int m_cycleLoop;

    #endregion Fields

    #region Constructors and Destructors

    /// <summary>
    /// Sets the operation flags and works out m_winRatio once from the last spin. Example: 50
    /// credits won on a bet of 10 gives a ratio of 5.
    /// </summary>
    public ShowPaylinesOperation(SimpleMachineView view, List<Payline> paylines, bool autoComplete = true)
        : base(view)
    {
        AutoComplete = autoComplete;
        RunInBackground = true;
        Skippable = true;
        SkipBlock = true;
        AllPaylines = paylines;
        m_animatingLines = new List<AnimatedEffect>();
        m_globalAnimations = new List<AnimatedEffect>();
        // Copied from the view at construction, so later changes on the view do not affect this
        // operation.
        CycleWildsAndScatterWins = view.CycleWildsAndScatterWins;

        m_cycleIndex = -1; // reset to beginning for cycling

        if (View.LastSpinResult.Spin != null)
        {
            double creditsWon = View.LastSpinResult.Spin.GetCreditsAwarded();
            double betAmount = View.LastSpinResult.Spin.BetAmount;
            // Guards the division; with a bet of 0 the ratio keeps its default of 0.
            if (betAmount > 0)
            {
                m_winRatio = creditsWon / betAmount;
            }
        }
    }

    #endregion Constructors and Destructors

    #region Public Properties

    /// <summary>
    /// ShowWin looks up each winning payline here with IndexOf; the position found becomes the
    /// effect's LineIndex and is shown as "Line n".
    /// </summary>
    public List<Payline> AllPaylines { get; set; }

    /// <summary>
    /// Chooses between the one-shot display and the cycling loop in Process; it is not set in the
    /// constructor, so it is false unless the caller sets it.
    /// </summary>
    public bool CycleLines { get; set; }

    /// <summary>
    /// Seconds each cycling step stays on screen; in turbo mode an extra 0.5 seconds is waited
    /// first.
    /// </summary>
    public float CycleTimeSeconds { get; set; }

    #endregion Public Properties

    #region Properties

    /// <summary>
    /// When true, Process skips BuildGlobalAnimations, so scatters and wilds are only animated as
    /// part of the step that shows their own win.
    /// </summary>
    private bool CycleWildsAndScatterWins { get; set; }

    /// <summary>
    /// How long the non-cycling display waits before Process ends; turbo mode replaces it with 3
    /// seconds.
    /// </summary>
    public float WaitSeconds { get; set; }

    /// <summary>
    /// Set by CreateAnimatedSymbol when a symbol is a partly visible tall symbol with a matching
    /// prefab. The caller then uses its YOffset for the copy's y position and sets it back to null.
    /// </summary>
    private TallSymbolVFX CurrentTallAnimatedSymbolVFX { get; set; }

    #endregion Properties

    #region Protected Methods

    /// <summary>
    /// Requires View.LastSpinResult.Spin and its Result to be set. The wins are copied and sorted,
    /// then shown in one of two modes chosen by CycleLines.
    /// </summary>
    protected override IEnumerator Process()
    {
        List<Winning> winnings = new List<Winning>(View.LastSpinResult.Spin.Result.Winnings);

        winnings.Sort(
            delegate(Winning lineA, Winning lineB)
                {
                    var providedLineA = lineA as WinningLine;
                    if (providedLineA != null)
                    {
                        var providedLineB = lineB as WinningLine;
                        if (providedLineB != null)
                        {
                            // The difference of the two indexes gives the negative, zero or
                            // positive result that List.Sort expects.
                            return providedLineA.Payline.Index - providedLineB.Payline.Index;
                        }

                        return 1; // Magic values can go after the line payout 
                    }

                    return -1; // Magic values should bubble up to the top
                });


        // Returns before the dimmer is switched on, so an empty result leaves the board as it was.
        if (winnings.Count == 0)
        {
            yield break;
        }

        if (Config == null)
        {
            yield break;
        }

        // The dimmer stays on through both display modes; only OnSkippedOrCompleted turns it off.
        ShowPaylineBoardDimmer(true);

        // Try to show symbol callout and exit function if it doesn't exist
        SymbolCallOutComponent symbolCalloutComponent = TryShowSymbolCallout(winnings);

        // The callout's effects stay on screen for SymbolCalloutDelay. Its VFX and the per-win
        // effects it created are then removed before the normal display starts.
        if (symbolCalloutComponent != null)
        {
            // Wait for the call out delay
            if (View.Machine.Config.SymbolCalloutDelay > 0)
            {
                yield return new WaitForSeconds(View.Machine.Config.SymbolCalloutDelay);
            }

            symbolCalloutComponent.DestroyVFXs();
            ClearAnimatingLines();
        }

        // Plays at most one special-symbol sound, for the first win whose symbol has one.
        TryPlaySpecialSymbolsSFX();

        if (!CycleLines)
        {
            if (View.Paylines != null)
            {
                View.Paylines.HideAllLines();
            }

            // Mega symbol VFX are faded once here, and HandleMegaSymbols then highlights the ones
            // for each win.
            FadeAllMegaSymbols();

            foreach (Winning win in winnings)
            {
                if (View.AutomaticPaylineGeneration)
                {
                    ShowAutomatedWinLine(win, true, View.AutomaticPaylineShowBoxes);
                }

                // m_cycleIndex is still -1 here, so ShowWin treats tall symbols as in the combined
                // view.
                m_animatingLines.Add(ShowWin(win, m_cycleIndex));
                HandleMegaSymbols(win);
            }

            // Turbo mode uses a fixed 3 seconds even when WaitSeconds is shorter.
            var paylineWait = WaitSeconds;

            if (View.Root.IsTurboModeEnabled())
            {
                paylineWait = 3.0f;
            }

            // The effects are left in place when Process ends; clearing them is left to
            // OnSkippedOrCompleted.
            yield return new WaitForSeconds(paylineWait);
        }
        else
        {
            if (!CycleWildsAndScatterWins)
            {
                // Built once before the loop, so scatter and wild animations stay up while the
                // loop steps through line wins.
                BuildGlobalAnimations(winnings);
            }

            // The user is read once and used for payout scaling on every step.
            var user = UserManager.Instance.User;
            while (!IsDone)
            {
                if (View.Paylines != null)
                {
                    View.Paylines.HideAllLines();
                }

                // Effects from the last pass are cleared before the next pass is shown, since
                // ShowWin adds a new effect each pass.
                if (m_animatingLines.Count > 0)
                {
                    // Effects from the previous step are undone before this step shows its own, so
                    // at most one step's effects remain on screen.
                    ClearAnimatingLines();
                }

                if (Config == null)
                {
                    // Config is checked again on each pass; when it is null the loop ends without
                    // clearing effects.
                    yield break;
                }

                if (View.LineCycleAudio != null)
                {
                    SlotsAudioManager.Instance.Play(View.LineCycleAudio, 1, 0, -1);
                }

                // With one or two wins, the combined view is skipped from the second pass on.
                // Example: with 2 wins the order is -1, 0, 1, then 0, 1, 0, 1 and so on; with 1
                // win it is -1, then 0 on every later pass.
                if (winnings.Count < 3 && m_cycleIndex == -1 && m_cycleLoop != 0)
                {
                    m_cycleIndex++;
                }

                // Combined view: every win is animated at once, with wild burst and mega
                // highlights for each.
                if (m_cycleIndex == -1)
                {
                    FadeAllWildBurstSymbols();
                    FadeAllMegaSymbols();

                    foreach (Winning win in winnings)
                    {
                        AnimatedEffect effect;
                        // Both branches animate the win in the same way; automatic generation also
                        // draws the line and its boxes first.
                        if (View.AutomaticPaylineGeneration)
                        {
                            ShowAutomatedWinLine(win, true, View.AutomaticPaylineShowBoxes);
                            effect = ShowWin(win, m_cycleIndex);
                            m_animatingLines.Add(effect);
                        }
                        else
                        {
                            effect = ShowWin(win, m_cycleIndex);
                            m_animatingLines.Add(effect);
                        }

                        HandleWildBurstSymbols(win);
                        HandleMegaSymbols(win);
                    }

                    // Classic machines with a bottom UI override show a count such as "3 Line(s)
                    // Won!"; other machines pick a message by win ratio.
                    if (View.Root.UI.CurrentSlotMachineUI is ClassicMachineSpecificUI)
                    {
                        ClassicMachineSpecificUI currentUI = (ClassicMachineSpecificUI)View.Root.UI.CurrentSlotMachineUI;
                        if (currentUI.BottomUIOverride != null)
                        {
                            View.UpdatePaylineText(winnings.Count + " Line(s) Won!");
                        }
                    }
                    else
                    {
                        if (View.Machine.Config != null && View.Machine.Config.WinMessages != null && m_winRatio > 0)
                        {
                            foreach (WinMessageConfig winMessageConfig in View.Machine.Config.WinMessages)
                            {
                                // Ranges include Minimum but not Maximum, so a ratio of 5 matches
                                // 2 to 5 only if Maximum is above 5. The first matching config
                                // ends the search, even when its message list is empty.
                                if (m_winRatio >= winMessageConfig.Minimum && m_winRatio < winMessageConfig.Maximum)
                                {
                                    if (winMessageConfig.Messages != null)
                                    {
                                        if (winMessageConfig.Messages.Count > 0)
                                        {
                                            // Unity's integer Random.Range leaves out the upper
                                            // bound, so any index from 0 to Count-1 can be chosen.
                                            var selected = winMessageConfig.Messages[Random.Range(0, winMessageConfig.Messages.Count)];
                                            View.UpdatePaylineText(selected);
                                        }
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The modulo keeps the index in range; m_cycleIndex is already below
                    // winnings.Count here because the loop wraps it to -1 on reaching the count.
                    Winning win = winnings[m_cycleIndex % winnings.Count];
                    if (win != null)
                    {
                        // With a single win the highlights from the combined view are kept rather
                        // than faded and rebuilt.
                        if (winnings.Count > 1)
                        {
                            FadeAllWildBurstSymbols();
                            HandleWildBurstSymbols(win);

                            FadeAllMegaSymbols();
                            HandleMegaSymbols(win);
                        }

                        // ShowWin runs before ShowAutomatedWinLine here, the reverse of the
                        // combined view's order.
                        AnimatedEffect effect = ShowWin(win, m_cycleIndex);

                        // We use the scaled payout for the UI here for consistent pool feedback in the UI
                        var resource = win.Payout.GetScaledPayout(user.BetAmount, user, win.Multiplier, View.LastSpinResult.Spin.SpinOptions);
                        if (View.AutomaticPaylineGeneration)
                        {
                            ShowAutomatedWinLine(win, false, View.AutomaticPaylineShowBoxes);
                            m_animatingLines.Add(effect);
                        }
                        else
                        {
                            m_animatingLines.Add(effect);
                        }

                        // Show payout text
                        string winText = string.Empty;
                        // Credit payouts show "Line n Pays" with the formatted amount; other
                        // resources add the resource name after the amount.
                        if (win.Payout.IsCredits)
                        {
                            winText = string.Format(
                                "Line {0} Pays {1}",
                                effect.LineIndex + 1,
                                Util.CreditFormat(resource.Count, true, true));
                        }
                        else
                        {
                            winText = string.Format(
                                "Line {0} Pays {1} {2}",
                                effect.LineIndex + 1,
                                Util.CreditFormat(resource.Count, false, false),
                                resource.Name);
                        }

                        View.UpdatePaylineText(winText);
                    }
                }

                // Continue cycling lines
                if (View.Root.IsTurboModeEnabled())
                {
                    // In turbo mode this extra half second comes on top of CycleTimeSeconds.
                    yield return new WaitForSeconds(0.5f);
                }

                yield return new WaitForSeconds(CycleTimeSeconds);

                // Moving past the last win wraps to -1, the combined view. Example with 3 wins:
                // -1, 0, 1, 2, -1, 0 and so on, with m_cycleLoop rising at each wrap.
                m_cycleIndex++;
                if (m_cycleIndex >= winnings.Count)
                {
                    m_cycleIndex = -1; // -1 represents a combination of everything

                    // Track the cycle loop so we can choose to not skip over it the first time
                    m_cycleLoop++;
                }
            }
        }
    }

    #endregion Protected Methods

    #region Methods

    /// <summary>
    /// Returns null when no callout symbol is configured, when the name matches no configured
    /// symbol, or when the symbol is not on the reels. Otherwise it adds per-win effects limited to
    /// that symbol before looking up the component, so those effects stay even when the component
    /// is missing and null is returned.
    /// </summary>
    private SymbolCallOutComponent TryShowSymbolCallout(List<Winning> winnings)
    {
        string symbolName = View.Machine.Config.SymbolCallout;
        if (string.IsNullOrEmpty(symbolName))
        {
            return null;
        }

        // Names are compared after ToLower on both sides, so the match ignores case.
        Symbol symbolToCallout =
            View.Machine.Config.Symbols.FirstOrDefault(
                s => s.Name.ToLower() == symbolName.ToLower());

        if (symbolToCallout == null)
        {
            Debug.LogError("Config defines SymbolCallout of " + symbolName + " but symbol doesnt exist on symbols tab");
            return null;
        }

        // Check if the symbol that has the call out is on the reels at all
        bool symbolExists = View.LastSpinResult.Spin.Result.MachineSymbols.FirstOrDefault(r => r.FirstOrDefault(s => s == symbolToCallout) != null) != null;
        if (!symbolExists)
        {
            return null;
        }

        // Create animated effects for all symbols in winnings (fade out symbols, etc)
        foreach (Winning winning in winnings)
        {
            // Passing the callout symbol limits each effect to it: other winning symbols are
            // tinted back but not hidden or animated.
            m_animatingLines.Add(ShowWin(winning, m_cycleIndex, symbolToCallout));
        }

        // Try to show the symbol callout
        SymbolCallOutComponent component = View.gameObject.GetComponent<SymbolCallOutComponent>();
        if (component == null)
        {
            Debug.LogError(
                "SymbolCallOut is used in the machine config but SymbolCallOutComponent is missing in the machine prefab");
            return null;
        }

        // Stop all other SFX and play symbol call out SFX
        component.PlaySymbolCallOutAudio();

        // Show all symbol callout win locations and play all callout explosions
        List<SimpleSymbol> symbolsModified = new List<SimpleSymbol>();
        // Gathers each modified symbol once, since a symbol on several winning lines is recorded
        // by several effects.
        foreach (AnimatedEffect effect in m_animatingLines)
        {
            foreach (SimpleSymbol modifiedSymbol in effect.SymbolsModified)
            {
                if (!symbolsModified.Contains(modifiedSymbol))
                {
                    symbolsModified.Add(modifiedSymbol);
                }
            }
        }

        component.TrySpawnVFX(View, symbolsModified);
        return component;
    }

    /// <summary>
    /// Goes through the wins in result order and stops after the first sound played; wins whose
    /// symbol has no entry in SpecialSymbolSFX are passed over.
    /// </summary>
    protected void TryPlaySpecialSymbolsSFX()
    {
        if (View.LastSpinResult.Spin.Result.Winnings != null)
        {
            foreach (Winning winning in View.LastSpinResult.Spin.Result.Winnings)
            {
                if (View.SpecialSymbolSFX != null && View.SpecialSymbolSFX.Length > 0 &&
                    winning.Payout.Symbol.Name != null)
                {
                    NamedSymbolSFX namedSFX =
                        (View.SpecialSymbolSFX.FirstOrDefault(sfx => sfx.Symbol == winning.Payout.Symbol.Name));
                    if (namedSFX != null && namedSFX.SFX != null)
                    {
                        SlotsAudioManager.Instance.Play(namedSFX.SFX, 1, 0, -1);
                        break;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Draws one line win into the shared renderer pool: colour from the slot config by payline
    /// index, the path from GetWinningLinePoints, and boxes from GetBoxPoints when asked. Wins
    /// other than WinningLine draw nothing.
    /// </summary>
    private void ShowAutomatedWinLine(Winning line, bool offsetLines, bool showBoxes)
    {
        if (ShowPaylineAnimations)
        {
            var config = View.Root.GetSlotConfig();
            var colorValues = config.PaylineColorValues;
            var winningLine = line as WinningLine;
            if (winningLine != null)
            {
                var payline = winningLine.Payline;

                // All this nonsense to pull it from a config then into this format
                var pool = View.PaylineRendererInstance;
                // Colours repeat by payline index modulo the palette size, taking entries 0 to 2
                // as red, green and blue. Example: with 4 colours, payline 6 takes colour 2.
                var values = colorValues[payline.Index % colorValues.Count];
                var color = new Color(values[0], values[1], values[2]);

                // Collect the symbols that take part in this win
                var winningSymbols = new List<SimpleSymbol>();
                // Passing false fades the whole board without tinting the winners back; the mask
                // here only serves to collect the winning symbols.
                View.MaskSymbols(CreateWinMaskAndFadeNonWinningSymbols(line, false), s => winningSymbols.Add(s));

                // Generate a list of points over the whole line
                var linePoints = GetWinningLinePoints(winningLine, winningSymbols, showBoxes);

                // Add the points to the general pool of points...draw all of them at the end...then we are done!
                var lineProperties = new FastLineRendererProperties()
                {
                    LineJoin = FastLineRendererLineJoin.Round,
                    Radius = View.PaylineWidth,
                    Color = color,
                    LineType = FastLineRendererLineSegmentType.None
                };
                lineProperties.SetLifeTime(1);

                pool.AddLines(lineProperties, linePoints, (p) => { }, true, true);

                // optionally show boxes around each symbol in the winning line
                if (showBoxes)
                {
                    // One box per winning symbol, on reels 0 to winningSymbols.Count-1, at the
                    // payline's cell on each reel.
                    for (int i = 0; i < winningSymbols.Count; i++)
                    {
                        linePoints = GetBoxPoints(winningLine, i);
                        pool.AddLines(lineProperties, linePoints, (p) => { }, true, true);
                    }
                }

                // Applies all lines queued above in one call.
                pool.Apply(false);
            }
        }
    }

    /// <summary>
    /// Returns four sides as eight points, each side given as a begin and end point, tracing the
    /// cell's rectangle inset by PaylineWidth. Corners are built in the symbol's local space and
    /// mapped with TransformPoint, so its position and scale apply. A null line gives an empty
    /// list.
    /// </summary>
    private List<Vector3> GetBoxPoints(WinningLine line, int reelIndex)
    {
        var points = new List<Vector3>();
        if (line == null)
        {
            return points;
        }
        var symbolView = GetSymbolView(reelIndex, line);
        var halfSymbolWidth = GetSymbolHalfWidth() - View.PaylineWidth;
        var halfHeight = GetSymbolHeight() * 0.5f - View.PaylineWidth;

        // x, y, left upper
        points.Add(symbolView.transform.TransformPoint(new Vector3(-halfSymbolWidth, halfHeight)));
        points.Add(symbolView.transform.TransformPoint(new Vector3(halfSymbolWidth, halfHeight)));
        // x, y, right upper
        points.Add(points[points.Count-1]);
        points.Add(symbolView.transform.TransformPoint(new Vector3(halfSymbolWidth, -halfHeight)));
        // x, ,right lower
        points.Add(points[points.Count-1]);
        points.Add(symbolView.transform.TransformPoint(new Vector3(-halfSymbolWidth, -halfHeight)));
        // x, y, left lower
        points.Add(points[points.Count-1]);
        // Ends the left side at the first corner, closing the rectangle.
        points.Add(points[0]);
        // back to left upper
        return points;
    }

    /// <summary>
    /// Builds begin and end point pairs between the payline cells on neighbouring reels. With
    /// boxes, segments that touch winning symbols start and end at box edges; other segments join
    /// cell centres. Without boxes a lead-in stub is added, and without boxes or with a partial win
    /// a lead-out stub is added, each 0.75 of the inset half-width long.
    /// </summary>
    private List<Vector3> GetWinningLinePoints(WinningLine line, List<SimpleSymbol> winningSymbols, bool showBoxes)
    {
        // Generate a list of points over the whole line
        var points = new List<Vector3>();
        if (line == null)
        {
            return points;
        }

        var halfSymbolWidth = GetSymbolHalfWidth() - View.PaylineWidth;
        var halfHeight = GetSymbolHeight() * 0.5f - View.PaylineWidth;
        // Compares the number of winning symbols with the number of reels in the payline mask,
        // e.g. 5 of 5 reels.
        var allSymbolsWin = winningSymbols.Count == line.Payline.Mask.Count;

        if (!showBoxes)
        {
            var point = GetSymbolView(0, line).transform.position;
            // Lead-in: a short flat segment ending at the first cell's centre.
            points.Add(point - new Vector3(0.75f * halfSymbolWidth, 0));
            points.Add(point);
        }

        for (var i = 1; i < line.Payline.Mask.Count; i++)
        {
            var beginPoint = GetSymbolView(i - 1, line).transform.position;
            var endPoint = GetSymbolView(i, line).transform.position;

            var deltaY = endPoint.y - beginPoint.y;
            var deltaX = endPoint.x - beginPoint.x;
            // lineAngle is the slope dy/dx between the two cell centres; a zero dx is treated as a
            // flat line.
            var lineAngle = deltaX != 0 ? deltaY / deltaX : 0;

            // Only the first winningSymbols.Count segments are clipped, taking the winners to be
            // on the leftmost reels. Example: 3 winners on 5 reels clips segments 1 to 3, and
            // segment 3 ends at the fourth cell's centre.
            if (i <= winningSymbols.Count && showBoxes)
            {
                // dir is the sign of the slope: the begin point moves toward the next cell
                // vertically and the end point moves back by the same amount.
                var dir = lineAngle > 0 ? 1 : lineAngle < 0 ? -1 : 0;

                var beginModX = halfSymbolWidth;
                var beginModY = halfHeight;
                var endModX = halfSymbolWidth;
                var endModY = halfHeight;

                // If the angled line slope is higher than a certain value we need to clip the angled lines at the edge of the symbol
                if (lineAngle != 0 && System.Math.Abs(1 - System.Math.Abs(lineAngle)) > 0.01 && lineAngle != 1 && lineAngle != -1)
                {
                    var absX = System.Math.Abs(deltaX);
                    var absY = System.Math.Abs(deltaY);
                    var trueHeight = halfHeight / (absY / absX);
                    endModX = beginModX = trueHeight;
                    endModY = beginModY = halfHeight;
                    if (trueHeight > halfSymbolWidth)
                    {
                        var trueWidth = absY / absX * halfSymbolWidth;
                        endModX = beginModX = halfSymbolWidth;
                        endModY = beginModY = trueWidth;
                    }
                }

                // Both ends are scaled by the lossyScale of the earlier reel's symbol, so the
                // offsets follow that symbol's world size.
                var segmentBegin = new Vector3(
                    beginPoint.x + beginModX * GetSymbolView(i - 1, line).transform.lossyScale.x,
                    beginPoint.y + dir * (endModY * GetSymbolView(i - 1, line).transform.lossyScale.y)
                );
                var segmentEnd = new Vector3(
                    endPoint.x - endModX * GetSymbolView(i - 1, line).transform.lossyScale.x,
                    endPoint.y - dir * (endModY * GetSymbolView(i - 1, line).transform.lossyScale.y)
                );

                // The last winning symbol connects straight to the next symbol
                if (i == winningSymbols.Count)
                {
                    segmentEnd = endPoint;
                }

                points.Add(segmentBegin);
                points.Add(segmentEnd);
            }
            else
            {
                points.Add(beginPoint);
                points.Add(endPoint);
            }
        }

        // Lead-out: repeats the last point and extends it to the right by the same stub length.
        if (!allSymbolsWin || !showBoxes)
        {
            points.Add(points[points.Count - 1]);
            points.Add(points[points.Count - 1] + new Vector3(0.75f * halfSymbolWidth, 0));
        }

        return points;
    }

    /// <summary>
    /// Cell sizes are read from reel 0 only, so every reel is taken to share that cell size.
    /// </summary>
    private float GetSymbolWidth()
    {
        return View.Reels[0].GetSymbolWidth();
    }

    private float GetSymbolHeight()
    {
        return View.Reels[0].GetSymbolHeight();
    }

    private float GetSymbolHalfWidth()
    {
        return GetSymbolWidth() / 2.0f;
    }

    /// <summary>
    /// Resets the whole renderer pool, removing every drawn line at once, not only the lines of one
    /// win.
    /// </summary>
    private void ClearAutomatedLines()
    {
        if (View.PaylineRendererInstance != null)
        {
            View.PaylineRendererInstance.Reset();
        }
    }



    /// <summary>
    /// Uses the first true entry in the payline's mask for that reel; a mask with no true entry
    /// passes -1 to GetSymbolAtIndex.
    /// </summary>
    private SimpleSymbol GetSymbolView(int reelIndex, WinningLine line)
    {
        // Special case of mask - use index of symbol for line
        int symbolIndex = line.Payline.Mask[reelIndex].IndexOf(true);

        return View.Reels[reelIndex].GetSymbolAtIndex(symbolIndex);
    }

    /// <summary>
    /// Switches the dimmer off, clears per-pass effects and drawn lines, empties the payline text
    /// and resets the global effects. m_globalAnimations keeps its entries, but their lists are
    /// already empty after Reset.
    /// </summary>
    protected override void OnSkippedOrCompleted()
    {
        ShowPaylineBoardDimmer(false);
        ClearAnimatingLines();
        View.UpdatePaylineText(string.Empty);
        foreach (AnimatedEffect animation in m_globalAnimations)
        {
            animation.Reset();
        }
    }

    /// <summary>
    /// Fades the board and tints this win's symbols back, shows its payline when found in
    /// AllPaylines, then for each symbol under the mask hides the reel symbol and spawns an
    /// animated copy in its place. The effect is added to m_animatingLines here as well as
    /// returned.
    /// </summary>
    private AnimatedEffect ShowWin(Winning win, int cycleIndex, Symbol onlySymbol = null)
    {
        // Temporary masked model for symbols that should bounce
        MachineMask bounceMask = CreateWinMaskAndFadeNonWinningSymbols(win);

        // Animated effect tracker
        AnimatedEffect animation = new AnimatedEffect();
        m_animatingLines.Add(animation);

        if (win is WinningLine)
        {
            // Takes the line in the win and highlights it if we need to
            WinningLine line = win as WinningLine;
            Payline payline = line.Payline;

            int paylineIndex = AllPaylines.IndexOf(payline);
            if (paylineIndex >= 0)
            {
                animation.LineIndex = paylineIndex;
                if (View.Paylines != null && this.ShowPaylineAnimations)
                {
                    View.Paylines.ShowLine(paylineIndex);
                }
            }
        }

        View.MaskSymbols(
            bounceMask,
            delegate(SimpleSymbol s)
                {
                    // A symbol on the cell named by a melting sticky buff's X and Y is left alone.
                    // The check uses an exact type match, so subclasses of that buff type are not
                    // included.
                    foreach (var buff in UserManager.Instance.User.BuffManager.ActiveBuffs)
                    {
                        if (buff.GetType() == typeof(MeltingStickySymbolBuff))
                        {
                            var meltingBuff = (MeltingStickySymbolBuff)buff;
                            if (s.ReelIndex == meltingBuff.X &&
                                s.VisibleIndex == meltingBuff.Y)
                            {
                                return;
                            }
                        }
                    }


                    if (!s.gameObject.activeSelf)
                    {
                        return;
                    }

                    // With onlySymbol set, other symbols in the win are neither recorded nor
                    // hidden.
                    if (onlySymbol != null && s.Symbol != onlySymbol)
                    {
                        return;
                    }

                    // Track the symbol so we can jog the symbol later on
                    animation.SymbolsModified.Add(s);

                    // Hides the symbol on the reel itself so the animation can play in its place
                    if (Config.SuperSymbols == null || !s.Symbol.Name.Contains("Super"))
                    {
                        bool keepActive = false;
                        // Wilds stay active when an ExpandingWildFeatureView exists among the
                        // view's children; they are still recorded and animated.
                        if (s.Symbol.IsWild() &&
                            View.GetComponentInChildren<ExpandingWildFeatureView>() != null)
                        {
                            keepActive = true;
                        }

                        s.SetSymbolActive(keepActive);
                    }

                    // Create a copy of the symbol animation on top of the reel
                    GameObject go = CreateAnimatedSymbol(s, s.transform.parent);
                    if (go != null)
                    {
                        SymbolAnimation symbolAnimation = go.GetComponent<SymbolAnimation>();
                        if (symbolAnimation != null)
                        {
                            symbolAnimation.SetMaskIdToReel(s.ReelIndex);
                        }

                        // The symbol's piece position gives a y offset that is added to its local
                        // position.
                        float offset = s.CalculateSymbolOffset(
                            s.WeightedSymbol.TotalPieces,
                            s.WeightedSymbol.SubPiecePosition);

                        Vector3 pos = s.transform.localPosition;
                        pos.y += offset;

                        // A partially visible tall symbol uses the position of its first visible piece
                        if (CurrentTallAnimatedSymbolVFX != null)
                        {
                            // Overrides the y just computed, piece offset included, with the first
                            // visible piece's local y.
                            pos.y = CurrentTallAnimatedSymbolVFX.YOffset;
                            CurrentTallAnimatedSymbolVFX = null;
                        }

                        go.transform.localPosition = pos;

                        animation.SpawnedObjects.Add(go);
                        // Adds the wild overlay to the same effect, so the same Reset destroys it.
                        TrySpawnWildSymbolOverlay(s, go, animation);

                        // For multi-piece symbols, the first effect of the copy's SpawnVFXScript
                        // is moved. In the combined view (cycleIndex -1) one effect is placed per
                        // piece, moving the first and spawning the rest; on single-win steps only
                        // the first is shifted.
                        if (View.CycleTallSymbolMultiWinEffect)
                        {
                            SpawnVFXScript spawnScript = go.GetComponentInChildren<SpawnVFXScript>();
                            if (spawnScript != null && spawnScript.Effects.Count > 0)
                            {
                                float effectY = spawnScript.Effects[0].transform.localPosition.y;
                                if (s.WeightedSymbol.TotalPieces > 1)
                                {
                                    if (cycleIndex == -1)
                                    {
                                        // Show the effect on every piece of the tall symbol
                                        for (int piece = 0; piece < s.WeightedSymbol.TotalPieces; piece++)
                                        {
                                            // Pieces are numbered from 1 in CalculateSymbolOffset,
                                            // hence piece + 1.
                                            offset = s.CalculateSymbolOffset(s.WeightedSymbol.TotalPieces, piece + 1);
                                            Vector3 effectPos = spawnScript.Effects[0].transform.localPosition;
                                            Vector3 target = new Vector3(effectPos.x, effectY - offset, effectPos.z);
                                            if (piece == 0)
                                            {
                                                spawnScript.Effects[0].transform.localPosition = target;
                                            }
                                            else
                                            {
                                                spawnScript.SpawnEffectAt(target);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        offset = s.CalculateSymbolOffset(
                                            s.WeightedSymbol.TotalPieces,
                                            s.WeightedSymbol.SubPiecePosition);
                                        pos = s.transform.localPosition;
                                        pos.y += offset;
                                        Vector3 effectPos = spawnScript.Effects[0].transform.localPosition;
                                        // pos.y already includes offset, so this places the effect
                                        // at effectY plus the symbol's local y.
                                        spawnScript.Effects[0].transform.localPosition =
                                            new Vector3(effectPos.x, effectY + pos.y - offset, effectPos.z);
                                    }
                                }
                            }
                        }
                    }
                });

        return animation;
    }

    /// <summary>
    /// Scatter wins get a full ShowWin effect; line wins get an effect that only animates their
    /// wild symbols; other win types are ignored. Every effect built here goes into
    /// m_globalAnimations.
    /// </summary>
    private void BuildGlobalAnimations(List<Winning> winnings)
    {
        foreach (Winning win in winnings)
        {
            if (win is WinningScatter)
            {
                AnimatedEffect effect = ShowWin(win, m_cycleIndex);
                m_globalAnimations.Add(effect);
            }
            else if (win is WinningLine)
            {
                // Building the mask fades the board and tints this line's symbols back, like any
                // other win display.
                MachineMask bounceMask = CreateWinMaskAndFadeNonWinningSymbols(win);
                AnimatedEffect wildAnimation = new AnimatedEffect();
                View.MaskSymbols(
                    bounceMask,
                    delegate(SimpleSymbol s)
                        {
                            if (!s.gameObject.activeSelf)
                            {
                                return;
                            }

                            // Matches the symbol type string "Wild" exactly, not the IsWild check
                            // used by ShowWin.
                            if (s.Symbol.Type != "Wild")
                            {
                                return;
                            }

                            wildAnimation.SymbolsModified.Add(s);

                            // Wilds are hidden here without ShowWin's Super-name or expanding-wild
                            // exceptions.
                            s.SetSymbolActive(false);

                            // Create a copy of the symbol animation on top of the reel
                            GameObject go = CreateAnimatedSymbol(s, s.transform.parent);
                            if (go != null)
                            {
                                SymbolAnimation symbolAnimation = go.GetComponent<SymbolAnimation>();
                                if (symbolAnimation != null)
                                {
                                    symbolAnimation.SetMaskIdToReel(s.ReelIndex);
                                }

                                float offset = s.CalculateSymbolOffset(
                                    s.WeightedSymbol.TotalPieces,
                                    s.WeightedSymbol.SubPiecePosition);

                                Vector3 pos = s.transform.localPosition;
                                // Unlike ShowWin, the tall-symbol YOffset is applied before the
                                // piece offset, so the offset is still added on top.
                                if (CurrentTallAnimatedSymbolVFX != null)
                                {
                                    pos.y = CurrentTallAnimatedSymbolVFX.YOffset;
                                    CurrentTallAnimatedSymbolVFX = null;
                                }

                                pos.y += offset;

                                go.transform.localPosition = pos;

                                wildAnimation.SpawnedObjects.Add(go);
                                TrySpawnWildSymbolOverlay(s, go, wildAnimation);
                            }
                        });

                m_globalAnimations.Add(wildAnimation);
            }
        }
    }

    /// <summary>
    /// Builds a ReelCount by VisibleSymbolsPerReel mask of the cells in the win. It fades every
    /// symbol first and, unless told not to, tints the collected winners back to white over
    /// TintTweenTime. Each call fades the whole board again, including symbols tinted back by
    /// earlier calls.
    /// </summary>
    private MachineMask CreateWinMaskAndFadeNonWinningSymbols(Winning win, bool fadeNonWinningSymbols = true)
    {
        // Fade all symbols
        View.FadeAllSymbols();

        // Creates a machine mask of only the symbols that apply to the given win
        MachineMask bounceMask = new MachineMask();
        for (int dIndex = 0; dIndex < Config.ReelCount; dIndex++)
        {
            var reelMask = new ReelMask();
            bounceMask.Add(reelMask);

            for (var vIndex = 0; vIndex < Config.VisibleSymbolsPerReel; vIndex++)
            {
                reelMask.Add(false);
            }
        }

        List<SimpleSymbol> winningSymbols = new List<SimpleSymbol>();

        if (win is WinningLine)
        {
            WinningLine line = win as WinningLine;
            Payout payout = line.Payout;
            Payline payline = line.Payline;
            List<SymbolWithPosition> symbols = line.Symbols;
            // Unordered line payouts mark only payline cells whose symbol matches a win symbol on
            // the same reel; other line payouts mark the payline cells of the first payout.Count
            // reels.
            if (payout is UnorderedLinePayout)
            {
                for (int dIndex = 0; dIndex < Config.ReelCount; dIndex++)
                {
                    for (int vIndex = 0; vIndex < payline.Mask[dIndex].Count; vIndex++)
                    {
                        if (payline.Mask[dIndex][vIndex])
                        {
                            SimpleSymbol visibleView = View.Reels[dIndex].GetSymbolAtIndex(vIndex);

                            foreach (SymbolWithPosition s in symbols)
                            {
                                // During a mystery reveal a cell also matches when the win symbol
                                // is the symbol of the first mystery config and the cell's symbol
                                // is one of its substitutes.
                                if (View.LastSpinResult.Spin.Result.MysteryReveal != null)
                                {
                                    SlotConfig slotConfig = View.Root.GetSlotConfig();
                                    MysterySymbolConfig mysteryConfig = slotConfig.MysterySymbolConfigs[0];
                                    bool isSubstitute = s.Symbol.Name == mysteryConfig.SymbolName && mysteryConfig.Substitutes.Contains(visibleView.Symbol.Name);
                                    if (s.Symbol.Name == visibleView.Symbol.Name || isSubstitute)
                                    {
                                        if (s.x == dIndex)
                                        {
                                            bounceMask[dIndex][vIndex] = true;
                                            winningSymbols.Add(visibleView);
                                            // Stops at the first matching win symbol, so each cell
                                            // is added once.
                                            break;
                                        }
                                    }
                                }
                                else if (s.Symbol.Name == visibleView.Symbol.Name && s.x == dIndex)
                                {
                                    bounceMask[dIndex][vIndex] = true;
                                    winningSymbols.Add(visibleView);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Example: a Count of 3 marks the payline cells on reels 0, 1 and 2. The payline's
                // reel mask is copied as is, so it must not be longer than VisibleSymbolsPerReel.
                for (int index = 0; index < payout.Count; index++)
                {
                    for (int vIndex = 0; vIndex < payline.Mask[index].Count; vIndex++)
                    {
                        if (payline.Mask[index][vIndex])
                        {
                            SimpleSymbol visibleView = View.Reels[index].GetSymbolAtIndex(vIndex);
                            winningSymbols.Add(visibleView);
                        }

                        bounceMask[index][vIndex] = payline.Mask[index][vIndex];
                    }
                }
            }
        }
        else if (win is WinningScatter)
        {
            WinningScatter line = win as WinningScatter;
            List<SymbolWithPosition> symbols = line.Symbols;

            foreach (SymbolWithPosition s in symbols)
            {
                // Scatter positions outside the mask's bounds are skipped.
                if (s.x < bounceMask.Count && s.y < bounceMask[s.x].Count)
                {
                    bounceMask[s.x][s.y] = true;
                    SimpleSymbol visibleView = View.Reels[s.x].GetSymbolAtIndex(s.y);
                    winningSymbols.Add(visibleView);
                }
            }
        }
        else if (win is WinningWays)
        {
            WinningWays line = win as WinningWays;
            // Ways wins are marked in the mask but not added to winningSymbols, so they are not
            // tinted back.
            foreach (Point point in line.WinningSymbolLocations)
            {
                bounceMask[point.X][point.Y] = true;
            }
        }

        // restore full brightness on the winning symbols
        if (fadeNonWinningSymbols)
        {
            foreach (SimpleSymbol visibleView in winningSymbols)
            {
                View.TintOverTime(visibleView, new Color(1, 1, 1), View.TintTweenTime);
            }
        }

        return bounceMask;
    }

    private void FadeAllWildBurstSymbols()
    {
        WildBurstFeatureView wildBurstView = View.GetComponent<WildBurstFeatureView>();
        if (wildBurstView != null)
        {
            wildBurstView.FadeAllVFX();
        }
    }

    private void HandleWildBurstSymbols(Winning win)
    {
        // Fading happens again here, then this win's symbols are tinted back before their wild
        // burst highlights are shown.
        MachineMask bounceMask = CreateWinMaskAndFadeNonWinningSymbols(win);

        View.MaskSymbols(
            bounceMask,
            delegate(SimpleSymbol s)
                {
                    ShowWildBurstSymbolHighlight(s, s.transform);
                });
    }

    /// <summary>
    /// Highlights only when the view has a WildBurstFeatureView and the spin has a
    /// WildBurstDisplayMechanic; the first such mechanic is used.
    /// </summary>
    private void ShowWildBurstSymbolHighlight(SimpleSymbol simpleSymbol, Transform transform)
    {
        WildBurstFeatureView wildBurstView = View.GetComponent<WildBurstFeatureView>();
        if (wildBurstView != null)
        {
            WildBurstDisplayMechanic wildBurstDisplayMechanic =
                View.LastSpinResult.Spin.Result.DisplayMechanics.FirstOrDefault(d => d is WildBurstDisplayMechanic) as WildBurstDisplayMechanic;

            if (wildBurstDisplayMechanic != null)
            {
                wildBurstView.HighlightVFX(simpleSymbol, transform, wildBurstDisplayMechanic);
            }
        }
    }

    private void FadeAllMegaSymbols()
    {
        MegaSymbolFeatureView megaSymbolView = View.GetComponent<MegaSymbolFeatureView>();
        if (megaSymbolView != null)
        {
            megaSymbolView.FadeAllVFX();
        }
    }

    private void HandleMegaSymbols(Winning win)
    {
        // Fades the board again and tints this win's symbols back before showing the mega
        // highlights.
        MachineMask bounceMask = CreateWinMaskAndFadeNonWinningSymbols(win);
        View.MaskSymbols(
            bounceMask,
            delegate(SimpleSymbol s)
                {
                    ShowMegaSymbolHighlight(s, s.transform);
                });
    }

    /// <summary>
    /// Highlights only when the view has a MegaSymbolFeatureView and the spin has a
    /// MegaSymbolDisplayMechanic; the first such mechanic is used.
    /// </summary>
    private void ShowMegaSymbolHighlight(SimpleSymbol simpleSymbol, Transform transform)
    {
        MegaSymbolFeatureView megaSymbolView = View.GetComponent<MegaSymbolFeatureView>();
        if (megaSymbolView != null)
        {
            MegaSymbolDisplayMechanic megaSymbolDisplayMechanic =
                View.LastSpinResult.Spin.Result.DisplayMechanics.FirstOrDefault(d => d is MegaSymbolDisplayMechanic) as MegaSymbolDisplayMechanic;

            if (megaSymbolDisplayMechanic != null)
            {
                megaSymbolView.HighlightVFX(simpleSymbol, transform, megaSymbolDisplayMechanic);
            }
        }
    }

    /// <summary>
    /// Returns null for a symbol whose name matches a sticky buff's stuck symbol, or when no prefab
    /// can be found. The prefab is a tall-symbol prefab for a partly visible tall symbol, else the
    /// machine's VFX_Win_ prefab, else the GenericMachine's SymbolWinAnimation showing the symbol's
    /// sprite. The copy is parented to transform and all its renderers get
    /// WinningSymbolSortOrderOverride.
    /// </summary>
    private GameObject CreateAnimatedSymbol(SimpleSymbol simpleSymbol, Transform transform)
    {
        // Do not add a symbol animation if it is covered by a sticky symbol buff
        foreach (var buff in UserManager.Instance.User.BuffManager.ActiveBuffs)
        {
            if (buff is StickySymbolBuff)
            {
                // Super stack and super replace buffs do not block the animation, even though they
                // count as sticky buffs.
                if (!(buff is SuperStackSymbolBuff) && !(buff is SuperSymbolReplaceBuff))
                {
                    if (((StickySymbolBuff)buff).StuckSymbol.Name == simpleSymbol.Symbol.Name)
                    {
                        return null;
                    }
                }
            }
        }

        // "symbol_" is removed from the art asset name, so an asset "symbol_A" gives the path
        // MachineName/Animations/VFX_Win_A.
        string path = View.Root.MachineName + "/Animations/VFX_Win_" +
                      simpleSymbol.Symbol.ArtAsset.Replace("symbol_", string.Empty);
        // Assigned on every call, null included, so a value left by an earlier symbol is
        // overwritten.
        CurrentTallAnimatedSymbolVFX = TallSymbolValidVFX(simpleSymbol, transform);
        GameObject prefab;
        if (CurrentTallAnimatedSymbolVFX != null)
        {
            prefab = CurrentTallAnimatedSymbolVFX.Prefab;
            if (prefab != null)
            {
                var symbolAnimation = prefab.GetComponent<SymbolAnimation>();
                if (symbolAnimation._staticGameObject != null)
                {
                    // Acts on the loaded prefab asset, not on an instance, so instances made from
                    // it afterwards start with the static child inactive.
                    symbolAnimation._staticGameObject.SetActive(false);
                }
            }
        }
        else
        {
            prefab = View.LoadAsset<GameObject>(path);
        }

        GameObject animationObject;
        if (prefab == null)
        {
            // Falls back to the generic win animation only on a GenericMachine with
            // SymbolWinAnimation set and a GenericSymbol; otherwise the missing path is logged.
            if (this.View is GenericMachine && (this.View as GenericMachine).SymbolWinAnimation != null && simpleSymbol is GenericSymbol)
            {
                prefab = (this.View as GenericMachine).SymbolWinAnimation;
                animationObject = Util.InstantiateOnParent(prefab, transform);
                GenericSymbolVFX tvc = animationObject.GetComponent<GenericSymbolVFX>();
                tk2dSpriteCollectionData sprites = (simpleSymbol as GenericSymbol).GetCollectionWithSprite(simpleSymbol.Symbol.ArtAsset);
                tvc.SetSymbolSprite(sprites, simpleSymbol.Symbol.ArtAsset);
            }
            else
            {
                Debug.LogError("Failed to find animated symbol: " + path);
                return null;
            }
        }
        else
        {
            animationObject = Util.InstantiateOnParent(prefab, transform);
        }

        // An experiment value above 0 turns the spawned animation static.
        if (animationObject != null && UserManager.Instance.GetExperiment("ForceStaticSymbols") > 0)
        {
            var animationComponent = animationObject.GetComponent<SymbolAnimation>();
            if (animationComponent != null)
            {
                animationComponent.MakeStatic(true, true);
            }
        }

        // Override the instantiate
        int newSortOrder = View.WinningSymbolSortOrderOverride;
        // All child renderers get the same order, so any sorting differences inside the prefab are
        // flattened.
        Renderer[] renderers = animationObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            renderer.sortingOrder = newSortOrder;
        }

        return animationObject;
    }

    /// <summary>
    /// Order: drawn lines are reset, each effect restores its symbols and destroys its spawns,
    /// sprites of cut-off tall symbols are hidden, then the list and payline objects are cleared.
    /// </summary>
    private void ClearAnimatingLines()
    {
        ClearAutomatedLines();

        foreach (AnimatedEffect animation in m_animatingLines)
        {
            animation.Reset();
        }

        // Runs after Reset has turned the symbols back on, so the original sprites of partly
        // visible tall symbols end up hidden.
        HideCutoffTallSymbols();
        m_animatingLines.Clear();
        if (View.Paylines != null)
        {
            View.Paylines.HideAllLines();
        }
    }

    private void ShowPaylineBoardDimmer(bool visible)
    {
        if (View.PaylineBoardDimmer != null)
        {
            View.PaylineBoardDimmer.SetActive(visible);
        }
    }



    /// <summary>
    /// Spawns the view's wild overlay prefab at a wild's world position, as a sibling of the
    /// animated copy, and records it in the effect so Reset destroys it. It is skipped on cells
    /// that hold a wild burst VFX point.
    /// </summary>
    private void TrySpawnWildSymbolOverlay(SimpleSymbol s, GameObject go, AnimatedEffect animation)
    {
        // Try to spawn an overlay of the same symbol animation/sprite above an existing wild
        var wildBurstView = View.GetComponent<WildBurstFeatureView>();
        if (s.Symbol.IsWild() && View.WildSymbolOverlayPrefab != null)
        {
            // dont spawn WildSymbolOverlays where Expanding Wild VFX's are playing
            if (wildBurstView != null && wildBurstView.WildBurstVFXPoints != null)
            {
                foreach (Point point in wildBurstView.WildBurstVFXPoints)
                {
                    if (point.X == s.ReelIndex && point.Y == s.VisibleIndex)
                    {
                        return;
                    }
                }
            }

            GameObject wildOverlay = Util.InstantiateOnParent(View.WildSymbolOverlayPrefab, go.transform.parent);
            wildOverlay.transform.position = s.transform.position;
            animation.SpawnedObjects.Add(wildOverlay);
        }
    }

    /// <summary>
    /// Prefab and YOffset drive placement of a tall symbol's copy; StartIndex and PiecesVisible
    /// record which cells its visible part covers.
    /// </summary>
    public class TallSymbolVFX
    {
        public int StartIndex { get; set; }
        public int PiecesVisible { get; set; }
        public GameObject Prefab { get; set; }
        public float YOffset { get; set; }
    }

    // Returns info about an active tall symbol VFX, or null if there is none
    private TallSymbolVFX TallSymbolValidVFX(SimpleSymbol simpleSymbol, Transform transform)
    {
        // Counts cells on the symbol's reel that share its name, starting from the first match.
        // Example: a 3-piece symbol with 2 cells visible loads VFX_Tall_ plus the art name plus
        // "_2" and uses the first cell's local y.
        int foundAmount = 0;
        int startIndex = -1;
        SimpleSymbol foundSymbol = null;
        for (int vIndex = 0; vIndex < View.Machine.Config.VisibleSymbolsPerReel; vIndex++)
        {
            SimpleSymbol visibleView = View.Reels[simpleSymbol.ReelIndex].GetSymbolAtIndex(vIndex);

            if (simpleSymbol.WeightedSymbol.TotalPieces > 0 &&
                visibleView.Symbol.Name == simpleSymbol.Symbol.Name)
            {
                if (startIndex == -1)
                {
                    startIndex = vIndex;
                    foundSymbol = visibleView;
                }

                if (foundSymbol != null && foundSymbol.SymbolName == visibleView.SymbolName)
                {
                    foundAmount++;
                }
            }
        }

        // A fully visible symbol, where the count equals TotalPieces, returns null and uses the
        // normal win prefab.
        if (foundAmount > 0 && foundAmount < simpleSymbol.WeightedSymbol.TotalPieces)
        {
            string path = View.Root.MachineName + "/Animations/VFX_Tall_" +
                          simpleSymbol.Symbol.ArtAsset.Replace("symbol_", string.Empty) + "_" + foundAmount;

            GameObject prefab = View.LoadAsset<GameObject>(path);
            if (prefab == null)
            {
                // Without a tall prefab the caller falls back to the VFX_Win_ path.
                return null;
            }

            Transform firstSpot = View.Reels[simpleSymbol.ReelIndex].GetSymbolAtIndex(startIndex).gameObject.transform;

            return new TallSymbolVFX()
                {
                    StartIndex = startIndex,
                    PiecesVisible = foundAmount,
                    Prefab = prefab,
                    YOffset = firstSpot.localPosition.y
                };
        }

        return null;
    }

    /// <summary>
    /// For each reel, finds the first cell whose symbol has TotalPieces above 0 and counts the
    /// cells sharing its name. When fewer than its TotalPieces are visible and a VFX_Tall_ prefab
    /// exists, the original sprites of those GenericSymbol cells are hidden.
    /// </summary>
    private void HideCutoffTallSymbols()
    {
        foreach (SimpleReelView simpleReelView in View.Reels)
        {
            int foundAmount = 0;
            int startIndex = -1;
            List<int> foundIndexes = new List<int>();
            SimpleSymbol foundSymbol = null;
            for (int vIndex = 0; vIndex < View.Machine.Config.VisibleSymbolsPerReel; vIndex++)
            {
                SimpleSymbol visibleView = simpleReelView.GetSymbolAtIndex(vIndex);

                if (visibleView.WeightedSymbol.TotalPieces > 0)
                {
                    if (startIndex == -1)
                    {
                        startIndex = vIndex;
                        foundSymbol = visibleView;
                    }

                    if (foundSymbol != null && foundSymbol.SymbolName == visibleView.SymbolName)
                    {
                        foundAmount++;
                        foundIndexes.Add(vIndex);
                    }
                }
            }

            SimpleSymbol firstSymbol = simpleReelView.GetSymbolAtIndex(startIndex);
            // foundAmount above 0 and below the first symbol's TotalPieces marks a tall symbol cut
            // off by the reel edge.
            if (firstSymbol != null && foundAmount > 0 && foundAmount < firstSymbol.WeightedSymbol.TotalPieces)
            {
                foreach (int index in foundIndexes)
                {
                    string path = View.Root.MachineName + "/Animations/VFX_Tall_" +
                                  firstSymbol.Symbol.ArtAsset.Replace("symbol_", string.Empty) + "_" + foundAmount;

                    // The prefab is loaded only to check that it exists, and the same path is
                    // built again for each index.
                    GameObject prefab = View.LoadAsset<GameObject>(path);
                    if (prefab == null)
                    {
                        continue;
                    }

                    SimpleSymbol piece = simpleReelView.GetSymbolAtIndex(index);
                    if (piece.SymbolName == firstSymbol.SymbolName)
                    {
                        // Only GenericSymbol cells can have their original sprite hidden; other
                        // symbol types are left as they are.
                        if (piece is GenericSymbol)
                        {
                            (piece as GenericSymbol).SetOriginalSpriteSymbolVisibility(false);
                        }
                    }
                }
            }
        }
    }

    #endregion Methods
}
