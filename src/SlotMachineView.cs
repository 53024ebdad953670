using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The classic machine screen of GameLogic: it reads its machine from ConfigAsset, builds its
/// reels from GameLogic's ReelPrefab and runs its SlotsStateMachine (an auto-spinning one on the
/// free spin screen). The slot states drive it: it spins and stops the reels, runs their timers,
/// shows their animations and raises the events they wait for.
/// </summary>
public class SlotMachineView : ScreenBehavior, ISlotMachineView
{
    public TextAsset ConfigAsset;

    /// <summary>
    /// Holds the reels and the machine's effects; the view's own object when unset.
    /// </summary>
    public GameObject Content;

    /// <summary>
    /// Distance between the centres of two reels.
    /// </summary>
    public float ReelSpacing = 1f;

    /// <summary>
    /// Where the machine moves when the tournament window shows, from its default place.
    /// </summary>
    public Vector3 TournamentOffset;

    public float RespinStopDuration = 1f;
    public float DefaultSpinSpeed = 20f;

    private GameLogic game;
    private float reelSpinSpeed;
    private Vector3? defaultPosition;
    private List<TimerEntry> timers = new List<TimerEntry>();
    private List<GameObject> effectPool = new List<GameObject>();
    private Dictionary<Point, SymbolView> stickyViews = new Dictionary<Point, SymbolView>();

    public SlotConfig Config { get; private set; }
    public ISlotMachine Machine { get; private set; }
    public string MachineName { get; private set; }
    public List<ReelView> Reels { get; private set; }
    public bool DragModeEnabled { get; set; }

    /// <summary>
    /// Where the experience doobers of a spin fly to.
    /// </summary>
    public GameObject DooberTarget { get; set; }

    public UILogic UI
    {
        get { return game.UI; }
    }

    /// <summary>
    /// A machine with a progressive config, played at a qualifying bet.
    /// </summary>
    public bool IsProgressive
    {
        get { return GameConfig.Instance.HasProgressiveConfigForMachine(MachineName) && game.IsQualifyingBet; }
    }

    public event EventHandler<BetChangedEventArgs> OnBetChanged;
    public event EventHandler<ReelTouchedEventArgs> OnReelTouched;
    public event EventHandler OnScreenTouched;
    public event EventHandler OnSpin;
    public event EventHandler<SpinCompleteEventArgs> OnSpinComplete;
    public event EventHandler OnClearAnimations;
    public event EventHandler OnWaitComplete;
    public event EventHandler OnCannotAffordSpin;
    public event EventHandler<FreeSpinEventArgs> OnFreeSpin;
    public event EventHandler OnBonusRound;
    public event EventHandler OnDouble;
    public event EventHandler OnAnimationComplete;
    public event EventHandler OnFlushMandatoryAnimations;

    private EventHandler onFreeSpinPlain;

    event EventHandler ISlotMachineView.OnFreeSpin
    {
        add { onFreeSpinPlain += value; }
        remove { onFreeSpinPlain -= value; }
    }

    void Awake()
    {
        game = FindObjectOfType<GameLogic>();

        Config = new SlotConfig(ConfigAsset.bytes);
        if (ConfigManager.Instance.MachineBets != null)
        {
            Engine.Config.MachineBet bets = ConfigManager.Instance.MachineBets.FirstOrDefault(m => m.Names.Contains(Config.Name))
                ?? ConfigManager.Instance.MachineBets.FirstOrDefault(m => m.Names.Contains("Default"));
            if (bets != null)
            {
                Config.OverrideBets(bets.Bets);
            }
        }
        Machine = Config is SingleLineSlotConfig
            ? new SingleLineSlotMachine((SingleLineSlotConfig)Config)
            : new Engine.SlotMachine(Config, null, null);
        MachineName = Config.Name;
        reelSpinSpeed = Config.SpinningSpeed;
        if (game.MainSlot == this)
        {
            game.CurrentPrimarySlotConfig = Config;
            // The machine UI of the main slot's config, as SimpleMachineRoot sets up its own.
            FindObjectOfType<UILogic>().InitMachineUI(Config);
        }

        BuildReels(Config.ReelCount);
        StateMachine = game.FreeSpinSlot == this
            ? new AutoSpinSlotsStateMachine(Machine, this, game)
            : new SlotsStateMachine(Machine, this, game);
    }

