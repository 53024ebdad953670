/*
 * Runs one vertical slot reel: a ring of pooled symbol views, VisibleSymbolHeight rows plus
 * BUFFER_SYMBOL_COUNT hidden views above and below, scrolls through the ReelSymbols strip and
 * recycles each view to the far end when it leaves the extended area. Init sizes the views from
 * Box and builds the ring, Spin sets a velocity, and Update moves every view each frame. Whenever
 * a view wraps, Update asks GetNextSymbol, or OverrideSuperSymbol for teased super-symbol pieces,
 * for a new entry, and that also steps CurrentIndex. StopAt records StopIndex and jumps
 * CurrentIndex one ring length past it, so Update lands the reel when CurrentIndex reaches
 * StopIndex, then snaps the rows and raises OnReelStopped. At rest the reel can follow an
 * AnimationCurve, shift whole rows with HOTween tweens, or shake, and SuperStack swaps made in the
 * shared strip entries last until ResetReel restores them.
 */
using Engine;
using Holoville.HOTween;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Holoville.HOTween.Core;

/// <summary>
/// Positive VelocityY moves views down the screen (y decreases) and walks CurrentIndex backward
/// through the strip; negative VelocityY does the opposite.
/// </summary>
public class SimpleReelView : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Only its size is read: y is the visible reel height and x the symbol width, and the height
    /// is split evenly across VisibleSymbolHeight rows in Init.
    /// </summary>
    public BoxCollider Box;
    public Transform SymbolHolder;
    public SimpleSymbol SymbolViewPrefab;
    /// <summary>
    /// Distance per frame at 50 frames per second, since Update multiplies it by Time.deltaTime *
    /// 50; zero means the reel is at rest.
    /// </summary>
    public float VelocityY;

    /// <summary>
    /// Raised synchronously from this class: OnReelStopped when StopAt or Update lands the reel,
    /// OnReelReset from ResetReel, and OnReelSpin once per movement slice with that slice's
    /// distance.
    /// </summary>
    public Action<SimpleReelView> OnReelStopped { get; set; }
    public Action<SimpleReelView> OnReelReset { get; set; }
    public Action<SimpleReelView, float> OnReelSpin { get; set; }

    /// <summary>
    /// OnCreateSymbolStrip receives the view ring once it is built; OnSymbolRotation fires whenever
    /// a view gets a new entry in SetPosition or on a wrap in Update.
    /// </summary>
    public Action<List<SimpleSymbol>> OnCreateSymbolStrip { get; set; }
    public Action<SimpleReelView, SimpleSymbol> OnSymbolRotation { get; set; }
    public Action<SimpleMachineView, SimpleReelView, SimpleSymbol> OnFeatureSymbolRotation { get; set; }

    /// <summary>
    /// GetNextSymbol hands out queued entries before any strip lookup and without moving
    /// CurrentIndex, and Update will not stop while any remain.
    /// </summary>
    public Queue<WeightedSymbol> StopQueue { get; protected set; }

    private List<WeightedSymbol> _ReelSymbols;
    /// <summary>
    /// When SlotConfig.HiddenReels is set, the getter ignores the stored list and returns this
    /// reel's column of SlotConfig.Layout, so every index lookup follows the layout instead.
    /// </summary>
    public List<WeightedSymbol> ReelSymbols
    {
        get
        {
            if (SlotConfig.HiddenReels)
            {
                return SlotConfig.Layout[ReelIndex];
            }
            else
            {
                return _ReelSymbols;
            }
        }
        protected set
        {
            _ReelSymbols = value;
        }
    }

    /// <summary>
    /// Handed to each view as ArtSet in CreateSymbolStrip, so it has to be assigned before Init.
    /// </summary>
    public tk2dSpriteCollectionData SymbolArtSet
    {
        get;
        set;
    }
    
    /// <summary>
    /// -1 until SetPosition or Spin assigns it; OverrideSuperSymbol only searches teased pieces
    /// while it is set.
    /// </summary>
    public int StartIndex { get; protected set; }
    /// <summary>
    /// Strip index shown at visible row 0 when the reel rests; while spinning it moves one step per
    /// wrapped view and can be jumped by JumpToStopTargetIndex.
    /// </summary>
    public int CurrentIndex { get; protected set; }
    /// <summary>
    /// -1 while no stop is requested; StopAt sets it and Update clears it when the reel lands.
    /// </summary>
    public int StopIndex { get; protected set; }
    public int MustPassIndex { get; protected set; } // If set to something other than -1, the reel will not stop until a superSymbol piece at this index is returned
    public int ReelIndex { get; protected set; }

    public List<SymbolCounterVFX> SymbolCounterGOs { get; set; }
    public SymbolCounterVFX SymbolCounter;
    public bool StopImmediately = false;
    public int VisibleSymbolHeight { get; protected set; }

    /// <summary>
    /// Every index and position formula offsets by this count; Init raises it to 2 when
    /// SlotConfig.SuperSymbols is not null.
    /// </summary>
    protected int BUFFER_SYMBOL_COUNT = 1; // MUST be minimum 1
    /// <summary>
    /// Each strip entry whose Symbol GetNextSymbol overwrote, paired with its old Symbol, for
    /// ResetReel.
    /// </summary>
    protected List<SymbolSwapData> SymbolSwaps { get; set; }
    /// <summary>
    /// Holds VisibleSymbolHeight + 2 * BUFFER_SYMBOL_COUNT views in creation order; on-screen order
    /// comes from each view's VisibleIndex, not from list position.
    /// </summary>
    protected List<SimpleSymbol> SymbolViews;
    protected float SymbolWidth;
    protected float SymbolHeight;
    protected float HalfSymbolHeight;
    protected float ReelHeight;
    /// <summary>
    /// Visible rows plus both buffer bands, e.g. 3 rows of height 1 with one buffer gives 5;
    /// GetVisibleIndexFromPosition measures from its top edge.
    /// </summary>
    protected float ExtendedReelHeight;

    /// <summary>
    /// Copied into VelocityY at the end of every moving Update, so ScaleSpeed and the
    /// ScaleSpeedSmooth tween change speed between frames rather than mid-frame.
    /// </summary>
    protected float NextVelocity = 0;
    /// <summary>
    /// Copied from config; only the value 2 changes behavior, in JumpToStopTargetIndex.
    /// </summary>
    protected int ModAlignSwaps;

    /// <summary>
    /// Integer half of the visible height: 3 rows give 1, 4 rows give 2.
    /// </summary>
    protected int CenterSymbolIndex;
    /// <summary>
    /// Non-null only while a curve armed by FollowCurve is running; Update plays it only while
    /// VelocityY is zero.
    /// </summary>
    protected AnimationCurve FollowingCurve;
    protected float ElapsedCurveTime;
    protected float CurveStopTime;
    protected Action OnCurveCompleteCallback;
    protected int SymbolSortOrderOverride;

    /// <summary>
    /// Spin passed to Spin; GetNextSymbol reads its result to choose what SuperStack entries
    /// display.
    /// </summary>
    protected Spin LastSpin;
    protected SlotConfig SlotConfig;
    #endregion

    #region Unity Methods

    /// <summary>
    /// Start runs before this object's first Update, so the queue and counter list exist once
    /// frames begin; Update's stop check and the counter methods read them.
    /// </summary>
    protected void Start()
    {
        StopQueue = new Queue<WeightedSymbol>();
        SymbolCounterGOs = new List<SymbolCounterVFX>();
    }

    /// <summary>
    /// ResetReel assigns through SymbolParent inside a foreach over these structs, which compiles
    /// only because WeightedSymbol is a reference type, so this pair points at the live strip entry
    /// and restores it in place.
    /// </summary>
    protected struct SymbolSwapData
    {
        public WeightedSymbol SymbolParent;
        public Symbol OriginalSymbol;

        public SymbolSwapData(WeightedSymbol parent, Symbol originalSymbol)
        {
            SymbolParent = parent;
            OriginalSymbol = originalSymbol;
        }
    }

    /// <summary>
    /// Must run before the other methods: it fixes row geometry from Box, picks the buffer count
    /// and builds the view ring that every later call indexes by VisibleIndex. Missing references
    /// are logged but do not stop the method.
    /// </summary>
    public virtual void Init(List<WeightedSymbol> reelSymbols, int visibleSymbolHeight, int reelIndex, SlotConfig config, int symbolSortOrderOverride)
    {
        if (Box == null)
        {
            Debug.LogError("Bounds not set for Machine Reel");
        }
        if (SymbolViewPrefab == null)
        {
            Debug.LogError("SymbolView Prefab not set for Machine Reel");
        }
        if (SymbolHolder == null)
        {
            Debug.LogError("SymbolHolder not set for Machine Reel");
        }

        ReelSymbols = reelSymbols;
        ReelIndex = reelIndex;
        StartIndex = -1;
        MustPassIndex = -1;
        VisibleSymbolHeight = visibleSymbolHeight;

        CenterSymbolIndex = VisibleSymbolHeight / 2;

        ModAlignSwaps = config.ModulusAlignedSwaps;

        SymbolSortOrderOverride = symbolSortOrderOverride;

        // Calculate the amount of display height we need, add room for extra buffer symbols we slide behind the mask to hide appearance and disappearance of new symbols
        Vector3 size = Box.size;
        ReelHeight = size.y;
        SymbolWidth = size.x;
        // E.g. a box 3 high with 3 visible rows gives SymbolHeight 1 and HalfSymbolHeight 0.5.
        SymbolHeight = ReelHeight / (float)visibleSymbolHeight;
        HalfSymbolHeight = SymbolHeight / 2;
        SlotConfig = config;
        // Super symbols span several rows, so two hidden rows are kept on each side; this has to
        // happen before ExtendedReelHeight and CreateSymbolStrip use the count.
        if (SlotConfig.SuperSymbols != null)
        {
            BUFFER_SYMBOL_COUNT = 2;
        }

        ExtendedReelHeight = ((float)visibleSymbolHeight + (2 * BUFFER_SYMBOL_COUNT)) * SymbolHeight;

        SymbolSwaps = new List<SymbolSwapData>();
        // CreateSymbolStrip reads SymbolWidth, SymbolHeight and BUFFER_SYMBOL_COUNT, so it runs
        // last.
        CreateSymbolStrip();
    }

    /// <summary>
    /// Lays the ring out at rest with topReelIndex at row 0: view i gets strip entry topReelIndex -
    /// BUFFER_SYMBOL_COUNT + i and VisibleIndex i - BUFFER_SYMBOL_COUNT. With top 0, one buffer, 3
    /// rows and a 20-entry strip, rows -1 to 3 show entries 19, 0, 1, 2, 3.
    /// </summary>
    public virtual void SetPosition(int topReelIndex)
    {
        CurrentIndex = topReelIndex;
        StartIndex = CurrentIndex;

        // The first symbol needs to start one symbol buffer above the first reel
        int startingSymbolIndex = topReelIndex - BUFFER_SYMBOL_COUNT;

        for (int i = 0; i < SymbolViews.Count; i++)
        {
            int visibleIndex = i - BUFFER_SYMBOL_COUNT;
            SimpleSymbol symbol = SymbolViews[i];

            // GetSymbolSafely wraps, so buffer rows at either end draw from the other end of the
            // strip.
            symbol.WeightedSymbol = GetSymbolSafely(startingSymbolIndex + i);
            symbol.VisibleIndex = visibleIndex;

            Vector3 localPos = symbol.transform.localPosition;
            localPos.x = 0;
            localPos.y = GetVisibleStopPosition(visibleIndex);
            localPos.z = 0;
            symbol.transform.localPosition = localPos;

            if (OnSymbolRotation != null)
            {
                OnSymbolRotation(this, symbol);
            }
        }
    }

    /// <summary>
    /// Puts back every Symbol that GetNextSymbol replaced on a SuperStack entry, so the next spin
    /// reads the strip's own entries; views already showing a swapped symbol are not redrawn here.
    /// </summary>
    public void ResetReel()
    {
        foreach (SymbolSwapData swap in SymbolSwaps)
        {
            swap.SymbolParent.Symbol = swap.OriginalSymbol;
        }
        SymbolSwaps.Clear();

        if (OnReelReset != null)
        {
            OnReelReset(this);
        }
    }

    /// <summary>
    /// Entries that compare equal to null, such as counters Unity has already destroyed, are
    /// skipped; the list is cleared either way.
    /// </summary>
    public void DestroySymbolCounters()
    {
        if (SymbolCounterGOs != null)
        {
            foreach (SymbolCounterVFX counter in SymbolCounterGOs)
            {
                if (counter != null)
                {
                    GameObject.Destroy(counter.gameObject);
                }
            }
            SymbolCounterGOs.Clear();
        }
    }

    /// <summary>
    /// Places a counter showing count on each visible row, 0 to VisibleSymbolHeight - 1, whose
    /// symbol name matches any of scatterSymbols; buffer rows are never checked. Old counters are
    /// removed first, and nothing spawns while the SymbolCounter prefab is unset.
    /// </summary>
    public void SpawnSymbolCounters(int count, List<Symbol> scatterSymbols)
    {
        DestroySymbolCounters();

        List<SimpleSymbol> symbolViews = GetSymbolViews();
        for (int visibleIndex = 0; visibleIndex < VisibleSymbolHeight; visibleIndex++)
        {

            SimpleSymbol symbolView = symbolViews.FirstOrDefault(s => s.VisibleIndex == visibleIndex);
            if (symbolView != null)
            {
                if (scatterSymbols.FirstOrDefault(s => s.Name == symbolView.Symbol.Name) != null)
                {
                    if (SymbolCounter != null)
                    {
                        // The counter becomes a sibling of the view at the view's current
                        // position, so it does not follow the view when the reel moves; Spin
                        // removes counters anyway.
                        GameObject counterGO = Util.InstantiateOnParent(SymbolCounter.gameObject, symbolView.transform.parent);
                        counterGO.transform.localPosition = symbolView.transform.localPosition;
                        SymbolCounterVFX counterVFX = counterGO.GetComponent<SymbolCounterVFX>();
                        counterVFX.SetCounterValue(count);

                        SymbolCounterGOs.Add(counterVFX);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts a free spin: clears any stop target, records CurrentIndex as the start that
    /// OverrideSuperSymbol's tease search measures from, and sets both velocities so the end of
    /// Update keeps this speed. The sign of magnitude picks the direction.
    /// </summary>
    public void Spin(float magnitude, Spin spin = null)
    {
        LastSpin = spin;
        StopIndex = -1;
        StartIndex = CurrentIndex;
        VelocityY = magnitude;
        NextVelocity = magnitude;

        DestroySymbolCounters();
    }

    public bool IsSpinning
    {
        get
        {
            return VelocityY != 0;
        }
    }

    /// <summary>
    /// At rest the reel snaps straight to topIndex and reports stopped at once. While spinning it
    /// only records the target and Update lands it later. topIndex is wrapped, so -1 on a 20-entry
    /// strip means 19.
    /// </summary>
    public void StopAt(int topIndex)
    {
        if (!IsSpinning)
        {
            ResetSymbolPositions();
            SetPosition(topIndex);

            if (OnReelStopped != null)
            {
                OnReelStopped(this);
            }
        }
        else
        {
            StopIndex = WrapIndexSafely(topIndex);

            // With a must-pass piece pending, the jump waits until Update sees CurrentIndex reach
            // MustPassIndex, so the teased piece still rolls through.
            if(MustPassIndex == -1)
            {
                JumpToStopTargetIndex();
            }
        }
    }

    /// <summary>
    /// Places CurrentIndex one ring length beyond StopIndex against the travel direction. Direction
    /// 1, one buffer, 3 rows, StopIndex 10 on 20 entries gives 1 + 10 + 4 = 15; each wrapped view
    /// steps CurrentIndex down by one, so after five wraps, one per view, it equals 10 and every
    /// view holds an entry loaded for the stop.
    /// </summary>
    protected void JumpToStopTargetIndex()
    {
        // Calculate the new CurrentIndex so when the reel finally stops,
        // it will be at a perfect alignment

        int direction = GetDirection();

        // This jumps the current index to be lined up modulus 2 with the stop index
        int newCurrentIndex = WrapIndexSafely((direction * BUFFER_SYMBOL_COUNT) + StopIndex + (direction * (VisibleSymbolHeight + BUFFER_SYMBOL_COUNT)));
        // With ModAlignSwaps 2 the target keeps the parity of the current index: current 4 and
        // target 15 differ, so the target becomes 16 and one more wrap is needed.
        if (ModAlignSwaps == 2 && CurrentIndex % ModAlignSwaps != newCurrentIndex % ModAlignSwaps)
        {
            newCurrentIndex += direction;
        }

        CurrentIndex = newCurrentIndex;
    }

    /// <summary>
    /// The new speed takes effect at the end of the next moving Update. With directSetting, percent
    /// is the velocity itself; otherwise it scales VelocityY, e.g. 0.5 halves it. A result of 0
    /// halts movement without the stop check or OnReelStopped.
    /// </summary>
    public void ScaleSpeed(float percent, bool directSetting = false)
    {
        if (directSetting)
        {
            NextVelocity = percent;
        }
        else
        {
            NextVelocity = VelocityY * percent;

        }
    }

    /// <summary>
    /// Tweens NextVelocity, addressed by name, toward VelocityY * percent over time seconds; the
    /// target is fixed from the velocity at call time, and each Update copies the tweened value
    /// into VelocityY.
    /// </summary>
    public void ScaleSpeedSmooth(float percent, float time)
    {
        HOTween.To(this, time, new TweenParms().
            Prop("NextVelocity", VelocityY * percent).Ease(EaseType.EaseInOutCirc));
    }

    /// <summary>
    /// Applies to every view in the ring, buffer rows included, as does SetSymbolTint below.
    /// </summary>
    public void SetSymbolImageSuffix(string suffix = "")
    {

        foreach (SimpleSymbol symbolView in SymbolViews)
        {
            symbolView.SetSpriteSuffix(suffix);
        }
    }

    public void SetSymbolTint(Color color)
    {
        foreach (SimpleSymbol symbolView in SymbolViews)
        {
            symbolView.SetTint(color);
        }
    }

    /// <summary>
    /// Frames at rest only advance a running curve. Moving frames shift every view by VelocityY *
    /// Time.deltaTime * 50, recycle views that leave the extended area, and test the must-pass and
    /// stop conditions after each slice.
    /// </summary>
    protected virtual void Update()
    {
        if (VelocityY == 0)
        {
            if (FollowingCurve != null)
            {
                UpdateCurve();
            }

            return;
        }

        int positionMoveTimes = 1;
        // E.g. VelocityY 0.5 at 60 frames per second moves 0.5 * (1/60) * 50, about 0.42 units.
        float moveMagnitude = VelocityY * Time.deltaTime * 50;
        if (StopIndex != -1 && moveMagnitude > HalfSymbolHeight)
        {
            // If we're going to stop and we're moving really fast, divide the position move into slices so we don't skip the part of the symbol where it can stop
            positionMoveTimes = Math.Max(1, Mathf.CeilToInt(moveMagnitude / HalfSymbolHeight));
            // Only while a stop is pending: a magnitude of 1.2 with HalfSymbolHeight 0.5 gives
            // ceil(2.4) = 3 slices of 0.4 each.
            moveMagnitude /= positionMoveTimes;
        }

        for (int moveCount = 0; moveCount < positionMoveTimes; moveCount++)
        {
            if (OnReelSpin != null)
            {
                OnReelSpin(this, moveMagnitude);
            }

            foreach (SimpleSymbol symbol in SymbolViews)
            {
                Vector3 localPos = symbol.transform.localPosition;
                localPos.y -= moveMagnitude;

                int newVisibleIndex = GetVisibleIndexFromPosition(localPos.y);
                // A view that passed below the bottom buffer moves up by the whole ring height and
                // takes the next entry; with 5 views of height 1, y -2.6 becomes 2.4.
                if (newVisibleIndex >= VisibleSymbolHeight + BUFFER_SYMBOL_COUNT)
                {
                    localPos.y += SymbolViews.Count * SymbolHeight;
                    newVisibleIndex = GetVisibleIndexFromPosition(localPos.y);

                    // A teased super-symbol piece takes the slot instead of the strip entry;
                    // OverrideSuperSymbol advances CurrentIndex itself when it matches.
                    if (!OverrideSuperSymbol(symbol))
                    {
                        symbol.WeightedSymbol = GetNextSymbol();
                    }

                    if (OnSymbolRotation != null)
                    {
                        OnSymbolRotation(this, symbol);
                    }
                }
                else if (newVisibleIndex < -BUFFER_SYMBOL_COUNT)
                {
                    // Mirror case for upward travel. The int cast truncates toward zero, so this
                    // fires only once the view sits a full row beyond the top edge of the extended
                    // area.
                    localPos.y -= SymbolViews.Count * SymbolHeight;
                    newVisibleIndex = GetVisibleIndexFromPosition(localPos.y);

                    if (!OverrideSuperSymbol(symbol))
                    {
                        symbol.WeightedSymbol = GetNextSymbol();
                    }

                    if (OnSymbolRotation != null)
                    {
                        OnSymbolRotation(this, symbol);
                    }
                }

                symbol.transform.localPosition = localPos;
                // Refreshed on every slice because the stop check and GetSymbolAtIndex find views
                // by VisibleIndex.
                symbol.VisibleIndex = newVisibleIndex;
            }

            // A pending must-pass index holds off the stop: when CurrentIndex reaches it, any stop
            // request is re-armed by jumping to the stop target, and the marker is cleared.
            if (MustPassIndex != -1)
            {
                if (CurrentIndex == MustPassIndex)
                {
                    if (StopIndex != -1)
                    {
                        JumpToStopTargetIndex();
                    }
                    MustPassIndex = -1;
                }
            }
            else if (StopIndex != -1 && CurrentIndex == StopIndex)
            {
                // Check if the stop position has passed the stop line
                float topSymbolStopPosition = GetVisibleStopPosition(0);

                // Row 0 must hold a view that has reached or moved below its resting y.
                SimpleSymbol topSymbol = SymbolViews.FirstOrDefault(s => s.VisibleIndex == 0 && s.transform.localPosition.y <= topSymbolStopPosition);

                // Every queued stop entry has to be dealt before the reel may land.
                if (topSymbol != null && StopQueue.Count == 0)
                {
                    VelocityY = 0;
                    NextVelocity = 0;
                    StopIndex = -1;

                    // Views are first snapped to rows by their current VisibleIndex, then
                    // SetPosition reloads every view from CurrentIndex so the shown symbols match
                    // the strip exactly.
                    ResetSymbolPositions();

                    SetPosition(CurrentIndex);

                    if (OnReelStopped != null)
                    {
                        OnReelStopped(this);
                    }
                    // If the reel has stopped, break out of the for loop, this will also break our ability to multi-move if we're going really fast...
                    break;
                }
            }
        }

        // We need to set the velocity back to the direct setting value if we've sped up
        if (VelocityY != NextVelocity)
        {
            // Landing set NextVelocity to 0 as well, so this keeps the reel at rest.
            VelocityY = NextVelocity;
        }
    }

    #endregion 

    #region Different Symbol Handling

    /// <summary>
    /// Decides whether the view being recycled shows a piece of a super symbol from the user's
    /// active SuperSymbolVisualBuff entries instead of the next strip entry. nextCurrentIndex is
    /// the index GetNextSymbol would step to. With a stop known and no must-pass pending it tests a
    /// window relative to StopIndex; otherwise, once spinning from a start, it walks each buff's
    /// TeaseOffsets back from StartIndex. On a match it advances the strip, tags the view and
    /// returns true.
    /// </summary>
    public bool OverrideSuperSymbol(SimpleSymbol symbolView)
    {
        // Any piece tag from the view's earlier use is dropped first, so a recycled view never
        // keeps it.
        symbolView.RemoveSymbolComponentsOfType<SuperSymbolComponent>();

        SuperSymbolVisualBuff teasingBuff = null;
        int nextCurrentIndex = CurrentIndex - GetDirection();
        int symbolStartIndex = -1;

        if (StopIndex != -1 && MustPassIndex == -1)
        {
            // Find the output design for this reel at this position
            int unwrappedNextCurrentIndex = nextCurrentIndex < StopIndex ? nextCurrentIndex + ReelSymbols.Count : nextCurrentIndex;
            teasingBuff = UserManager.Instance.User.BuffManager.ActiveBuffs.Find(b =>
            {
                if (!(b is SuperSymbolVisualBuff))
                {
                    return false;
                }
                SuperSymbolVisualBuff ssb = b as SuperSymbolVisualBuff;

                // The window spans StopIndex + BUFFER_SYMBOL_COUNT + Y up to that plus Size,
                // exclusive; StopIndex 10, one buffer, Y 0 and Size 2 give indices 11 and 12. The
                // buff must also pass X <= ReelIndex < X + Size and not be a teased miss.
                int buffStartIndex = StopIndex + BUFFER_SYMBOL_COUNT + ssb.Y;
                // Written for each buff tested; Find stops at the first match, so after a match
                // this holds that buff's start.
                symbolStartIndex = buffStartIndex;
                int buffEndIndex = StopIndex + BUFFER_SYMBOL_COUNT + ssb.Y + ssb.Size;

                return (!ssb.IsTeasedMiss && ssb.X <= ReelIndex && ssb.X + ssb.Size > ReelIndex && buffStartIndex <= unwrappedNextCurrentIndex && buffEndIndex > unwrappedNextCurrentIndex);
            }) as SuperSymbolVisualBuff;
        }
        else if (StartIndex != -1)
        {
            // We're spinning and don't know where we're going to stop, check our teased misses too and assume we need to pass a piece of them
            teasingBuff = UserManager.Instance.User.BuffManager.ActiveBuffs.Find(b =>
            {
                if (!(b is SuperSymbolVisualBuff))
                {
                    return false;
                }
                SuperSymbolVisualBuff ssb = b as SuperSymbolVisualBuff;

                // Initialize at one position behind the start
                int buffStartIndex = StartIndex - ssb.Size;

                // Each gap moves the window further back by gap + Size: StartIndex 10, Size 2 and
                // offsets {3} give 8, then Wrap(8 - 5) = 3, drawn over indices 4 and 5.
                foreach (int gapSize in ssb.TeaseOffsets)
                {
                    buffStartIndex = WrapIndexSafely(buffStartIndex - (gapSize + ssb.Size));
                    int unwrappedNextCurrentIndex = nextCurrentIndex < buffStartIndex ? nextCurrentIndex + ReelSymbols.Count : nextCurrentIndex;
                    int symbolDrawIndex = buffStartIndex + BUFFER_SYMBOL_COUNT;
                    symbolStartIndex = symbolDrawIndex;
                    int buffDrawEndIndex = buffStartIndex + BUFFER_SYMBOL_COUNT + ssb.Size;

                    if (ssb.X <= ReelIndex && ssb.X + ssb.Size > ReelIndex && symbolDrawIndex <= unwrappedNextCurrentIndex && buffDrawEndIndex > unwrappedNextCurrentIndex)
                    {
                        // The predicate itself records the drawn start as MustPassIndex, so Update
                        // holds back any stop request until CurrentIndex reaches it.
                        MustPassIndex = WrapIndexSafely(symbolDrawIndex);
                        return true;
                    }
                }

                return false;
            }) as SuperSymbolVisualBuff;
        }

        if (teasingBuff != null)
        {
            // The strip still advances, or a StopQueue entry is used up, so CurrentIndex stays in
            // step with the rows that wrapped; the returned entry is dropped.
            GetNextSymbol();
            int unwrappedNextCurrentIndex = CurrentIndex < symbolStartIndex ? CurrentIndex + ReelSymbols.Count : CurrentIndex;
            // We only need the symbol for superSymbols, not the reel pieces or the spacing pieces, just set a weighted symbol with our name.
            WeightedSymbol weightedSuperSymbol = new WeightedSymbol();
            weightedSuperSymbol.Symbol = teasingBuff.SuperSymbol;
            // The piece value is how far CurrentIndex, lifted across the wrap as above, sits past
            // the window start; the other value is ReelIndex - X.
            symbolView.AddSymbolComponent(new SuperSymbolComponent(teasingBuff, ReelIndex - teasingBuff.X, unwrappedNextCurrentIndex - symbolStartIndex));
            symbolView.WeightedSymbol = weightedSuperSymbol;
            return true;
        }

        return false;
    }

    #endregion

    #region Curve Updates

    /// <summary>
    /// Offsets each view from its resting row by SymbolHeight times the curve value, e.g. 0.25 at
    /// height 1 puts row 0 at 0.75 instead of 1. Time advances by Time.fixedDeltaTime per call; at
    /// CurveStopTime the views snap back, the curve is cleared and the callback runs once.
    /// </summary>
    protected virtual void UpdateCurve()
    {
        ElapsedCurveTime += Time.fixedDeltaTime;

        if (ElapsedCurveTime >= CurveStopTime)
        {
            ResetSymbolPositions();
            FollowingCurve = null;

            if (OnCurveCompleteCallback != null)
            {
                OnCurveCompleteCallback();
                OnCurveCompleteCallback = null;
            }

            return;
        }

        float yOffsetPercent = FollowingCurve.Evaluate(ElapsedCurveTime);

        foreach (SimpleSymbol symbol in SymbolViews)
        {
            float symbolPosition = GetVisibleStopPosition(symbol.VisibleIndex);
            symbolPosition -= SymbolHeight * yOffsetPercent;

            Vector3 localPos = symbol.transform.localPosition;
            localPos.y = symbolPosition;

            symbol.transform.localPosition = localPos;
        }
    }

    /// <summary>
    /// Snaps each view's y to the resting row of its current VisibleIndex, leaving x, z and the
    /// symbols as they are.
    /// </summary>
    protected virtual void ResetSymbolPositions()
    {
        foreach (SimpleSymbol symbol in SymbolViews)
        {
            Vector3 localPos = symbol.transform.localPosition;
            localPos.y = GetVisibleStopPosition(symbol.VisibleIndex);
            symbol.transform.localPosition = localPos;
        }
    }
    #endregion Curve Updates

    #region Weighted Symbols
    /// <summary>
    /// Returns the entry for a view re-entering the ring during a spin. Queued stop entries come
    /// first and leave CurrentIndex alone. Otherwise CurrentIndex steps against the direction and
    /// the entry comes from the edge the view re-enters: on 20 entries, direction 1 from index 0
    /// gives CurrentIndex 19 and, with one buffer, entry 18 for the top buffer row.
    /// </summary>
    protected WeightedSymbol GetNextSymbol()
    {
        if (StopQueue.Count > 0)
        {
            return StopQueue.Dequeue();
        }

        int direction = GetDirection();
        CurrentIndex = WrapIndexSafely(CurrentIndex - direction);

        WeightedSymbol weightedSymbol;

        if (direction > 0)
        {
            weightedSymbol = GetSymbolSafely(CurrentIndex - BUFFER_SYMBOL_COUNT);
        }
        else if (direction < 0)
        {
            weightedSymbol = GetSymbolSafely(CurrentIndex + (VisibleSymbolHeight) + BUFFER_SYMBOL_COUNT);
        }
        else
        {
            weightedSymbol = GetSymbolSafely(CurrentIndex);
        }

        // The replacement is written into the shared strip entry and logged in SymbolSwaps; once
        // replaced the entry no longer has this name, so it is swapped only once until ResetReel.
        if (weightedSymbol.Symbol.Name == "SuperStack")
        {
			// This will usually come up null because it's hard to predict what superstack will be hit as it's basing it off the weights
			// It's just an aesthetic choice, we don't HAVE to show the superstack before it lands, we can just display a different symbol but the overall win WILL be accurate

			// We'll need to pass in a spin from when it's determined what the result will be, that would make this tons easier.
			if (LastSpin == null)
			{
				// Show base symbol because we don't know what the result is
				SymbolSwaps.Add(new SymbolSwapData(weightedSymbol, weightedSymbol.Symbol));
				// Replace it with whatever the first element of base game is
				weightedSymbol.Symbol = SlotConfig.MechanicWeights[0][0].Symbol;
			}
			else
			{
				// Takes the symbol of the first SuperStackDisplayMechanic in the spin result's
				// display mechanics.
				SuperStackDisplayMechanic superStack = LastSpin.Result.DisplayMechanics.Find(s => { return s is SuperStackDisplayMechanic; }) as SuperStackDisplayMechanic;
				if (superStack == null)
				{
					// Spin doesn't have the weight associated with it, use placeholder.
					SymbolSwaps.Add(new SymbolSwapData(weightedSymbol, weightedSymbol.Symbol));
					// Replace it with whatever the first element of base game is
					weightedSymbol.Symbol = SlotConfig.MechanicWeights[0][0].Symbol;
				}
				else
				{
					// Spin has our expected fallback mechanic, show that
					SymbolSwaps.Add(new SymbolSwapData(weightedSymbol, weightedSymbol.Symbol));
					weightedSymbol.Symbol = superStack.Symbol;
				}
			}
        }

        return weightedSymbol;
    }

    /// <summary>
    /// Maps an index onto 0 to Count - 1: on 20 entries, -3 becomes 17 and 45 becomes 5. Negative
    /// values are raised by whole lengths first because the C# % operator keeps the dividend's
    /// sign.
    /// </summary>
    protected int WrapIndexSafely(int index)
    {
		while (index < 0 && ReelSymbols.Count > 0)
		{ 
			index += ReelSymbols.Count; 
		}
        //after adding the reel count, the index should be positive still.. 
        if (index >= ReelSymbols.Count)
        {
            index = index % ReelSymbols.Count;
        }

        return index;
    }

    /// <summary>
    /// Every strip read goes through here, so callers may pass indices beyond either end.
    /// </summary>
    protected WeightedSymbol GetSymbolSafely(int index)
    {
        return ReelSymbols[WrapIndexSafely(index)];
    }
    #endregion

    /// <summary>
    /// Instantiates VisibleSymbolHeight + 2 * BUFFER_SYMBOL_COUNT views under SymbolHolder, each
    /// sized to one row, and links them into a circular list; positions and symbols are left for
    /// SetPosition.
    /// </summary>
    protected virtual void CreateSymbolStrip()
    {
        SymbolViews = new List<SimpleSymbol>();

        int totalViewsNeeded = VisibleSymbolHeight + (2 * BUFFER_SYMBOL_COUNT);
        for (int i = 0; i < totalViewsNeeded; i++)
        {
            SimpleSymbol symbolView = GameObject.Instantiate(SymbolViewPrefab);
            symbolView.ReelIndex = ReelIndex;
            symbolView.ArtSet = SymbolArtSet;
            symbolView.transform.parent = SymbolHolder;
            symbolView.transform.localScale = Vector3.one;
            symbolView.SymbolWidth = SymbolWidth;
            symbolView.SymbolHeight = SymbolHeight;
            // Subclasses may substitute the view in InitSymbol, so the returned instance is the
            // one kept.
            symbolView = InitSymbol(symbolView);
            symbolView.UpdateSortLayer(SymbolSortOrderOverride);

            SymbolViews.Add(symbolView);
        }

        for (int i = 0; i < SymbolViews.Count; i++)
        {
            // With 5 views, view 0's Previous is view 4 and view 4's Next is view 0.
            int prevIndex = (i == 0) ? SymbolViews.Count - 1 : i - 1;
            int nextIndex = (i + 1) % SymbolViews.Count;

            SymbolViews[i].Previous = SymbolViews[prevIndex];
            SymbolViews[i].Next = SymbolViews[nextIndex];
        }

        if (OnCreateSymbolStrip != null)
        {
            OnCreateSymbolStrip(SymbolViews);
        }
    }

    /// <summary>
    /// Subclass hook; the base returns the view unchanged.
    /// </summary>
    protected virtual SimpleSymbol InitSymbol(SimpleSymbol symbol)
    {
        return symbol;
    }

    /// <summary>
    /// Arms a curve for Update to play while VelocityY is zero. Its length is the time of the
    /// curve's last key, or zero under StopImmediately, so the next Update at rest snaps back and
    /// calls onCurveComplete straight away.
    /// </summary>
    public void FollowCurve(AnimationCurve curve, Action onCurveComplete)
    {
        ElapsedCurveTime = 0;
        OnCurveCompleteCallback = onCurveComplete;

        if (StopImmediately)
        {
            CurveStopTime = 0;
        }
        else
        {
            CurveStopTime = curve[curve.length - 1].time;
        }

        FollowingCurve = curve;
    }

    /// <summary>
    /// Resting y of a row centre, measured from the reel's middle with row 0 at the top: height 3
    /// and row height 1 give 1, 0 and -1 for rows 0 to 2, and 2 and -2 for the buffer rows.
    /// </summary>
    public virtual float GetVisibleStopPosition(int index)
    {
        return (ReelHeight / 2) - (index * SymbolHeight) - (HalfSymbolHeight);
    }

    /// <summary>
    /// First view with that VisibleIndex, or null when no view holds it.
    /// </summary>
    public SimpleSymbol GetSymbolAtIndex(int visibleIndex)
    {
        return SymbolViews.FirstOrDefault(s => s.VisibleIndex == visibleIndex);
    }

    /// <summary>
    /// Gives the matching view a fresh WeightedSymbol and leaves the strip untouched; an index held
    /// by no view changes nothing.
    /// </summary>
    public virtual void SetSymbolAtIndex(int visibleIndex, Symbol symbol)
    {
        for (int i = 0; i < SymbolViews.Count; i++)
        {
            if (SymbolViews[i].VisibleIndex == visibleIndex)
            {
                SymbolViews[i].WeightedSymbol = new WeightedSymbol(){ Symbol = symbol };
                return;
            }
        }
    }

    /// <summary>
    /// Inverse of the resting layout, counted from the top of the extended area: extended height 5
    /// and row height 1 map y 1 to (int)1.5 - 1 = 0 and y -2 to 3.
    /// </summary>
    public virtual int GetVisibleIndexFromPosition(float position)
    {
        int visibleIndex = (int)(((ExtendedReelHeight / 2) - position) / SymbolHeight) - BUFFER_SYMBOL_COUNT;
        return visibleIndex;
    }

    /// <summary>
    /// 1 for downward travel, -1 for upward, 0 at rest; GetNextSymbol and the stop jump step
    /// indices against this sign.
    /// </summary>
    protected int GetDirection()
    {
        if (VelocityY == 0)
        {
            return 0;
        }

        return VelocityY > 0 ? 1 : -1;
    }

    /// <summary>
    /// Moves one view by one row, up for direction 1 and down for -1, either at once or by tweening
    /// ShiftingY and copying it into the position on each tween update. The view at row
    /// animatingSymbolIndex also gets a child instance of shiftAnimation. ReelShiftComplete then
    /// updates its row and wrap.
    /// </summary>
    public virtual void ShiftSymbol(SimpleSymbol symbolView, int direction, GameObject shiftAnimation, int animatingSymbolIndex, float shiftSymbolSpeed, bool instant = false, Action shiftCompletedCallback = null)
    {
        float symbolY = symbolView.transform.localPosition.y;

        symbolView.ShiftingY = symbolY;
        float shiftedY = symbolY + (direction * SymbolHeight);

        GameObject shiftAnimationInstance = null;
        if (shiftAnimation != null && symbolView.VisibleIndex == animatingSymbolIndex)
        {
            shiftAnimationInstance = GameObject.Instantiate(shiftAnimation);
            shiftAnimationInstance.transform.parent = symbolView.transform;
            shiftAnimationInstance.transform.localPosition = Vector3.zero;
            shiftAnimationInstance.transform.localRotation = Quaternion.identity;
        }
        if (instant)
        {
            symbolView.transform.localPosition = new Vector3(symbolView.transform.localPosition.x,
                                                                            shiftedY, symbolView.transform.localPosition.z);
            ReelShiftComplete(symbolView, direction, shiftAnimationInstance, shiftCompletedCallback);
        }
        else
        {

            HOTween.To(symbolView, shiftSymbolSpeed, new TweenParms().Prop("ShiftingY", shiftedY).
                        Ease(EaseType.EaseInOutBack).OnUpdate(() => {
                            symbolView.transform.localPosition = new Vector3(symbolView.transform.localPosition.x,
                                                                            symbolView.ShiftingY, symbolView.transform.localPosition.z);
                        }).OnComplete(() => {
                            ReelShiftComplete(symbolView, direction, shiftAnimationInstance, shiftCompletedCallback);
                        }));
        }
    }

    /// <summary>
    /// Lowers VisibleIndex by direction and moves views that left the ring to the far end, loading
    /// entry CurrentIndex + new row. With 5 views, one buffer and direction 1, a view at row -1
    /// becomes -2, drops by 5 rows and becomes row 3. The animation instance is then destroyed and
    /// the callback run.
    /// </summary>
    public virtual void ReelShiftComplete(SimpleSymbol symbolView, int direction, GameObject shiftAnimationInstance, Action shiftCompletedCallback)
    {
        Vector3 localPos = symbolView.transform.localPosition;

        int newVisibleIndex = symbolView.VisibleIndex - direction;

        if (newVisibleIndex >= VisibleSymbolHeight + BUFFER_SYMBOL_COUNT)
        {
            localPos.y += SymbolViews.Count * SymbolHeight;
            newVisibleIndex -= SymbolViews.Count;
            symbolView.WeightedSymbol = GetSymbolSafely(CurrentIndex + newVisibleIndex);
        }
        else if (newVisibleIndex < -BUFFER_SYMBOL_COUNT)
        {
            localPos.y -= SymbolViews.Count * SymbolHeight;
            newVisibleIndex += SymbolViews.Count;
            symbolView.WeightedSymbol = GetSymbolSafely(CurrentIndex + newVisibleIndex);
        }

        symbolView.transform.localPosition = localPos;
        symbolView.VisibleIndex = newVisibleIndex;

        if (shiftAnimationInstance != null)
        {
            GameObject.Destroy(shiftAnimationInstance);
        }

        if (shiftCompletedCallback != null)
        {
            shiftCompletedCallback.Invoke();
        }
    }

    /// <summary>
    /// Shifts every view by the absolute value of i rows in i's direction with no tweening, then
    /// notifies the machine view once after the last step; i of 0 shifts nothing and sends no
    /// notification.
    /// </summary>
    public virtual void ShiftImmediate(int i, int reelIndex, SimpleMachineView view)
    {
        int direction = 1;
        if (i < 0)
        {
            direction = -1;
        }

        int totalShifts = Math.Abs(i);
        GameObject shiftAnimation = null;
        if (view is DeluxeMachine)
        {
           shiftAnimation = (view as DeluxeMachine).SymbolSlidingInstance;
        }
        for (int index = 0; index < totalShifts; index++)
        {
            // With 3 visible rows this gives 2 for direction 1 and 0 for direction -1.
            int animatingIndex = (int)Math.Ceiling(view.Machine.Config.VisibleSymbolsPerReel / 2.0) + direction - 1; // This is always the center symbol, unless there's an even number of rows...

            foreach (SimpleSymbol symbol in SymbolViews)
            {
                ShiftSymbol(symbol, direction, shiftAnimation, animatingIndex, 0, true);
            }
            if (index == totalShifts - 1)
            {
                // Once we're done with all of our shifts, notify the view that we've finished shifting.
                view.OnShiftComplete(reelIndex, i);
            }
        }
    }

    /// <summary>
    /// Builds a HOTween Sequence with one block per row shifted: start tweens on every view, wait
    /// shiftStepDelay, step CurrentIndex by direction, wait again; the machine view is notified
    /// just before the final wait. shiftCompletedCallback runs once every view tween of every step
    /// has finished.
    /// </summary>
    public virtual void Shift(int i, int reelIndex, SimpleMachineView view, float shiftStepDelay = 0.2f, float shiftSpeed = 0.1f, Action shiftCompletedCallback = null)
    {
        UXConfig config = PlatformConstants.GetConfig<UXConfig>();

        int direction = 1;
        if (i < 0)
        {
            direction = -1;
        }

        int totalShifts = Math.Abs(i);
        GameObject shiftAnimation = null;
        if (view is DeluxeMachine)
        {
            shiftAnimation = (view as DeluxeMachine).SymbolSlidingInstance;
        }

        Sequence reelShiftSequence = new Sequence();
        int totalShiftsRemaining = 0;
        for (int index = 0; index < totalShifts; index++)
        {
            // One completion per view per step, e.g. 2 steps over 5 views expect 10; the total is
            // complete before the sequence plays, so the callback cannot fire early.
            totalShiftsRemaining = totalShiftsRemaining + SymbolViews.Count;

            reelShiftSequence.AppendCallback(() => { 
                int animatingIndex = (int)Math.Ceiling(view.Machine.Config.VisibleSymbolsPerReel / 2.0) + direction - 1; // This is always the center symbol, unless there's an even number of rows...
                foreach (SimpleSymbol symbol in SymbolViews)
                {
                    ShiftSymbol(symbol, direction, shiftAnimation, animatingIndex, shiftSpeed, false, () => { if (--totalShiftsRemaining <= 0 && shiftCompletedCallback != null) { shiftCompletedCallback.Invoke(); } });
                }
            });

            // With the default timings each step's tweens (0.1 s) end within this delay (0.2 s),
            // so wrapped views load their entry from CurrentIndex before it steps.
            reelShiftSequence.AppendInterval(shiftStepDelay);
            reelShiftSequence.AppendCallback(() =>
            {
                CurrentIndex = CurrentIndex + direction;
            });
            if(index == totalShifts - 1)
            {
                reelShiftSequence.AppendCallback(() =>
                {
                    // Once we're done with all of our shifts, notify the view that we've finished shifting.
                    view.OnShiftComplete(reelIndex, i);
                });
            }
            reelShiftSequence.AppendInterval(shiftStepDelay);
        }

        reelShiftSequence.Play();
    }
	
    /// <summary>
    /// True when any strip entry with that symbol name has more than one piece.
    /// </summary>
    public bool IsSymbolMultiPieces(string name)
    {
        foreach (WeightedSymbol symbol in ReelSymbols)
        {
            if (symbol.TotalPieces > 1 && symbol.Symbol.Name == name)
            {
                return true;
            }
        }

        return false;
    }

    public List<SimpleSymbol> GetSymbolViews()
    {
        return SymbolViews;
    }

    /// <summary>
    /// Moves the reel's own transform through three cycles of up, back, down, back, each leg taking
    /// time, so 12 * time in all; the swing is 2 * speed * direction either side of the y held at
    /// the call, where it ends.
    /// </summary>
    public virtual void ShakeReel(float time, float speed, int direction = 1)
    {
        float moveMagnitude = 0;
        moveMagnitude = direction * speed;

        float startY = this.transform.localPosition.y;
        Sequence reelShakeSequence = new Sequence();

        reelShakeSequence.Append(HOTween.To(this.transform, time, new TweenParms().Prop("localPosition", new Vector3(this.transform.localPosition.x, startY + moveMagnitude * 2, this.transform.localPosition.z)).Ease(EaseType.Linear)));
        reelShakeSequence.Append(HOTween.To(this.transform, time, new TweenParms().Prop("localPosition", new Vector3(this.transform.localPosition.x, startY, this.transform.localPosition.z)).Ease(EaseType.Linear)));
        reelShakeSequence.Append(HOTween.To(this.transform, time, new TweenParms().Prop("localPosition", new Vector3(this.transform.localPosition.x, startY - moveMagnitude * 2, this.transform.localPosition.z)).Ease(EaseType.Linear)));
        reelShakeSequence.Append(HOTween.To(this.transform, time, new TweenParms().Prop("localPosition", new Vector3(this.transform.localPosition.x, startY, this.transform.localPosition.z)).Ease(EaseType.Linear)));

        reelShakeSequence.Append(HOTween.To(this.transform, time, new TweenParms().Prop("localPosition", new Vector3(this.transform.localPosition.x, startY + moveMagnitude * 2, this.transform.localPosition.z)).Ease(EaseType.Linear)));
        reelShakeSequence.Append(HOTween.To(this.transform, time, new TweenParms().Prop("localPosition", new Vector3(this.transform.localPosition.x, startY, this.transform.localPosition.z)).Ease(EaseType.Linear)));
        reelShakeSequence.Append(HOTween.To(this.transform, time, new TweenParms().Prop("localPosition", new Vector3(this.transform.localPosition.x, startY - moveMagnitude * 2, this.transform.localPosition.z)).Ease(EaseType.Linear)));
        reelShakeSequence.Append(HOTween.To(this.transform, time, new TweenParms().Prop("localPosition", new Vector3(this.transform.localPosition.x, startY, this.transform.localPosition.z)).Ease(EaseType.Linear)));

        reelShakeSequence.Append(HOTween.To(this.transform, time, new TweenParms().Prop("localPosition", new Vector3(this.transform.localPosition.x, startY + moveMagnitude * 2, this.transform.localPosition.z)).Ease(EaseType.Linear)));
        reelShakeSequence.Append(HOTween.To(this.transform, time, new TweenParms().Prop("localPosition", new Vector3(this.transform.localPosition.x, startY, this.transform.localPosition.z)).Ease(EaseType.Linear)));
        reelShakeSequence.Append(HOTween.To(this.transform, time, new TweenParms().Prop("localPosition", new Vector3(this.transform.localPosition.x, startY - moveMagnitude * 2, this.transform.localPosition.z)).Ease(EaseType.Linear)));
        reelShakeSequence.Append(HOTween.To(this.transform, time, new TweenParms().Prop("localPosition", new Vector3(this.transform.localPosition.x, startY, this.transform.localPosition.z)).Ease(EaseType.Linear)));

        reelShakeSequence.Play();
    }

    /// <summary>
    /// Passes each number from 0 to SymbolViews.Count - 1 as a visible index.
    /// </summary>
    public void SetAllVisibleSymbolsActive(bool visible)
    {
        for (int index = 0; index < SymbolViews.Count; index++)
        {
            SetVisibleSymbolActive(visible, index);
        }
    }

    /// <summary>
    /// GenericSymbol views also toggle their Sprite's GameObject, when it exists, before
    /// SetSymbolActive; an index no view holds does nothing.
    /// </summary>
    public void SetVisibleSymbolActive(bool visible, int index)
    {
        SimpleSymbol sym = GetSymbolAtIndex(index);
        if (sym != null)
        {
            if (sym is GenericSymbol)
            {
                if (((GenericSymbol)sym).Sprite != null)
                {
                    ((GenericSymbol)sym).Sprite.gameObject.SetActive(visible);
                }
            }
            sym.SetSymbolActive(visible);
        }
    }

    public float GetSymbolWidth()
    {
        return SymbolWidth;
    }

    public float GetSymbolHeight()
    {
        return SymbolHeight;
    }

    /// <summary>
    /// Shows or hides all views together through SymbolHolder.
    /// </summary>
    public void SetVisible(bool isVisible)
    {
        SymbolHolder.gameObject.SetActive(isVisible);
    }
	
    /// <summary>
    /// Empty hooks for subclasses to show or hide win and lose effects.
    /// </summary>
    public virtual void ShowWinAnimation()
    {
    }

    public virtual void HideWinAnimation()
    {
    }
    
    public virtual void ShowLoseAnimation()
    {
    }

    public virtual void HideLoseAnimation()
    {
    }
}
