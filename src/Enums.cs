/*
 * Declares the shared enums, delegates, interfaces and one serializable struct that the rest of
 * the game codes against. These include admin screens, win tiers, connection and third-party init
 * states, transitions, and the view contracts for reels, slot machines, bonuses and the UI. It
 * also covers persistence, caching, package grants and transactions. There is no runtime logic
 * here. Implementations and callers elsewhere depend on member order and signatures, so changes
 * here ripple outward.
 */
using Engine;
using Talvirio.Plugins.Transactions;
using System;
using System.Collections.Generic;

/// <summary>
/// Enum members take 0, 1, 2 and so on in written order. Inserting or reordering members changes
/// the number of every later member for any code that stores or compares them.
/// </summary>
public enum AdminElementType
{
    BUTTON, TEXT_FIELD, TEXT_AREA, LABEL
}

/// <summary>
/// OFF is value 0 and so is the default of an unset AdminState field.
/// </summary>
public enum AdminState
{
    OFF, HOME, EXPERIMENTS, ADS, PROMOTION_EVENTS, PLAYER_DATA, GAMEPLAY, INCENTIVE, MISC, LOG, SCRATCHERS, VIDEO_RECORDING, PICK_SYMBOLS, GAME_DATA, SALES, ADVENT_CALENDAR, MISSIONS
}

public enum TalvirioWheel70SliceState {
	Off,
	Highlighted,
	Glowing
}

/// <summary>
/// Not is value 0, so a default BigWinType means no big win.
/// </summary>
public enum BigWinType
{
    Not,
    BigWin,
    MegaWin,
    EpicWin,
    FiveOfAKind,
    DoubleExp
}

public enum CampaignMode
{
	Single,
	Cycle,
	Random
}
	
public enum CardSuit {
	Club,
	Spade,
	Heart,
	Diamond
}

public enum CarouselType
{
    UnlockedMachine, XPromo, Sales, NextLevel, RateApp, WatchToEarn, Challenges, Machine, Purchase, BuyPage, Email, Sweepstakes, UpgradeApp, Generic, CrossPromo
}

public enum CellState {
	Missed,
	Unlocked,
	Active,
	Locked
}

/// <summary>
/// Handlers take the sender and a ChatEventArgs, following the standard .NET event pattern.
/// </summary>
public delegate void ChatEventHandler(object sender, ChatEventArgs e);

public enum ConnectionState
{
	CONNECTION_STATUS_UNKNOWN,
	INTERNET_AVAILABLE_CELL,
	INTERNET_AVAILABLE_WIFI,
	INTERNET_AVAILABLE_UNKNOWN,
	INTERNET_DISRUPTED_CELL,
	INTERNET_DISRUPTED_WIFI,
	NETWORK_UNAVAILABLE
}

/// <summary>
/// The params array lets callers list any number of dependencies in one call, including none.
/// </summary>
public interface DependencyNode<T>
{
    void DependsOn(params T[] dependencies);
}


public enum FBPermissionResult {
	NotAsked,
	Granted,
	Declined
}

/// <summary>
/// Numbering starts at 1, so default(FBNotifStatus), which is 0, matches no named member. Code
/// reading raw numbers must allow for 0.
/// </summary>
public enum FBNotifStatus {
	Pending = 1,
	Processed = 2,
	Canceled = 3,
	Error = 4
}

public enum FocusLevel
{
	Bright,
	Flash,
	Animation,
	FlashAnimation
}

/// <summary>
/// secondaryMachineData is optional and defaults to null. Implementations must handle the call
/// without it.
/// </summary>
public interface GenericMachineInterface
{
    void InitFromBuilder(GenericMachineRoot root, GenericMachineBuilder builder,GenericMachineData.MachineDataObj secondaryMachineData = null);
}

/// <summary>
/// Bonus views raise OnComplete to hand control back, and Reset prepares the view for reuse.
/// </summary>
public interface IBonusView : IView
{
    event Action OnComplete;
    void Reset();
}