    void OnDestroy()
    {
        if (game != null && game.MainSlot == this && game.UI != null)
        {
            game.UI.DestroyMachineUI();
        }
    }

    /// <summary>
    /// Makes count reels from GameLogic's ReelPrefab, side by side, each on its strip of the
    /// config at its start position (ReelStartPositions, else random).
    /// </summary>
    public void BuildReels(int count)
    {
        GameObject parent = Content != null ? Content : gameObject;
        string[] starts = string.IsNullOrEmpty(Config.ReelStartPositions) ? null : Config.ReelStartPositions.Split(',');
        Reels = new List<ReelView>();
        for (int i = 0; i < count; i++)
        {
            GameObject reelObject = game.ReelPrefab != null
                ? (GameObject)Instantiate(game.ReelPrefab)
                : new GameObject("Reel");
            reelObject.name = "Reel" + i;
            reelObject.transform.parent = parent.transform;
            reelObject.transform.localPosition = new Vector3((i - (count - 1) / 2f) * ReelSpacing, 0f, 0f);

            ReelView reel = reelObject.GetComponent<ReelView>();
            if (reel == null)
            {
                reel = reelObject.AddComponent<ReelView>();
            }
            BoxCollider box = reelObject.GetComponent<BoxCollider>();
            if (box != null)
            {
                reel.Size = new Vector2(box.size.x, box.size.y);
            }
            reel.ArtSet = game.ArtSet;
            reel.ReelIndex = i;
            reel.SlotConfig = Config;
            reel.MachineName = Config.Name;
            reel.SymbolBG = Config is SingleLineSlotConfig ? ((SingleLineSlotConfig)Config).SymbolBG : null;
            reel.VisibleSymbols = Config.VisibleSymbolsPerReel;
            reel.Symbols = Config.Layout[i];
            reel.ReelPosition = starts != null && i < starts.Length
                ? Convert.ToInt32(starts[i])
                : UnityEngine.Random.Range(0, Config.Layout[i].Count);

            int index = i;
            reel.OnSpinCompleted += (s, e) => Reel_OnSpinCompleted(index);
            reel.OnReelTouched += (s, e) => Reel_OnTouched(index);
            Reels.Add(reel);
        }
    }

    /// <summary>
    /// Fills the pool of win effects (the machine's "_VFX_Win" prefab), one per visible symbol.
    /// </summary>
    public void BuildEffects()
    {
        GameObject prefab = LoadAsset<GameObject>(MachineName + "_VFX_Win");
        if (prefab == null)
        {
            return;
        }
        int needed = Config.ReelCount * Config.VisibleSymbolsPerReel;
        while (effectPool.Count < needed)
        {
            GameObject effect = (GameObject)Instantiate(prefab);
            effect.transform.parent = (Content != null ? Content : gameObject).transform;
            effect.SetActive(false);
            effectPool.Add(effect);
        }
    }

    /// <summary>
    /// A bundle asset of the machine, else one of Resources.
    /// </summary>
    public T LoadAsset<T>(string assetName) where T : UnityEngine.Object
    {
        if (SlotLoader.LatestLoader != null && SlotLoader.LatestLoader.Bundle != null && SlotLoader.LatestLoader.Bundle.Contains(assetName))
        {
            return SlotLoader.LatestLoader.Bundle.LoadAsset(assetName) as T;
        }
        return Resources.Load<T>(assetName);
    }

    #region Timers
    public TimerEntry AddTimerEntry(float delta, Action callback)
    {
        var entry = new TimerEntry { Time = delta, Callback = callback };
        timers.Add(entry);
        return entry;
    }

    void Update()
    {
        if (timers.Count == 0)
        {
            return;
        }
        // Callbacks may add timers; those wait for the next frame.
        foreach (TimerEntry entry in timers.ToList())
        {
            entry.Time -= Time.deltaTime;
            if (entry.Time <= 0f)
            {
                timers.Remove(entry);
                if (entry.Valid && entry.Callback != null)
                {
                    entry.Callback();
                }
            }
        }
    }
    #endregion

