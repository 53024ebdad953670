/*
 * Animates a grid of falling, matching and collapsing symbols from a game result that has already
 * been computed, and moves prefab instances to match. Init must run first: it sizes the symbol and
 * buff arrays and takes the cell geometry from the BoxCollider2D. ShowResult is the main
 * coroutine. It slides the old symbols off, drops a new grid in from the per-column symbol queues,
 * then plays each queued round of grid operations. Each operation's animation empties cells in
 * SymbolGrid, and CollapseSymbols then pulls the survivors down and refills the gaps from the same
 * queues. Progress reaches listeners as string events through NotifyEvent and through the collapse
 * and complete callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Collapsing;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

[RequireComponent(typeof(BoxCollider2D))]
public class CollapsingGridView : MonoBehaviour
{
    /// <summary>
    /// Maps symbol names to prefabs. SpawnSymbol matches names case-insensitively and takes the
    /// first match, and Init throws if this list is null or empty.
    /// </summary>
    public List<SymbolPair> Symbols;
    /// <summary>
    /// Maps buff names to prefabs, matched case-insensitively. A missing entry makes SpawnBuffAt
    /// log an error and return null.
    /// </summary>
    public List<BuffPair> Buffs;
    /// <summary>
    /// Collapse speed in rows per second. A symbol falling 2 rows at a speed of 4 takes 0.5
    /// seconds, and 0 makes collapse tweens take no time.
    /// </summary>
    public float CollapseSpeed = 4f;
    /// <summary>
    /// Wait in seconds between starting the slide-off of the old grid and dropping in the new one.
    /// </summary>
    public float DropDelay;
    /// <summary>
    /// Wait in seconds before each round of operations in ShowResult, including rounds that turn
    /// out to be empty.
    /// </summary>
    public float DelayAfterDrop;
    /// <summary>
    /// Duration passed to each symbol's ShowDestroyedState when it is cleared.
    /// </summary>
    public float SymbolClearSeconds = .7f;
    /// <summary>
    /// Used both as the drop-in tween duration and as the slide-off tween duration.
    /// </summary>
    public float DropDuration = .4f;
    public GameObject ScorePrefab;
    /// <summary>
    /// Passed to each symbol's grow animation when a match starts.
    /// </summary>
    public float DelayDuringGrowing = .5f;
    /// <summary>
    /// Invoked once per round with that round's operations in the order they were started, after
    /// all of their animations have finished.
    /// </summary>
    public Action<List<GridOperationWithResults>> AllMatchesPlayingEvent;
    /// <summary>
    /// Receives a 1-based count of the rounds that have played in the current result, raised just
    /// before the collapse starts.
    /// </summary>
    public Action<int> CollapseEvent;
    public Action CompleteEvent;
    /// <summary>
    /// Receives an event name and a flag that is true at a start and false at an end. FireEvent
    /// calls it only when it is set.
    /// </summary>
    public Action<string, bool> NotifyEvent;
    /// <summary>
    /// Prefab that flies from a match to the payout scalar. When it is null, the fly animation is
    /// skipped.
    /// </summary>
    public GameObject FlyToScalarObject;
    /// <summary>
    /// The X and Y parts of the flight are tweened separately, each eased by its own curve, so the
    /// path can bend.
    /// </summary>
    public AnimationCurve FlyCurveX;
    public AnimationCurve FlyCurveY;
    public float FlySeconds;
    public EaseType EnterEase = EaseType.EaseOutBack;
    public EaseType ExitEase = EaseType.EaseInBack;

    public IPayoutScalarView PayoutScalarView { get; set; }
    private CollapsingReelConfig Config { get; set; }
    private BoxCollider2D BoxCollider { get; set; }
    private Func<double, string> CreditPerCellFormatter { get; set; }
    private int Width { get; set; }
    private int Height { get; set; }
    private float CellWidth { get; set; }
    private float CellHeight { get; set; }
    /// <summary>
    /// World-space corner of the top-left cell. Row 0 is the top row, and rows count downward.
    /// </summary>
    private Vector2 GridTopLeft { get; set; }
    /// <summary>
    /// Indexed [column, row], where null means an empty cell. Match animations empty cells, and
    /// CollapseSymbols moves symbols and fills cells again.
    /// </summary>
    private CollapsingSymbol[,] SymbolGrid { get; set; }
    /// <summary>
    /// Each cell keeps a list because several buff views can share one cell.
    /// </summary>
    private List<CollapsingCellBuffView>[,] BuffGrid { get; set; }
    private System.Random Rand { get; set; }
    private List<GameObject> ScoreGameObjects { get; set; }
    private GameObject FlyUpText { get; set; }
    /// <summary>
    /// Buffs that expired in the previous result. Their views stay visible until the next
    /// ShowResult destroys them.
    /// </summary>
    private List<CellBuff> LastSpinExpiredBuffs { get; set; }
    /// <summary>
    /// Reset at the start of each non-empty round. It records buffs removed in this round so that
    /// spawning and destroying their views can be skipped without error.
    /// </summary>
    private List<CellBuff> BuffsClearedThisCollapse { get; set; }
    /// <summary>
    /// A 1-based index of the operation within the current round, used to build numbered "match"
    /// events.
    /// </summary>
    private int MatchCounter { get; set; }

    public void Init(CollapsingReelConfig config, Func<double, string> creditPerCellFormatter = null)
    {
        if (Symbols == null || Symbols.Count == 0)
        {
            throw new Exception("Symbols not defined in CollapsingGridView. Make sure you map a symbol name to a prefab.");
        }

        Config = config;
        CreditPerCellFormatter = creditPerCellFormatter;
        // Grid size comes from the config, not from the collider. Cell size is the collider size
        // divided by the number of cells.
        Width = config.GridWidth;
        Height = config.GridHeight;
        SymbolGrid = new CollapsingSymbol[Width, Height];
        BuffGrid = new List<CollapsingCellBuffView>[Width, Height];
        IterateGrid((x, y) => BuffGrid[x, y] = new List<CollapsingCellBuffView>());
        Rand = new System.Random();
        ScoreGameObjects = new List<GameObject>();

        // If the collider is missing, the method returns before the cell geometry is set, so every
        // cell would map to the same spot.
        BoxCollider = GetComponent<BoxCollider2D>();
        if (BoxCollider == null)
        {
            Debug.LogError("BoxCollider2D not defined on CollapsingGridView");
            return;
        }

        var gridOffset = this.transform.TransformPoint(BoxCollider.offset.x, BoxCollider.offset.y, 0);
        CellWidth = BoxCollider.size.x / Config.GridWidth;
        CellHeight = BoxCollider.size.y / Config.GridHeight;
        // The collider centre is shifted by half the grid. Example: a 6 by 5 collider over a 6 by
        // 5 grid, centred at (0,0), gives 1 by 1 cells and a top-left corner of (-3, 2.5).
        GridTopLeft = new Vector2(gridOffset.x - ((CellWidth * Config.GridWidth) / 2), gridOffset.y + ((CellHeight * Config.GridHeight) / 2));
    }

    /// <summary>
    /// Fills the grid with no animation. Each column's queue is dequeued from the bottom row
    /// upward, so the first queued symbol lands on the bottom row, and each queue needs at least
    /// Height entries. A name that cannot be spawned leaves its cell null.
    /// </summary>
    public void ShowStartingGrid(Queue<Symbol>[] columnSymbolQueue)
    {
        for (var x = 0; x < Width; x++)
        {
            var symbolQueue = columnSymbolQueue[x];
            for (var y = Height - 1; y >= 0; y--)
            {
                var symbol = symbolQueue.Dequeue();
                var view = SpawnSymbol(symbol.Config.Name);
                if (view != null)
                {
                    view.transform.parent = this.transform;
                    view.transform.position = GetGlobalCellPosition(x, y);
                    SymbolGrid[x, y] = view;
                }
            }
        }
    }

    /// <summary>
    /// Uses the same bottom-to-top dequeue order as ShowStartingGrid. Each symbol starts Height
    /// rows above its target cell and tweens down, and the columns start 0.05 seconds apart.
    /// </summary>
    private IEnumerator DropInSymbols(Queue<Symbol>[] columnSymbolQueue)
    {
        FireEvent("start");
        var completed = false;
        for (var column = 0; column < Width; column++)
        {
            var symbolQueue = columnSymbolQueue[column];
            for (var y = Height - 1; y >= 0; y--)
            {
                var symbol = symbolQueue.Dequeue();
                var view = SpawnSymbol(symbol.Config.Name);
                if (view != null)
                {
                    view.transform.parent = this.transform;
                    view.transform.position = GetGlobalCellPosition(column, y - Height);
                    var parms = new TweenParms()
                        .Prop("position", GetGlobalCellPosition(column, y))
                        .Ease(EnterEase);

                    // Column Width-1 at row 0 is the last tween started. It has the same duration
                    // as the others, so its completion stands for the whole drop.
                    if (column == Width - 1 && y == 0)
                    {
                        parms.OnComplete((evt) => { completed = true; });
                    }

                    HOTween.To(view.transform, DropDuration, parms);
                    SymbolGrid[column, y] = view;
                }
                else
                {
                    Debug.LogError("Failed to spawn view for symbol named " + symbol.Config.Name);
                }
            }

            yield return new WaitForSeconds(.05f);
        }

        // Polls once per frame until the completion flag set by that final tween is true.
        while (!completed)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Scans each column from the bottom up and counts the empty cells seen so far. Each symbol
    /// falls by that count. Example with Height 4 and the column top to bottom [A, empty, B,
    /// empty]: B falls 1 to row 3, A falls 2 to row 2. The two open cells are then refilled.
    /// </summary>
    private IEnumerator CollapseSymbols(Queue<Symbol>[] columnSymbolQueue)
    {
        List<Tweener> tweensToPlay = new List<Tweener>();
        for (int x = 0; x < Width; x++)
        {
            var allClear = false;
            var collapseHeight = 0;
            // The allClear flag does not change the result, because collapseHeight goes up on
            // every empty cell in either branch.
            for (int y = Height - 1; y >= 0; y--)
            {
                var isSpotEmpty = SymbolGrid[x, y] == null;

                if (allClear)
                {
                    if (isSpotEmpty)
                    {
                        collapseHeight++;
                    }
                    else
                    {
                        allClear = false;
                        tweensToPlay.Add(CollapseSymbol(x, y, collapseHeight));
                    }
                }
                else if (isSpotEmpty)
                {
                    allClear = true;
                    collapseHeight++;
                }
                else
                {
                    tweensToPlay.Add(CollapseSymbol(x, y, collapseHeight));
                }
            }

            // After the moves, every open cell sits at the top of the column. New symbols spawn at
            // rows -1, -2 and so on above the grid, and each falls by the open count, so the first
            // one dequeued lands lowest. Example: 2 open cells send row -1 to row 1 and row -2 to
            // row 0.
            collapseHeight = GetOpenSpotsInColumn(x);
            for (int y = 0; y < collapseHeight; y++)
            {
                var newDropY = -1 * (y + 1);
                var symbol = columnSymbolQueue[x].Dequeue();
                var newSymbolView = SpawnSymbolAt(symbol.Config.Name, x, newDropY);
                tweensToPlay.Add(CollapseSymbol(x, newDropY, collapseHeight, newSymbolView));
            }
        }

        //Wait for each tween to finish
        while (tweensToPlay.Count > 0)
        {
            // All the tweens are already running together, so waiting on each in turn lasts about
            // as long as the slowest one. Null entries are symbols that did not move.
            var tween = tweensToPlay[tweensToPlay.Count - 1];
            tweensToPlay.RemoveAt(tweensToPlay.Count - 1);
            if (tween != null && !tween.isComplete)
            {
                yield return StartCoroutine(tween.WaitForCompletion());
            }
        }
    }

    private void ClearCellScores()
    {
        // Destroys the payout popups from SpawnFlyoverText and SpawnScoreForSymbol, which are
        // tracked in ScoreGameObjects.
        foreach (var scoreGo in ScoreGameObjects)
        {
            Destroy(scoreGo);
        }

        ScoreGameObjects.Clear();
    }

    private void ResetPayoutScalar()
    {
        if (PayoutScalarView == null)
        {
            return;
        }
        PayoutScalarView.AnimateToState(0);
    }

    private int GetOpenSpotsInColumn(int column)
    {
        int open = 0;
        for (int y = 0; y < this.Height; y++)
        {
            if (SymbolGrid[column, y] == null)
            {
                open++;
            }
        }

        return open;
    }

    /// <summary>
    /// Moves a symbol down by collapseHeight rows and updates SymbolGrid at once, before the tween
    /// plays. It returns null without moving anything when the height is 0. An instance can be
    /// passed in for a new symbol that starts above the grid.
    /// </summary>
    private Tweener CollapseSymbol(int x, int y, int collapseHeight, CollapsingSymbol instance = null)
    {
        if (collapseHeight == 0 || x < 0 || x >= Width)
        {
            return null;
        }

        FireEvent("collapse");

        if (instance == null)
        {
            instance = SymbolGrid[x, y];
        }

        // Higher rows start later, by 0.03 seconds per row from the bottom. With Height 4, row 3
        // waits 0.03 seconds and a new symbol at row -1 waits 0.15 seconds.
        var newYPos = y + collapseHeight;
        var parms = new TweenParms()
            .Prop("position", GetGlobalCellPosition(x, newYPos))
            .Ease(EaseType.EaseOutBounce)
            .Delay(.03f * (Height - y));
        var secondsToMove = CollapseSpeed == 0 ? 0 : 1 / CollapseSpeed;
        var totalSecondsToMove = secondsToMove * collapseHeight;
        var tween = HOTween.To(instance.transform, totalSecondsToMove, parms);
        SymbolGrid[x, newYPos] = instance;
        // A new symbol that starts above the grid has a negative y and no source cell to clear.
        if (y >= 0 && y < Height)
        {
            SymbolGrid[x, y] = null;
        }

        return tween;
    }

    /// <summary>
    /// Runs the whole presentation of one result and takes items off its queues as it goes, so a
    /// result can be played only once. Expired buffs are handled first, then the old grid slides
    /// off and the new one drops in. Then each round of operations plays, followed by a collapse.
    /// </summary>
    public IEnumerator ShowResult(CollapsingReelGameResult result)
    {
        ClearCellScores();
        ResetPayoutScalar();
        ClearExpiredBuffs(result);
        yield return StartCoroutine(SlideSymbolsOffGrid());
        yield return new WaitForSeconds(DropDelay);
        yield return StartCoroutine(DropInSymbols(result.ColumnSymbolQueue));
        // A win means the first round contains at least one operation. It decides the "win" start,
        // "win" end and "winend" events.
        var hasWin = result.OperationGraphResults.Count > 0 && result.OperationGraphResults.Peek().Count > 0;

        if (hasWin)
        {
            FireEvent("win");
        }

        var collapseCount = 0;
        while (result.OperationGraphResults.Count > 0)
        {
            yield return new WaitForSeconds(DelayAfterDrop);
            var operationsToPlay = result.OperationGraphResults.Dequeue();
            // Empty rounds only cost the DelayAfterDrop wait, with no matches, collapse or
            // CollapseEvent.
            if (operationsToPlay.Count > 0)
            {
                BuffsClearedThisCollapse = new List<CellBuff>();
                yield return StartCoroutine(ShowMatches(operationsToPlay));
                ClearCellScores();
                if (CollapseEvent != null)
                {
                    CollapseEvent(++collapseCount);
                }
                yield return StartCoroutine(CollapseSymbols(result.ColumnSymbolQueue));
            }
        }

        if (hasWin)
        {
            FireEvent("win", false);
            FireEvent("winend");
        }

        if (CompleteEvent != null)
        {
            CompleteEvent();
        }
    }

    /// <summary>
    /// Starts each operation's animation 0.2 seconds after the previous one, so they overlap, then
    /// waits for all of them. MatchCounter goes up before each start, so the first operation in a
    /// round fires "match1".
    /// </summary>
    private IEnumerator ShowMatches(Queue<GridOperationWithResults> matchResults)
    {
        var allMatchCoroutines = new List<Coroutine>();
        var allGridOperations = new List<GridOperationWithResults>(); ;

        MatchCounter = 0;
        while (matchResults.Count > 0)
        {
            var match = matchResults.Dequeue();
            MatchCounter++;
            allMatchCoroutines.Add(StartCoroutine(ShowGridOperationResult(match)));
            yield return new WaitForSeconds(.2f);
            allGridOperations.Add(match);
        }
        foreach (var coroutine in allMatchCoroutines)
        {
            yield return coroutine;
        }

        NotifyGridOperationsPlaying(allGridOperations);
    }

    /// <summary>
    /// Destroys the views of the buffs saved from the previous result, then saves this result's
    /// expired buffs. Their views therefore stay on screen for one more spin.
    /// </summary>
    private void ClearExpiredBuffs(CollapsingReelGameResult result)
    {
        if (LastSpinExpiredBuffs != null)
        {
            foreach (var buff in LastSpinExpiredBuffs)
            {
                DestroyBuffView(buff);
            }
            LastSpinExpiredBuffs = null;
        }
        if (result.ExpiredBuffs != null)
        {
            LastSpinExpiredBuffs = new List<CellBuff>(result.ExpiredBuffs);
        }
    }

    private void NotifyGridOperationsPlaying(List<GridOperationWithResults> results)
    {
        if (AllMatchesPlayingEvent != null)
        {
            AllMatchesPlayingEvent(results);
        }
    }

    /// <summary>
    /// Chooses an animation by the runtime type of the result, with standard matches as the
    /// fallback. It then runs the chosen sequence to its end, so this coroutine finishes only when
    /// the animation does.
    /// </summary>
    private IEnumerator ShowGridOperationResult(GridOperationWithResults results)
    {
        IEnumerator matchToShow = null;
        var match = results.Result;
        if (match is CellBuffGridOperationResult)
        {
            matchToShow = ShowGridBuff(match as CellBuffGridOperationResult, results.PayoutScalarState);
        }
        else if (match is BombGridOperationResult)
        {
            matchToShow = ShowBombMatch(match as BombGridOperationResult, results.PayoutScalarState);
        }
        else if (match is TransformOperationResult)
        {
            matchToShow = ShowTransformMatch(match as TransformOperationResult, results.PayoutScalarState);
        }
        else
        {
            matchToShow = ShowStandardMatch(match, results.PayoutScalarState);
        }

        yield return matchToShow;
        while (matchToShow.MoveNext())
        {
            yield return matchToShow.Current;
        }
    }

    /// <summary>
    /// Grows the matched symbols together with the symbol at the transform cell, then merges them
    /// into a new symbol at that cell.
    /// </summary>
    private IEnumerator ShowTransformMatch(TransformOperationResult result, int scalarState)
    {
        var symbolViewsToTransform = result.GridPoints.Select(p => SymbolGrid[p.X, p.Y]).ToList();
        symbolViewsToTransform.Add(SymbolGrid[result.TransformPosition.X, result.TransformPosition.Y]);
        var centerPosition = GetCenterPositionsOfSymbols(symbolViewsToTransform);

        FireEvent("transform");
        yield return StartCoroutine(PlayGrowSymbolAnimation(symbolViewsToTransform));
        yield return StartCoroutine(CombineAndTransform(result.GridPoints, result.TransformPosition, result.SymbolConfig.Name));
    }

    /// <summary>
    /// Returns the centre of the bounding box around the symbols, not their average position.
    /// Example: x values of 1, 2 and 5 give 3. The z value comes from the last symbol.
    /// </summary>
    private Vector3 GetCenterPositionsOfSymbols(IEnumerable<CollapsingSymbol> symbols)
    {
        var result = new Vector3();
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minY = float.MaxValue;
        float maxY = float.MinValue;
        float xCenter = 0;
        float yCenter = 0;
        float zDepth = 0;

        foreach (var view in symbols)
        {
            if (view.transform.position.x <= minX) minX = view.transform.position.x;
            if (view.transform.position.x >= maxX) maxX = view.transform.position.x;
            if (view.transform.position.y <= minY) minY = view.transform.position.y;
            if (view.transform.position.y >= maxY) maxY = view.transform.position.y;
            zDepth = view.transform.position.z;
        }

        xCenter = ((maxX - minX) / 2) + minX;
        yCenter = ((maxY - minY) / 2) + minY;
        result.x = xCenter;
        result.y = yCenter;
        result.z = zDepth;

        return result;
    }

    private IEnumerator ShowGridBuff(CellBuffGridOperationResult result, int scalarState)
    {
        //Since this spin will cause all buff views for removed buffs to be destroyed, record them here
        //to suppress errors from cascading buff views attempting to spawn when they don't exist anymore.
        BuffsClearedThisCollapse.AddRange(result.RemovedBuffs);

        // Only the source cell's symbol grows. Its matched cells are then cleared with the payout,
        // and the new buffs spread outward from it.
        var symbolToGrow = SymbolGrid[result.SourceCell.X, result.SourceCell.Y];
        yield return StartCoroutine(PlayGrowSymbolAnimation(new CollapsingSymbol[] { symbolToGrow }));
        yield return StartCoroutine(PlayDestroyedSymbolAnimation(result.GridPoints.ToPoints(), result.Payout));
        yield return StartCoroutine(PlayCascadingCellBuffAnimation(result.BuffedCells, result.SourceCell, result.RemovedBuffs));
    }

    /// <summary>
    /// Starts one delayed spawn per added buff, delayed 0.045 seconds per ring of distance from the
    /// source, then waits for all of them and 0.3 seconds more. Example: a buff two cells away
    /// diagonally appears after 0.09 seconds.
    /// </summary>
    private IEnumerator PlayCascadingCellBuffAnimation(List<CellBuff> addedBuffs, GridCell sourceCell, List<CellBuff> removedBuffs)
    {
        float longestTime = 0f;
        var coroutines = new List<Coroutine>();
        foreach (var buff in addedBuffs)
        {
            //Each buff wave adjacent to the source appears .045 seconds after the last
            var waitToSpawn = .045f * CalculateDistance(buff, sourceCell);
            if (waitToSpawn > longestTime)
            {
                longestTime = waitToSpawn;
            }
            // A lazy query, so it is evaluated only when DelayedBuffSpawn walks it after its
            // delay.
            var buffsOverlappingBuff = removedBuffs.Where(b => b.X == buff.X && b.Y == buff.Y);

            //Start a coroutine to attempt to spawn a buff view after being displayed for a set amount of time
            coroutines.Add(StartCoroutine(DelayedBuffSpawn(buff, waitToSpawn, buffsOverlappingBuff)));
        }
        foreach (var coroutine in coroutines)
        {
            yield return coroutine;
        }
        yield return new WaitForSeconds(.3f);
    }

    private IEnumerator DelayedBuffSpawn(CellBuff buff, float startDelay, IEnumerable<CellBuff> buffsToRemove)
    {
        yield return new WaitForSeconds(startDelay);

        //Remove any buff views that occupy that space in favor of the new one
        foreach (var existingBuff in buffsToRemove)
        {
            DestroyBuffView(existingBuff);
        }

        // A buff also listed among the removed buffs of this round gets no view, which matches
        // DestroyBuffView leaving it alone.
        if (!BuffsClearedThisCollapse.Contains(buff))
        {
            SpawnBuff(buff);
        }
    }

    /// <summary>
    /// Empties the matched cells at once, tweens their views onto the transform cell over 0.5
    /// seconds, and destroys them after the tweens finish. It then replaces the view at the
    /// transform cell with the new symbol. The matched cells stay empty for the collapse, but the
    /// transform cell stays filled.
    /// </summary>
    private IEnumerator CombineAndTransform(IEnumerable<GridPointResult> gridPointResults, Point transformPoint, string symbolName)
    {
        var targetPosition = GetGlobalCellPosition(transformPoint.X, transformPoint.Y);
        var tweens = new List<Tweener>();
        var symbolViews = new List<CollapsingSymbol>();
        CollapsingSymbol highestPoint = null;
        double operationScore = 0;
        foreach (var result in gridPointResults)
        {
            var view = SymbolGrid[result.X, result.Y];
            symbolViews.Add(view);
            if (highestPoint == null || highestPoint.transform.position.y > view.transform.position.y)
            {
                highestPoint = view;
            }
            SymbolGrid[result.X, result.Y] = null;
            operationScore += result.CreditModifier;
            tweens.Add(HOTween.To(view.transform, .5f, new TweenParms().Prop("position", targetPosition)));
        }

        foreach (var tween in tweens)
        {
            if (!tween.isComplete)
            {
                yield return StartCoroutine(tween.WaitForCompletion());
            }
        }

        foreach (var view in symbolViews)
        {
            Destroy(view.gameObject);
        }

        //Remove symbol at transform point
        Destroy(SymbolGrid[transformPoint.X, transformPoint.Y].gameObject);
        // The old transform-cell view is destroyed and the cell set to null before the new one
        // spawns, so the cell is never left pointing at a destroyed object.
        SymbolGrid[transformPoint.X, transformPoint.Y] = null;
        //Add new symbol at transform point
        var newSymbol = SpawnSymbolAt(symbolName, transformPoint.X, transformPoint.Y);
        SymbolGrid[transformPoint.X, transformPoint.Y] = newSymbol;
    }

    /// <summary>
    /// Counts the running grow animations and polls each frame until every one has called back.
    /// Each grow animation has to call its callback exactly once, or this coroutine never finishes.
    /// The match events fire here, at the start of the match.
    /// </summary>
    private IEnumerator PlayGrowSymbolAnimation(IEnumerable<CollapsingSymbol> symbols)
    {
        TriggerMatchEvent();

        var growingAnimationsPlaying = 0;
        foreach (var symbolView in symbols)
        {
            var grower = symbolView.CreateGrowAnimation(() => growingAnimationsPlaying--, DelayDuringGrowing);
            growingAnimationsPlaying++;
            grower.Play();
        }

        while (growingAnimationsPlaying > 0)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Uses the same counting pattern as PlayGrowSymbolAnimation, but for wiggle animations, and
    /// fires no events.
    /// </summary>
    private IEnumerator PlayWigglerSymbolAnimation(IEnumerable<CollapsingSymbol> symbols)
    {
        var wigglers = 0;
        foreach (var symbolView in symbols)
        {
            var wiggler = symbolView.CreateWigglerAnimation(() => wigglers--);
            wigglers++;
            wiggler.Play();
        }

        while (wigglers > 0)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Empties each cell at once and delays each symbol's destroyed state by 0.045 seconds per cell
    /// of distance from the origin. Example: a bomb at (2,2) clears (4,3) after 0.09 seconds. Cells
    /// that are already empty are skipped.
    /// </summary>
    private IEnumerator PlayCascadingDestroyAnimation(IEnumerable<GridPointResult> gridPointResults, GridPointResult origin, double payout)
    {
        var symbolViews = new List<CollapsingSymbol>();
        var destroyCoroutines = new List<Coroutine>();
        foreach (var result in gridPointResults)
        {
            var view = SymbolGrid[result.X, result.Y];
            if (view != null)
            {
                symbolViews.Add(view);
                SymbolGrid[result.X, result.Y] = null;

                //Start a coroutine that waits for a specified amount of time and then changes the symbol to its destroyed state
                double creditModifier = result.CreditModifier;
                var distanceFromSource = .045f * CalculateDistance(result, origin);
                Coroutine coroutine = StartCoroutine(DelayedDestroyWithScore(view, creditModifier, distanceFromSource));
                destroyCoroutines.Add(coroutine);
            }
        }

        if (payout > 0)
        {
            // The payout text appears at the origin cell, not at the centre of the cleared cells.
            SpawnFlyoverText(GetGlobalCellPosition(origin.X, origin.Y), payout);
        }

        foreach (var coroutine in destroyCoroutines)
        {
            yield return coroutine;
        }
    }

    private IEnumerator DelayedDestroyWithScore(CollapsingSymbol symbolView, double score, float delaySeconds)
    {
        if (delaySeconds > 0)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        yield return StartCoroutine(symbolView.ShowDestroyedState(this.SymbolClearSeconds, true));
    }

    /// <summary>
    /// Uses the larger of the column and row gaps, so diagonal neighbours are 1 apart. Example:
    /// (1,1) to (3,2) gives max(2,1), which is 2.
    /// </summary>
    private int CalculateDistance(Point a, Point b)
    {
        var xDistance = Math.Abs(b.X - a.X);
        var yDistance = Math.Abs(b.Y - a.Y);
        return Math.Max(xDistance, yDistance);
    }

    /// <summary>
    /// Starts every destroyed-state animation at once, empties the cells straight away, and waits
    /// for them all. Cells already emptied by an overlapping operation are skipped.
    /// </summary>
    private IEnumerator PlayDestroyedSymbolAnimation(IEnumerable<Point> points, double payout)
    {
        FireEvent("clearmatch");
        var symbolViews = new List<CollapsingSymbol>();
        var destroyCoroutines = new List<Coroutine>();
        foreach (var point in points)
        {
            var view = SymbolGrid[point.X, point.Y];
            if (view != null)
            {
                symbolViews.Add(view);
                var coroutine = StartCoroutine(view.ShowDestroyedState(SymbolClearSeconds, true));
                destroyCoroutines.Add(coroutine);
                SymbolGrid[point.X, point.Y] = null;
            }
        }

        if (payout > 0)
        {
            // The payout text is centred on the bounding box of the symbols that were actually
            // cleared.
            SpawnFlyoverText(GetCenterPositionsOfSymbols(symbolViews), payout);
        }

        foreach (var coroutine in destroyCoroutines)
        {
            yield return coroutine;
        }
    }

    /// <summary>
    /// When ScorePrefab is set, spawns it at the position and tracks it so ClearCellScores can
    /// remove it. Every text mesh in the prefab gets the same text. The text comes from the
    /// injected formatter, or from whole-credit formatting when none is set.
    /// </summary>
    private GameObject SpawnFlyoverText(Vector3 position, double score)
    {
        GameObject scoreGo = null;

        if (ScorePrefab != null)
        {
            scoreGo = Instantiate(ScorePrefab);
            scoreGo.transform.parent = this.transform;
            scoreGo.transform.position = position;
            ScoreGameObjects.Add(scoreGo);

            var sprites = scoreGo.GetComponentsInChildren<tk2dTextMesh>();
            if (sprites.Length > 0)
            {
                string formattedScore = null;
                foreach (var mesh in sprites)
                {
                    if (CreditPerCellFormatter == null)
                    {
                        formattedScore = Util.CreditFormat(score, false, decimalFormat: Util.DecimalFormat.NoDecimals);
                    }
                    else
                    {
                        formattedScore = CreditPerCellFormatter(score);
                    }

                    mesh.text = formattedScore;
                }
            }
        }

        return scoreGo;
    }

    /// <summary>
    /// Works like SpawnFlyoverText, but places the popup at the symbol's current position.
    /// </summary>
    private GameObject SpawnScoreForSymbol(CollapsingSymbol symbolView, double score)
    {
        GameObject scoreGo = null;

        if (ScorePrefab != null)
        {
            scoreGo = Instantiate(ScorePrefab);
            scoreGo.transform.parent = this.transform;
            scoreGo.transform.position = symbolView.transform.position;
            ScoreGameObjects.Add(scoreGo);

            var sprites = scoreGo.GetComponentsInChildren<tk2dTextMesh>();
            if (sprites.Length > 0)
            {
                string formattedScore = null;
                foreach (var mesh in sprites)
                {
                    if (CreditPerCellFormatter == null)
                    {
                        formattedScore = Util.CreditFormat(score, false, decimalFormat: Util.DecimalFormat.NoDecimals);
                    }
                    else
                    {
                        formattedScore = CreditPerCellFormatter(score);
                    }

                    mesh.text = formattedScore;
                    
                }
            }
        }

        return scoreGo;
    }

    /// <summary>
    /// Fires a general "match" event and then a numbered one. The third operation of a round fires
    /// "match3".
    /// </summary>
    private void TriggerMatchEvent()
    {
        FireEvent("match");
        FireEvent("match" + MatchCounter);
    }

    /// <summary>
    /// Flies an instance of FlyToScalarObject to the scalar's fly position, then animates the
    /// scalar to the state for this operation. The X and Y tweens share the same duration, so
    /// waiting on the Y tween is enough.
    /// </summary>
    private IEnumerator ShowAnimationMatchToScalar(Vector3 position, int scalarState)
    {
        if (FlyToScalarObject == null)
        {
            yield break;
        }

        var scalarTarget = PayoutScalarView.GetFlyPosition();
        FireEvent("flyinglight");
        
        var go = Instantiate(FlyToScalarObject);
        // The z value is set to the target's z first because the X and Y tweens never change z.
        position.z = scalarTarget.z;
        go.transform.position = position;
        HOTween.To(go.transform, FlySeconds, new TweenParms().Prop("position", new PlugVector3X(scalarTarget.x)).Ease(FlyCurveX));
        var tween = HOTween.To(go.transform, FlySeconds, new TweenParms().Prop("position", new PlugVector3Y(scalarTarget.y)).Ease(FlyCurveY));
        
        yield return StartCoroutine(tween.WaitForCompletion());
        
        FireEvent("bottombar");
        if (PayoutScalarView != null)
        {
            PayoutScalarView.AnimateToState(scalarState);
        }
    }

    /// <summary>
    /// The symbol list is a lazy query over SymbolGrid, read again on each use. It has to be used
    /// before PlayDestroyedSymbolAnimation empties those cells. The flight to the scalar runs
    /// alongside the destruction instead of before it.
    /// </summary>
    private IEnumerator ShowStandardMatch(GridOperationResult matchResults, int scalarState)
    {
        var symbolViewsToGrow = matchResults.GridPoints.Select(p => SymbolGrid[p.X, p.Y]);
        foreach (var symbol in symbolViewsToGrow)
        {
            symbol.ShowMatchState(true);
        }
        var centerPosition = GetCenterPositionsOfSymbols(symbolViewsToGrow);

        yield return StartCoroutine(PlayGrowSymbolAnimation(symbolViewsToGrow));
        //Do animation match to scalar
        StartCoroutine(ShowAnimationMatchToScalar(centerPosition, scalarState));
        yield return StartCoroutine(PlayDestroyedSymbolAnimation(matchResults.GridPoints.ToPoints(), matchResults.Payout));
    }

    /// <summary>
    /// Grows the fuse and bomb symbols, then clears the fuses with no payout text. It then blasts
    /// the other points and the bomb outward from the bomb cell, while the flight to the scalar
    /// starts from the bomb's position.
    /// </summary>
    private IEnumerator ShowBombMatch(BombGridOperationResult matchResults, int scalarState)
    {
        var fuseSymbols = matchResults.FusePoints.Select(p => SymbolGrid[p.X, p.Y]);
        var blastedSymbols = matchResults.BlastedPoints.Select(p => SymbolGrid[p.X, p.Y]);
        var bombSymbolView = SymbolGrid[matchResults.BombPoint.X, matchResults.BombPoint.Y];
        var symbolViewsToGrow = new List<CollapsingSymbol>(fuseSymbols);
        symbolViewsToGrow.Add(bombSymbolView);
        symbolViewsToGrow.ForEach(s => s.ShowMatchState(true));
        var symbolViewsToTransform = new List<CollapsingSymbol>();
        symbolViewsToTransform.Add(bombSymbolView);

        yield return StartCoroutine(PlayGrowSymbolAnimation(symbolViewsToGrow));
        yield return StartCoroutine(PlayDestroyedSymbolAnimation(matchResults.FusePoints.ToPoints(), 0));
        
        var destroyedSymbolPoints = new List<GridPointResult>(matchResults.BlastedPoints);
        destroyedSymbolPoints.Add(matchResults.BombPoint);
        // The bomb view is read again after the fuses are cleared. This works only while the bomb
        // cell is not one of the fuse points.
        var bombView = SymbolGrid[matchResults.BombPoint.X, matchResults.BombPoint.Y];
        StartCoroutine(ShowAnimationMatchToScalar(bombView.transform.position, scalarState));
        FireEvent("Bomb");
        yield return StartCoroutine(PlayCascadingDestroyAnimation(destroyedSymbolPoints, matchResults.BombPoint, matchResults.Payout));
    }

    /// <summary>
    /// Tweens every symbol Height rows down, below the grid, and empties its cell at once. Each
    /// tween destroys its symbol when it finishes. Columns start 0.05 seconds apart, with no pause
    /// after an empty column. The method returns without waiting for the last tweens.
    /// </summary>
    public IEnumerator SlideSymbolsOffGrid()
    {
        for (var x = 0; x < Width; x++)
        {
            var hadSymbols = false;
            for (var y = 0; y < Height; y++)
            {
                var symbol = SymbolGrid[x, y];
                if (symbol != null)
                {
                    hadSymbols = true;
                    HOTween.To(symbol.transform, DropDuration,
                        new TweenParms()
                            .Prop("position", GetGlobalCellPosition(x, Height + y))
                            .Ease(ExitEase)
                             .OnComplete(OnSymbolOffBoard, symbol));
                    SymbolGrid[x, y] = null;
                }
            }
            if (hadSymbols)
            {
                yield return new WaitForSeconds(.05f);
            }
        }
    }

    private void OnSymbolOffBoard(TweenEvent evt)
    {
        // The first parameter is the symbol that SlideSymbolsOffGrid passed to OnComplete.
        var symbol = (CollapsingSymbol)evt.parms[0];
        Destroy(symbol.gameObject);
    }

    /// <summary>
    /// Returns null for an empty name, an unknown name or a missing prefab. The instance records
    /// the lowercased name and has no parent or position until the caller sets them.
    /// </summary>
    private CollapsingSymbol SpawnSymbol(string symbolName)
    {
        if (string.IsNullOrEmpty(symbolName)) { return null; }

        symbolName = symbolName.ToLower();
        var setting = Symbols.FirstOrDefault(p => p.Name.ToLower() == symbolName);
        if (setting == null || setting.Prefab == null)
        {
            return null;
        }
        var instance = Instantiate(setting.Prefab);
        instance.SymbolName = symbolName;
        return instance;
    }

    private CollapsingSymbol SpawnSymbolAt(string symbolName, int x, int y)
    {
        var symbol = SpawnSymbol(symbolName);
        if (symbol != null)
        {
            symbol.transform.parent = this.transform;
            symbol.transform.position = GetGlobalCellPosition(x, y);
        }

        return symbol;
    }

    /// <summary>
    /// Adds the view to its cell's list so DestroyBuffView can find it later by equivalence.
    /// </summary>
    private CollapsingCellBuffView SpawnBuff(CellBuff cellBuff)
    {
        var view = SpawnBuffAt(cellBuff.Config.Name, cellBuff.X, cellBuff.Y);
        view.CellBuff = cellBuff;
        BuffGrid[cellBuff.X, cellBuff.Y].Add(view);

        return view;
    }

    private CollapsingCellBuffView SpawnBuffAt(string buffName, int x, int y)
    {
        buffName = buffName.ToLower();
        var setting = Buffs.FirstOrDefault(p => p.Name.ToLower() == buffName);
        if (setting == null || setting.Prefab == null)
        {
            Debug.LogError("Failed to find buff view for buff " + buffName + " in CollapsingGridView.Buffs");
            return null;
        }
        var instance = Instantiate(setting.Prefab);
        instance.BuffName = buffName;
        instance.transform.parent = this.transform;
        instance.transform.position = GetGlobalCellPosition(x, y);
        return instance;
    }

    /// <summary>
    /// Removes the first view in the cell whose buff is equivalent to the given one. A missing view
    /// is reported only when the buff was not cleared in the current round.
    /// </summary>
    private void DestroyBuffView(CellBuff buff)
    {
        var view = BuffGrid[buff.X, buff.Y].FirstOrDefault(v => v.CellBuff.AreEquivalent(buff));
        if (view == null)
        {
            //It's possible for a buff view to not exist if it was destroyed by being on the same spot as a spin buff
            //that occured on the previous spin. In this case, since the buff was immediately destroyed I know I can ignore it.
            if (!BuffsClearedThisCollapse.Contains(buff))
            {
                Debug.LogError("Failed to find a buff view for expired buff named: " + buff.Config.Name);
            }
        }
        else
        {
            BuffGrid[buff.X, buff.Y].Remove(view);
            Destroy(view.gameObject);
        }
    }

    /// <summary>
    /// The start flag defaults to true. ShowResult passes false to mark the end of "win".
    /// </summary>
    private void FireEvent(string eventName, bool start = true)
    {
        if (NotifyEvent != null)
        {
            NotifyEvent(eventName, start);
        }
    }

    /// <summary>
    /// Returns the centre of the cell, with x increasing to the right and y increasing downward.
    /// Example: a top-left corner of (-3, 2.5) with 1 by 1 cells maps (0,0) to (-2.5, 2). Negative
    /// rows lie above the grid, and rows at Height or more lie below it.
    /// </summary>
    private Vector3 GetGlobalCellPosition(int x, int y)
    {
        return new Vector3(GridTopLeft.x + (x * CellWidth) + (CellWidth / 2),
            GridTopLeft.y - (y * CellHeight) - (CellHeight / 2),
            this.transform.position.z);
    }

    private void IterateGrid(Action<int, int> callback)
    {
        Iterate2D(Width, Height, callback);
    }

    /// <summary>
    /// Walks the grid row by row, with the row in the outer loop.
    /// </summary>
    private static void Iterate2D(int xTotal, int yTotal, Action<int, int> callback)
    {
        for (int y = 0; y < yTotal; y++)
        {
            for (int x = 0; x < xTotal; x++)
            {
                callback(x, y);
            }
        }
    }
}