/// <summary>
/// Set returns a bool, so callers can tell whether the write was accepted.
/// </summary>
public interface ICache {
	string Get( string key );
	bool Set( string key, string contents );
}

public interface ICurrencyDataObject : IModuleDataObject {
    string Currency { get; set; }
    float BaseScaleFactor { get; set; }
}

/// <summary>
/// Both this view and the money bags view expose take and pass events. The controller then pushes
/// offers back through SetCurrentOffer and ends with CompleteBonus.
/// </summary>
public interface IDealOrNoDealBonusView : IBonusView, IView
{
    event Action OnTakeDeal;
    event Action OnPassDeal;
    void SetOfferInfo(double low, double high, int tries);
    void SetCurrentOffer(double value, int tries);
    void CompleteBonus(double amount);
}

/// <summary>
/// The game's top-level surface: screen state machine, UI enabling, screen transitions and lobby
/// loading. Events report slot selection, transition completion and returns to the lobby.
/// </summary>
public interface IGame
{
    ScreenStateMachine CurrentScreenStateMachine { get; }
    void DeactivateUI();
    void ActivateUI();
    void Transition(TransitionTarget target, TransitionType type, TransitionDialog dialog);
    void LoadLobby();
    event EventHandler<SlotSelectEventArgs> OnSlotSelected;
    event EventHandler TransitionComplete;
    event EventHandler OnGotoLobby;
    bool UIAdjustmentsAllowed { get; set; }
}

public enum InterventionType {
	None,
	Sale,
	XP,
	RTP,
	BonusCredits
}

/// <summary>
/// Execute returns an IEnumerator, so a step can spread its work over several iterations. GetName
/// identifies the step.
/// </summary>
public interface IInitStep {
	string GetName();
	System.Collections.IEnumerator Execute();
}

public interface IMoneyBagsBonusView : IBonusView, IView {
    event Action OnTakeDeal;
    event Action OnPassDeal;
    void SetOfferInfo( int tries );
    void SetCurrentOffer( double value, double prize, int tries);
    void CompleteBonus( double amount );
}

/// <summary>
/// Observers are attached and detached, and Notify is called to inform them.
/// </summary>
public interface IObservable<T>
 {
     void Attach(Observer observer);
     void Detach(Observer observer);
     void Notify();
 }

/// <summary>
/// A package module reports per-resource grant values, computes its resource grants, applies them
/// with Grant, and returns a stats dictionary.
/// </summary>
public interface IPackageModule {
	double GetGrantValue( string resourceName );
	void Grant();
	Dictionary<string, object> SendStats();
	List<Resource> CalculateResourceGrants();
}

/// <summary>
/// NotifyEvent is a settable callback taking a string and a bool. A null value means nothing is set
/// to receive events.
/// </summary>
public interface IPayoutScalarView {
	Action<string, bool> NotifyEvent { get; set; }
	void SetConfig( object config );
    void AnimateToState(int state);
	UnityEngine.Vector3 GetFlyPosition();
}

/// <summary>
/// Both methods report completion through callbacks rather than return values. In SaveUser the
/// callback is optional and defaults to null.
/// </summary>
public interface IPersistence {
    void SaveUser(User user, Action onComplete = null);
	void LoadUser( Action<User> onComplete );
}

public interface IPickRandomBonusView : IBonusView, IView {
	void InitWinnings( Queue<Resource> winnings, Queue<Resource> nonWinnings );
}

public interface IProgressiveBonusView : IBonusView, IView {
	void InitWinnings( Queue<Resource> winnings, Queue<Resource> nonWinnings);
}