    #region Spinning
    /// <summary>
    /// The spin button: the current state decides (idle spins, spinning stops the reels).
    /// </summary>
    public void Spin()
    {
        if (OnSpin != null)
        {
            OnSpin(this, EventArgs.Empty);
        }
    }

    public void StartSpinningAllReels()
    {
        StopAnimations();
        foreach (ReelView reel in Reels)
        {
            reel.ResourceGrantSymbols = null;
            reel.StartSpin(reelSpinSpeed > 0f ? reelSpinSpeed : DefaultSpinSpeed, true);
        }
    }

    public void SpinningStarted()
    {
        PlaySound(Sound.ReelSpin.ToString());
    }

    public void SpinningComplete()
    {
        StopSounds();
    }

    public bool IsSpinning()
    {
        return Reels.Any(r => r.IsSpinning);
    }

    public void SetReelSpinSpeed(float speed)
    {
        reelSpinSpeed = speed;
    }

    public void ChangeReelSpeeds(float speed)
    {
        foreach (ReelView reel in Reels.Where(r => r.IsSpinning))
        {
            reel.ChangeReelSpeeds(speed);
        }
    }

    void ISlotMachineView.StopSpinning(int reelIndex, bool instant, List<int> anticipationSymbols)
    {
        StopSpinning(reelIndex, instant, anticipationSymbols);
    }

    /// <summary>
    /// Lands a reel on the last spin's stop. Reels sharing a super symbol pass the same sync; a
    /// respin landing plays the reel's "Respin" effect for RespinStopDuration.
    /// </summary>
    public void StopSpinning(int reelIndex, bool instant = false, List<int> anticipationSymbols = null, SyncReelStopData sync = null, bool userStopped = false, AnticipationResults anticipation = null, bool respinAnimation = false, int respinCurve = 0)
    {
        Spin spin = ((SlotsStateMachine)StateMachine).LastSpin;
        ReelView reel = Reels[reelIndex];
        if (respinAnimation)
        {
            reel.DisplayReelEffect("Respin", RespinStopDuration);
        }
        reel.CompleteSpinAt(spin.Result.FinalPositions[reelIndex], instant || userStopped, anticipationSymbols);
    }

    private void Reel_OnSpinCompleted(int reelIndex)
    {
        PlaySound(Sound.ReelStop.ToString());
        if (OnSpinComplete != null)
        {
            OnSpinComplete(this, new SpinCompleteEventArgs { ReelIndex = reelIndex });
        }
    }

    /// <summary>
    /// A touch on a reel is passed on; in drag mode it also spins, as a pull on the reels.
    /// </summary>
    private void Reel_OnTouched(int reelIndex)
    {
        if (OnScreenTouched != null)
        {
            OnScreenTouched(this, EventArgs.Empty);
        }
        if (OnReelTouched != null)
        {
            OnReelTouched(this, new ReelTouchedEventArgs { ReelIndex = reelIndex });
        }
        if (DragModeEnabled)
        {
            Spin();
        }
    }

    /// <summary>
    /// Per reel and strip index, the resource a grant symbol shows for the coming stop.
    /// </summary>
    public void SetResourceGrantSymbols(List<List<Resource>> grants)
    {
        for (int i = 0; i < Reels.Count && i < grants.Count; i++)
        {
            Reels[i].ResourceGrantSymbols = grants[i];
        }
    }

    /// <summary>
    /// Shows the super symbol of each of the player's super symbol replacements in place of the
    /// symbol it replaces.
    /// </summary>
    public void UpdateTeaseSwapSymbols()
    {
        var swaps = UserManager.Instance.User.BuffManager.GetValidActiveBuffs(Config.Name, Config.BetResource)
            .OfType<SuperSymbolReplaceBuff>()
            .Where(b => b.TurnsRemaining > 0)
            .ToList();
        foreach (ReelView reel in Reels)
        {
            reel.SwapSymbols = swaps.ToDictionary(b => b.ReplacedSymbol, b => b.SuperSymbol);
        }
    }
    #endregion

    #region Sticky symbols
    public void UpdateStickySymbols(List<StickySymbolBuff> stickies)
    {
        UpdateStickySymbols(stickies, true, true, false);
    }