/// <summary>
/// A reel exposes its position, visible symbol count and weighted symbol strip. Spinning is started
/// with a speed and ended with CompleteSpinAt.
/// </summary>
public interface IReelView
{
    float ReelPosition { get; set; }
    int VisibleSymbols { get; set; }
    List<WeightedSymbol> Symbols { get; set; }
    event EventHandler OnSpinStarted;
    event EventHandler OnSpinCompleted;
    event EventHandler OnReelTouched;

    void StartSpin(float speed);
    /// <summary>
    /// position picks the stop, immediate skips the slowdown, and anticipationSymbols lists the
    /// symbols to anticipate on this reel.
    /// </summary>
    void CompleteSpinAt(int position, bool immediate, List<int> anticipationSymbols);
    void DisplayReelEffect(string effect, float duration);
    void StopReelEffect(string effect);
    SymbolView GetSymbolAtRelative(int i);
}

public interface ISkeletonAnimation
{
    event UpdateBonesDelegate UpdateLocal;
    event UpdateBonesDelegate UpdateWorld;
    event UpdateBonesDelegate UpdateComplete;
    void LateUpdate();
    Spine.Skeleton Skeleton { get; }
}

/// <summary>
/// The main slot machine view owns the reels, timers, animations and sounds. It raises events for
/// bets, touches, spins and feature triggers.
/// </summary>
public interface ISlotMachineView : IView
{
    List<ReelView> Reels { get; }
    void BuildReels(int count);
    TimerEntry AddTimerEntry(float delta, Action callback);
    void DisplayAnimation(SlotAnimation anim);
    /// <summary>
    /// Returns the duration of the sound.
    /// </summary>
    float PlaySound(string sound, float vol = 1.0f, float startOffset = 0.0f);
    void StopSounds();
    void StartSpinningAllReels();
    void StopAnimations();
    void StopSpinning(int reelIndex, bool instant, List<int> anticipationSymbols);
    void SpinningStarted();
    void SpinningComplete();
    void ChangeReelSpeeds(float speed);
    void SetReelSpinSpeed(float speed);
	void UpdateStickySymbols(List<StickySymbolBuff> stickies);
    event EventHandler<BetChangedEventArgs> OnBetChanged;
    event EventHandler<ReelTouchedEventArgs> OnReelTouched;
    event EventHandler OnScreenTouched;
    event EventHandler OnSpin;
    event EventHandler<SpinCompleteEventArgs> OnSpinComplete;
    event EventHandler OnClearAnimations;
    event EventHandler OnWaitComplete;
    event EventHandler OnCannotAffordSpin;
    event EventHandler OnFreeSpin;
    event EventHandler OnBonusRound;
    event EventHandler OnDouble;
    event EventHandler OnAnimationComplete;

    /// <summary>
    /// These Raise methods let outside code fire the matching view events.
    /// </summary>
    void RaiseCannotAffordSpin();
    void RaiseFreeSpin();
    void RaiseBonusRound();
    void RaiseWaitComplete();
    void RaiseDouble();
    void ShowReelHighlight(int reelNum);
    void HideAllHighlights();
    void SaveUser();
    bool DragModeEnabled { get; set; }
}

public interface ISymbolView
{
    Symbol Symbol { get; set; }
    void DisplaySymbolEffect(string effect, float duration);
    void StopSymbolEffect(string effect);
}

public interface ITestResult
{
    UnityTest.TestResultState ResultState { get; }
    string Message { get; }
    string Logs { get; }
    bool Executed { get; }
    string Name { get; }
    string FullName { get; }
    string Id { get; }
    bool IsSuccess { get; }
    double Duration { get; }
    string StackTrace { get; }
    bool IsIgnored { get; }
}

/// <summary>
/// Commit applies an action. Rollback reports through success and failure callbacks, and DeepCopy
/// returns an independent T.
/// </summary>
public interface ITransaction<T>
{
    void Commit(TransactionAction action);
    void Rollback(TransactionManagerCallback onSuccess, TransactionManagerCallback onFailure);
    T DeepCopy();
}