    /// <summary>
    /// Shows each sticky symbol over its reel position, in front of the spinning reel. With
    /// replace, the sticky symbols not listed go; animate plays a new one's "Sticky" effect and
    /// playSound its sound.
    /// </summary>
    public void UpdateStickySymbols(List<StickySymbolBuff> stickies, bool replace, bool animate, bool playSound)
    {
        if (replace)
        {
            foreach (Point gone in stickyViews.Keys.Where(p => !stickies.Any(s => s.X == p.X && s.Y == p.Y)).ToList())
            {
                Destroy(stickyViews[gone].gameObject);
                stickyViews.Remove(gone);
            }
        }

        foreach (StickySymbolBuff sticky in stickies)
        {
            var point = new Point(sticky.X, sticky.Y);
            if (stickyViews.ContainsKey(point) || sticky.X >= Reels.Count)
            {
                continue;
            }
            ReelView reel = Reels[sticky.X];
            SymbolView view = new GameObject("Sticky" + sticky.X + "_" + sticky.Y).AddComponent<SymbolView>();
            view.transform.parent = reel.transform;
            view.transform.localPosition = new Vector3(0f, reel.Size.y / 2f - (sticky.Y + 0.5f) * reel.Size.y / reel.VisibleSymbols, -1f);
            view.ArtSet = reel.ArtSet;
            view.CurrentReelIndex = sticky.X;
            view.CurrentStickyPos = sticky.Y;
            view.Symbol = sticky.StuckSymbol;
            stickyViews[point] = view;
            if (animate)
            {
                view.DisplaySymbolEffect("Sticky", 1f);
            }
            if (playSound)
            {
                PlaySound("Sticky");
            }
        }
    }

    public void WipeStickySymbols()
    {
        UpdateStickySymbols(new List<StickySymbolBuff>(), true, false, false);
    }
    #endregion

    #region Animations
    /// <summary>
    /// Shows an animation of the slot states. Those of no fixed length (Duration below 0) end
    /// with OnAnimationComplete: the level-up dialog's close and the blocking dialogs' end raise
    /// it through GameLogic; the others end at once.
    /// </summary>
    public void DisplayAnimation(SlotAnimation anim)
    {
        if (anim is AllWinningLinesAnimations)
        {
            var all = (AllWinningLinesAnimations)anim;
            foreach (WinningLine line in all.Lines)
            {
                ShowWin(line.GetWinningPaylineSymbols(), anim.Duration);
            }
            foreach (WinningScatter scatter in all.Scatters)
            {
                ShowWin(scatter.Symbols, anim.Duration);
            }
            if (!string.IsNullOrEmpty(all.WinSound))
            {
                PlaySound(all.WinSound);
            }
            if (all.BigWin != BigWinType.Not && !all.QuickBigWinAnimation)
            {
                UI.ShowBoardBigWin(anim.Duration, all.BigWin, null);
            }
            if (all.Reward > 0)
            {
                UI.ShowBoardWin(all.Reward, anim.Duration, all.Deltas, true, all.BigWin != BigWinType.Not);
            }
        }
        else if (anim is WinningLineAnimation)
        {
            ShowWin(((WinningLineAnimation)anim).Line.GetWinningPaylineSymbols(), anim.Duration);
        }
        else if (anim is WinningScatterAnimation)
        {
            ShowWin(((WinningScatterAnimation)anim).Scatter.Symbols, anim.Duration);
        }
        else if (anim is BonusSymbolTriggeredAnimation)
        {
            ShowVisibleSymbols(s => s == ((BonusSymbolTriggeredAnimation)anim).Symbol, anim.Duration);
        }
        else if (anim is BonusSymbolSetTriggeredAnimation)
        {
            ShowVisibleSymbols(s => ((BonusSymbolSetTriggeredAnimation)anim).SetSymbols.Contains(s), anim.Duration);
        }
        else if (anim is ResouceGrantAnimation)
        {
            var grant = (ResouceGrantAnimation)anim;
            SymbolView tile = Reels[grant.ReelIndex].GetSymbolAtRelative(grant.ReelPos);
            if (tile != null)
            {
                tile.DisplaySymbolEffect("Win", anim.Duration);
            }
            PlaySound(grant.Resource.Name);
        }
        else if (anim is UpdateStickySymbolsAnimation)
        {
            UpdateStickySymbols(((UpdateStickySymbolsAnimation)anim).Stickies);
        }
        else if (anim is BonusFragmentGrantedAnimation && game.ProgressMeter != null)
        {
            game.ProgressMeter.IncrementIndicator();
        }
        else if (anim is BonusFragmentTradeAnimation && game.ProgressMeter != null)
        {
            game.ProgressMeter.Complete();
        }
        else if (anim is BonusFragmentResetAnimation && game.ProgressMeter != null)
        {
            game.ProgressMeter.Reset();
        }
        else if (anim is ShowFreeSpinSummaryDialogAnimation)
        {
            game.DisplayFreeSpinDialog(((ShowFreeSpinSummaryDialogAnimation)anim).TotalWinnings);
        }
        else if (anim is ShowLevelUpDialogAnimation)
        {
            var levelUp = (ShowLevelUpDialogAnimation)anim;
            UI.ShowLevelUpDialog(levelUp.Level, levelUp.HasNewBet, levelUp.NewBet);
        }
        else if (anim is WaitForBlockingDialog)
        {
            game.WaitForBlockingDialog();
        }
        else if (anim.Duration < 0)
        {
            RaiseAnimationComplete();
        }
    }