public interface IUI
{
    /// <summary>
    /// instant skips animation. In UpdateWin, delta marks the value as an amount to add rather than
    /// a new total.
    /// </summary>
    void UpdateCredits(float value, bool instant=false);
    void UpdateWin(float value, bool delta=false, bool instant=false);
    void UpdateNotif(string text);
    void UpdateLargeNotif(string text);
    void UpdateExp(float value, bool instant=false);
    void ShowLevelUpDialog(Level newLevel);
    void LockSpinButton(float delta);
    void ShowFreeSpinCount(int count);
    void HideFreeSpinCount();
    void SpinExp(float exp);
}


public enum MachineEventSound {
	RESOURCE_DROP, START_ROUND, END_ROUND, BONUS_MUSIC, BONUS_END, OPEN_GIFT
}

public enum MachineEventTriggerSeverity {
	HARD, SOFT
}

public enum MailboxStatus {
	NonInitialized,
	Error,
	Timeout,
	Success
}

public enum ModalMode {
	Off,
	Dialog,
	UI,
	Machine,
	Blocked
}

public enum PrizeWalk59SpinnerMode {
	Idle,
	Ready,
	Spinning
}

/// <summary>
/// Serializable lets Unity store and edit these fields on components. ID tells the meters apart.
/// </summary>
[Serializable]
public struct ProgMeterData
{
    public int ID;
    public tk2dTextMesh TextAsset;
    public UnityEngine.GameObject ScrimAsset;
    public UnityEngine.GameObject RevealAsset;
    public UnityEngine.GameObject MeterAwardAsset;
}

public enum PurchaseVerificationResult
{
    Real,
    Fake,
    Unknown
}
/// <summary>
/// Like every enum here, the first member, LINEAR, is the default.
/// </summary>
public enum QueueType {
	LINEAR,
	CYCLIC,
	RANDOM
}

public enum SaleActionType {
	Standard,
    SpinWheel
}

public enum ScreenType
{
    MainSlot,
    FreeSpinSlot,
    Bonus,
    Progressive,
    DoubleOrNothing
}

public enum Sound {
	ReelSpin,
 	ReelStop,
 	SymbolBonus,
 	SymbolHighPay,
 	SymbolLowPay,
 	CreditsRollup,
 	TransitionBonus,
 	Jackpot,
 	LevelUp,
 	HypeBurst,
 	HypeTease,
 	Features,
    Mission,
    Achievement,
    FeatureBonus
}

public enum SpecialLobbyCardClickAction {
	OpenMachine,
	OpenSalesDialog,
	OpenPromoDialog,
	OpenCustomDialog,
	OpenEmailDialog
}

public enum SymbolShader
{
	Default,
	Dim,
	Flash
}

public delegate void TabEventHandler(object sender, TabEventArgs e);

/// <summary>
/// Initial requests and later refreshes each have their own requesting, success, timeout and
/// failure members.
/// </summary>
public enum ThirdPartyInitState {
	UNITIAlIZED,
	REQUESTING,
	INIT_SUCCESS,
	INIT_TIMEOUT,
	INIT_FAIL,
	REFRESH_REQUESTING,
	REFRESH_SUCCESS,
	REFRESH_TIMEOUT,
	REFRESH_FAIL
}

/// <summary>
/// This callback type is the one ITransaction.Rollback takes for its outcome.
/// </summary>
public delegate void TransactionManagerCallback(TransactionAction result);

/// <summary>
/// This lists the screens a transition can go to. TransitionType chooses how the change is
/// animated.
/// </summary>
public enum TransitionTarget {
	MainSlot,
	FreeSpinSlot,
	Bonus,
	Double,
	Progressive,
	MachineEvent
}

public enum TransitionType
{
    Instant,
    Slide,
    Flip,
    CrossFade,
    FlashWhite,
    FadeBlack,
    FlashWhiteFast,
    FlashWhiteSuperFast
}