    /// <summary>
    /// Plays the "Win" effect of the given visible symbols, with a win effect of the pool on each.
    /// </summary>
    private void ShowWin(List<SymbolWithPosition> symbols, float duration)
    {
        foreach (SymbolWithPosition symbol in symbols)
        {
            SymbolView tile = symbol.x < Reels.Count ? Reels[symbol.x].GetSymbolAtRelative(symbol.y) : null;
            if (tile == null)
            {
                continue;
            }
            tile.DisplaySymbolEffect("Win", duration);
            GameObject effect = effectPool.FirstOrDefault(e => !e.activeSelf);
            if (effect != null)
            {
                effect.transform.position = tile.transform.position;
                effect.SetActive(true);
            }
        }
    }

    private void ShowVisibleSymbols(Func<Symbol, bool> match, float duration)
    {
        var symbols = new List<SymbolWithPosition>();
        for (int x = 0; x < Reels.Count; x++)
        {
            for (int y = 0; y < Reels[x].VisibleSymbols; y++)
            {
                SymbolView tile = Reels[x].GetSymbolAtRelative(y);
                if (tile != null && tile.Symbol != null && match(tile.Symbol))
                {
                    symbols.Add(new SymbolWithPosition(tile.Symbol, x, y));
                }
            }
        }
        ShowWin(symbols, duration);
    }

    public void StopAnimations()
    {
        StopAnimations(false);
    }

    /// <summary>
    /// Ends the symbol effects and highlights; a player's skip also cuts the big win and the
    /// board win short.
    /// </summary>
    public void StopAnimations(bool userInitiated)
    {
        foreach (ReelView reel in Reels)
        {
            reel.StopAllSymbolAnimations();
        }
        HideAllHighlights();
        foreach (GameObject effect in effectPool)
        {
            effect.SetActive(false);
        }
        if (userInitiated)
        {
            UI.CancelBigWin();
            UI.DestroyBoardWin();
        }
    }

    public void ShowAllPaylines()
    {
        foreach (Payline line in Config.Paylines)
        {
            for (int x = 0; x < line.Rows.Count && x < Reels.Count; x++)
            {
                SymbolView tile = Reels[x].GetSymbolAtRelative(line.Rows[x]);
                if (tile != null)
                {
                    tile.DisplaySymbolEffect("Payline", 2f);
                }
            }
        }
    }

    public void ShowReelHighlight(int reelNum)
    {
        Reels[reelNum].DisplayReelEffect("Highlight", 0f);
    }

    /// <summary>
    /// Highlights the size reels a super symbol covers from reelNum.
    /// </summary>
    public void ShowSuperSymbolHighlight(int reelNum, int size)
    {
        for (int i = reelNum; i < reelNum + size && i < Reels.Count; i++)
        {
            ShowReelHighlight(i);
        }
    }

    public void HideAllHighlights()
    {
        foreach (ReelView reel in Reels)
        {
            reel.StopReelEffect("Highlight");
        }
    }
    #endregion

    #region Sounds
    public float PlaySound(string sound, float vol = 1.0f, float startOffset = 0.0f)
    {
        return SlotsAudioManager.Instance.PlaySound(sound, MachineName, vol, startOffset);
    }

    public void StopSounds()
    {
        SlotsAudioManager.Instance.Stop();
    }

    public void PlayBonusSound()
    {
        PlaySound(Sound.SymbolBonus.ToString());
    }

    public void PlayFreespinSound()
    {
        PlaySound(Sound.FeatureBonus.ToString());
    }
    #endregion

    #region Events
    public void RaiseCannotAffordSpin()
    {
        if (OnCannotAffordSpin != null)
        {
            OnCannotAffordSpin(this, EventArgs.Empty);
        }
    }

    void ISlotMachineView.RaiseFreeSpin()
    {
        RaiseFreeSpin(null);
    }

    /// <summary>
    /// Free spins won; tradeSource names the win traded for them, if any.
    /// </summary>
    public void RaiseFreeSpin(string tradeSource)
    {
        var args = new FreeSpinEventArgs { TradeSource = tradeSource };
        if (OnFreeSpin != null)
        {
            OnFreeSpin(this, args);
        }
        if (onFreeSpinPlain != null)
        {
            onFreeSpinPlain(this, args);
        }
    }

    public void RaiseBonusRound()
    {
        if (OnBonusRound != null)
        {
            OnBonusRound(this, EventArgs.Empty);
        }
    }

    public void RaiseWaitComplete()
    {
        if (OnWaitComplete != null)
        {
            OnWaitComplete(this, EventArgs.Empty);
        }
    }

    public void RaiseDouble()
    {
        if (OnDouble != null)
        {
            OnDouble(this, EventArgs.Empty);
        }
    }

    public void RaiseClearAnimations()
    {
        if (OnClearAnimations != null)
        {
            OnClearAnimations(this, EventArgs.Empty);
        }
    }

    public void RaiseAnimationComplete()
    {
        if (OnAnimationComplete != null)
        {
            OnAnimationComplete(this, EventArgs.Empty);
        }
    }
    #endregion

    #region Player and UI
    public void SaveUser()
    {
        UserManager.Instance.Save(true);
    }

    /// <summary>
    /// The player's experience on this machine.
    /// </summary>
    public double GetMachineXP()
    {
        return UserManager.Instance.User.GetResource(MachineName + "_MachineXP").Count;
    }

    /// <summary>
    /// One experience doober per bet's worth of experience, from 1 to 10.
    /// </summary>
    public int GetNumberOfDoobers(double exp, double betAmount)
    {
        return Mathf.Clamp(betAmount > 0 ? Mathf.CeilToInt((float)(exp / betAmount)) : 1, 1, 10);
    }

    /// <summary>
    /// Moves the machine to a named place: "tournament" (by TournamentOffset) or its default.
    /// </summary>
    public void SetPosition(string position, bool animate)
    {
        if (defaultPosition == null)
        {
            defaultPosition = transform.localPosition;
        }
        Vector3 target = position == "tournament" ? defaultPosition.Value + TournamentOffset : defaultPosition.Value;
        if (animate)
        {
            HOTween.To(transform, 0.5f, new TweenParms().Prop("localPosition", target));
        }
        else
        {
            transform.localPosition = target;
        }
    }

    /// <summary>
    /// An inactive stand-in of the screen as the camera shows it, for the flip transition: a quad
    /// in front of the camera, drawn with a capture of the screen.
    /// </summary>
    public GameObject TakeSnapshot(Camera camera)
    {
        var snapshot = new GameObject(name + "Snapshot");
        snapshot.transform.position = new Vector3(camera.transform.position.x, camera.transform.position.y, transform.position.z);
        var capture = new Texture2D(Screen.width, Screen.height);
        var material = new Material(Shader.Find("Unlit/Texture")) { mainTexture = capture };
        snapshot.AddComponent<MeshRenderer>().material = material;
        snapshot.SetActive(false);
        return snapshot;
    }
    #endregion
}
