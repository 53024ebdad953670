using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using UnityEngine;
using Engine.Machine.M59.PrizeWalk;
using Engine;

public class PrizeWalk59MachineView : SimpleMachineFeature {
	/// <summary>
	/// Text that shows how many lives are left
	/// </summary>
	public tk2dTextMesh LivesText;

	/// <summary>
	/// Display that the player has won this spin, formatted in credits
	/// </summary>
	public CreditAmountTarget WinTotalDisplay;

	/// <summary>
	/// Button to "Advance" - which actually evaluates whatever changes the advance motion would cause
	/// </summary>
	public tk2dUIItem SpinButton;

	/// <summary>
	/// The parent transform of the game grid (will be used to assist with positioning/scaling of game elements)
	/// </summary>
	public Transform GridTransform;

	/// <summary>
	/// Settings object
	/// </summary>
	public PrizeWalk59Settings Settings;

	/// <summary>
	/// Sound played when the grid "collapses"
	/// </summary>
	public AudioSource CollapseSound;

	/// <summary>
	/// Sound played when the bonus game flashes by fire
	/// </summary>
	public AudioSource FireFlashSound;

	/// <summary>
	/// The transition that is played when the jackpot is awarded
	/// </summary>
	public SimpleTransition JackpotTransition;

	public CreditAmountTarget JackpotCreditTarget;

	/// <summary>
	/// Visual representation of what turn number the bonus game is currently on
	/// </summary>
	public tk2dTextMesh TurnNumberText;

	/// <summary>
	/// Represnetation of the number of turns the player gets to spend in the bonus game
	/// </summary>
	public tk2dTextMesh TurnLimitText;

	/// <summary>
	/// Where in the UI the extra life images end up if the player makes it to the end of the bonus game
	/// </summary>
	public Transform LifeUITransform;


	/// <summary>
	/// Cursor object that the player "moves" with their spins
	/// </summary>
	private GameObject CursorObject;
	/// <summary>
	/// Spinner object that the player actually moves
	/// </summary>
	private PrizeWalk59SpinnerView Spinner;

	private User User;
	private double InitialWinningsAmount;
	private double TotalWinningsAmount;


	/// <summary>
	/// Dictionary of element views by element id
	/// </summary>
	private readonly Dictionary<int, PrizeWalk59ElementView> ElementsById = new Dictionary<int, PrizeWalk59ElementView>();

	/// <summary>
	/// List of active fire objects
	/// </summary>
	private readonly HashSet<GameObject> FireObjects = new HashSet<GameObject>();

	/// <summary>
	/// Whether or not it's time to start a spin
	/// </summary>
	private bool IsReadyToSpin;

	/// <summary>
	/// Held in the operation queue while the board waits for the player's tap, as the other bonus
	/// views hold theirs: a tap on the reels' spin button then finds the bonus still playing.
	/// </summary>
	private WaitForActionOperation WaitForTurn;

	/// <summary>
	/// The machine that this view represents (the model behind this view)
	/// </summary>
	protected PrizeWalk59BonusMachine Machine { get; set; }

	/// <summary>
	/// Initializes the view
	/// </summary>
	/// <param name="machine"></param>
	/// <param name="root"></param>
	public override void Init(ISlotMachine machine, SimpleMachineRoot root) {
		// The view works only with this specific bonus machine type, so a misconfigured machine
		// fails at init instead of later.
		if (!(machine is PrizeWalk59BonusMachine)) {
			throw new InvalidOperationException("PrizeWalk59Machine (View) must have a PrizeWalk59BonusMachine instance. Is the config correct?");
		}

		Machine = (PrizeWalk59BonusMachine) machine;

		base.Init(machine, root);
	}

	/// <summary>
	/// Called by unity on enable
	/// </summary>
	private void OnEnable() {
		InitializeWinAmount();
		ResetScene();
		ChangeSnapshot();

		// The handler is removed again in OnDisable, so repeated enable and disable cycles do not
		// stack click handlers.
		SpinButton.OnClickUIItem += OnSpinClicked;

		if(Machine != null) {
			StartCoroutine(CoPlayIntroFire());
		}
	}

	private void InitializeWinAmount() {
		if(Root != null && Root.LastSpinResult != null && Root.LastSpinResult.Spin.AllWinnings() != null) {
			// The starting win is the sum of all "Credits" winnings from the spin that launched
			// this feature. Other winning names are ignored.
			InitialWinningsAmount = Root.LastSpinResult.Spin.AllWinnings().Where(w => w.Name == "Credits").Sum(w => w.Count);
		} else {
			InitialWinningsAmount = 0.0f;
		}

		TotalWinningsAmount = 0.0f;
	}

	/// <summary>
	/// Called by unity when the object is disabled
	/// </summary>
	private void OnDisable() {
		SpinButton.OnClickUIItem -= OnSpinClicked;
	}

	/// <summary>
	/// Play a fire around the scene for show
	/// </summary>
	/// <returns></returns>
	private IEnumerator CoPlayIntroFire() {
		List<Point> positions = new List<Point>();
		// The range runs from -1 through Width (and Height), so the intro fire also covers a
		// one-cell border around the grid. A 5x3 grid gives 7x5 = 35 positions.
		for(int i = -1; i < Machine.Config.Width+1; i++) {
			for(int j = -1; j < Machine.Config.Height+1; j++) {
				positions.Add(new Point(i, j));
			}
		}

		Point centerPosition = new Point(2,1);

		// The intro fire has no per-position effect; it only plays the breath effects.
		StartCoroutine(FireFlash(centerPosition, positions, (Point x) => {}));
		yield break;
	}

	/// <summary>
	/// Called when the spin button is clicked
	/// </summary>
	/// <param name="obj"></param>
	private void OnSpinClicked(tk2dUIItem obj) {
	    // Clicks are ignored while animations are queued; IsReadyToSpin is cleared in TakeTurn and
	    // set again in OnQueueEmpty.
	    if (!IsReadyToSpin || !Machine.CanTakeTurn())
	        return;
	    
	    TakeTurn();
	    WaitForTurn?.SetComplete();
	    OperationQueue.Execute();
	}

	/// <summary>
	/// Called when we're supposed to do another feature spin
	/// </summary>
	/// <param name="spin"></param>
	public override void DoSpin(FeatureActionResult spin) {
		InitializeWinAmount();
		InitializeWinAmountUI();
		
		gameObject.SetActive(true);
		
		ResetScene();
		
		User = UserManager.Instance.User;
		Machine.BeginSession(User);
		
		foreach (var slotEvent in Machine.Events) {
			OperationQueue.Push(new CoroutineOperation(ProcessDynamic(slotEvent)));
		}

		// The spin button state is pushed after the setup events, so it takes effect only once
		// those animations have played.
		OperationQueue.Push(new SetSpinButtonStateOperation(this, null, string.Empty, true));

		// If no turn is possible, IsReadyToSpin stays false and OnQueueEmpty takes the exit path.
		if (Machine.CanTakeTurn()) {
			IsReadyToSpin = true;
		}
		
		OperationQueue.Execute();
	}

	private void InitializeWinAmountUI() {
		Root.UI.CurrentSlotMachineUI.ResetWinAmount();
		Root.UI.CurrentSlotMachineUI.UpdateWin(InitialWinningsAmount, false, true, 0f);
	}
	/// <summary>
	/// Do actions related to taking a single turn
	/// </summary>
	private void TakeTurn() {
		try {
			// The machine state advances and the user is saved before any animation plays. The
			// queued operations only replay the resulting events.
			Machine.TakeTurn();
			
			IsReadyToSpin = false;
			UserManager.Instance.Save(true);

			foreach(var slotEvent in Machine.Events) {
				OperationQueue.Push(new CoroutineOperation(ProcessDynamic(slotEvent)));
			} 
		} catch (Exception ex) {
			Debug.LogError(ex);
		}
	}

	private IEnumerator ProcessDynamic(PrizeWalk59Event @event) {
		if (@event is PrizeWalk59Initialized) {
			return Process((PrizeWalk59Initialized) @event);
		} else if (@event is PrizeWalk59TookTurn) {
			return Process((PrizeWalk59TookTurn) @event);
		} else if (@event is PrizeWalk59AddedElement) {
			return Process((PrizeWalk59AddedElement) @event);
		} else if (@event is PrizeWalk59RemovedElement) {
			return Process((PrizeWalk59RemovedElement) @event);
		} else if (@event is PrizeWalk59MovedElement) {
			return Process((PrizeWalk59MovedElement) @event);
		} else if (@event is PrizeWalk59PositionedCursor) {
			return Process((PrizeWalk59PositionedCursor) @event);
		} else if (@event is PrizeWalk59MovedCursor) {
			return Process((PrizeWalk59MovedCursor) @event);
		} else if (@event is PrizeWalk59SpunSpinner) {
			return Spinner.Process((PrizeWalk59SpunSpinner) @event);
		} else if (@event is PrizeWalk59Collapsed) {
			return Process((PrizeWalk59Collapsed) @event);
		} else if (@event is PrizeWalk59CollectedTokens) {
			return Process((PrizeWalk59CollectedTokens) @event);
		} else if (@event is PrizeWalk59ResolvedLifeToken) {
			return Process((PrizeWalk59ResolvedLifeToken) @event);
		} else if (@event is PrizeWalk59ResolvedEndToken) {
			return Process((PrizeWalk59ResolvedEndToken) @event);
		} else if (@event is PrizeWalk59ResolvedCreditToken) {
			return Process((PrizeWalk59ResolvedCreditToken) @event);
		} else if (@event is PrizeWalk59ResolvedUpgradeToken) {
			return Process((PrizeWalk59ResolvedUpgradeToken) @event);
		} else if (@event is PrizeWalk59ResolvedFireToken) {
			return Process((PrizeWalk59ResolvedFireToken) @event);
		} else if (@event is PrizeWalk59SetTokenCredits) {
			return Process((PrizeWalk59SetTokenCredits) @event);
		} else if (@event is PrizeWalk59WonCredits) {
			return Process((PrizeWalk59WonCredits) @event);
		} else if (@event is PrizeWalk59WonLives) {
			return Process((PrizeWalk59WonLives) @event);
		} else if (@event is PrizeWalk59LostLives) {
			return Process((PrizeWalk59LostLives) @event);
		} else if (@event is PrizeWalk59IncreasedUpgradeMultiplier) {
			return Process((PrizeWalk59IncreasedUpgradeMultiplier) @event);
		} else if (@event is PrizeWalk59WonJackpot) {
			return Process((PrizeWalk59WonJackpot) @event);
		} else {
			throw new ArgumentException("Unrecognized event type " + @event.GetType());
		}
	}

	/// <summary>
	/// Coroutine to handle an "initialized" event
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59Initialized @event) {
		// Add the spinner first
		var addedElementEvents = @event.Events.OfType<PrizeWalk59AddedElement>();
		// The spinner is added before the grid columns, and the initial event must contain one;
		// First throws otherwise.
		PrizeWalk59AddedElement pawnEvent = addedElementEvents.First(e => e.ElementType == PrizeWalk59ElementType.Spinner);
		AddElement(pawnEvent);

		for(int i = 0; i < Machine.Config.Width; i++) {
			if(CollapseSound != null) {
				CollapseSound.Play();
			}

			// Spawn a whole row of elements
			foreach(PrizeWalk59AddedElement addElemEvent in addedElementEvents.Where(e => e != pawnEvent && e.Position != pawnEvent.Position && e.Position.X == i)) {
				AddElement(addElemEvent);

				// AddElement has just registered this id, so the lookup cannot miss unless ids
				// repeat. A repeated id already throws in Dictionary.Add.
				var elemView = ElementsById[addElemEvent.Id];
				HOTween.From(elemView.transform, 0.5f, new TweenParms().Prop("localPosition", elemView.transform.localPosition + new Vector3(0.0f, 4.0f, 0.0f)).Ease(EaseType.Linear));
			}

			yield return new WaitForSeconds(Settings.InitializeDelayPerColumn);
		}

		yield return new WaitForSeconds(Settings.InitializeDelayAfter);
	}

	/// <summary>
	/// Coroutine to handle the 'took turn' event and all its sub-events
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59TookTurn @event) {
		// Sub-events play strictly one after another, each waiting for the previous coroutine to
		// finish.
		foreach(PrizeWalk59Event subEvent in @event.Events) {
			yield return StartCoroutine(ProcessDynamic(subEvent));
		}
	}

	/// <summary>
	/// Process element collapse events
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59Collapsed @event) {
		if(CollapseSound != null) {
			CollapseSound.Play();
		}
		
		List<Coroutine> coroutines = new List<Coroutine>();
		foreach(PrizeWalk59Event subEvent in @event.Events) {
			coroutines.Add(StartCoroutine(ProcessDynamic(subEvent)));
		}

		// Sub-events are started in parallel and are not awaited. Only the fixed
		// CollapseDelayAfter paces what follows, so it must cover the longest collapse animation.
		yield return new WaitForSeconds(Settings.CollapseDelayAfter);
	}

	/// <summary>
	/// Coroutine to process events from collecting tokens
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59CollectedTokens @event) {
		foreach(PrizeWalk59Event subEvent in @event.Events) {
			yield return StartCoroutine(ProcessDynamic(subEvent));
		}
	}

	/// <summary>
	/// Process element added event subevents
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59AddedElement @event) {
		AddElement(@event);
		yield break;
	}

	/// <summary>
	/// Add element for event
	/// </summary>
	/// <param name="event"></param>
	private void AddElement(PrizeWalk59AddedElement @event) {
		PrizeWalk59ElementView element;
		switch(@event.ElementType) {
			case PrizeWalk59ElementType.Spinner:
				Spinner = GameObject.Instantiate(Settings.SpinnerPrefab);
				element = Spinner;
				break;
			case PrizeWalk59ElementType.LifeToken:
				var lifeTokenObj = GameObject.Instantiate(Settings.LifeTokenPrefab);
				element = lifeTokenObj;
				break;
			case PrizeWalk59ElementType.EndToken:
				var endTokenObj = GameObject.Instantiate(Settings.EndTokenPrefab);
				element = endTokenObj;
				break;
			case PrizeWalk59ElementType.CreditToken:
				var creditTokenObj = GameObject.Instantiate(Settings.CreditTokenPrefab);
				creditTokenObj.SetValue(@event.Value);
				element = creditTokenObj;
				break;
			case PrizeWalk59ElementType.UpgradeToken:
				var upgradeTokenObj = GameObject.Instantiate(Settings.UpgradeTokenPrefab);
				upgradeTokenObj.SetValue(@event.Value);
				element = upgradeTokenObj;
				break;
			case PrizeWalk59ElementType.FireToken:
				var fireTokenObj = GameObject.Instantiate(Settings.FireTokenPrefab);
				element = fireTokenObj;
				break;
			default:
				throw new Exception("Unrecognized token type");
		}

		element.transform.SetParent(GridTransform);
		element.transform.localPosition = @event.Position.ToVector2();
		element.transform.localScale = Vector3.one;

		// Dictionary.Add throws on a duplicate id, so each element id may be added only once until
		// removed or the scene is reset.
		ElementsById.Add(@event.Id, element);
	}

	/// <summary>
	/// Process element removed event subevents
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59RemovedElement @event) {
		// The element must already be registered; an unknown id throws KeyNotFoundException.
		PrizeWalk59ElementView element = ElementsById[@event.Id];
		UnityEngine.Object.Destroy(element.gameObject);

		ElementsById.Remove(@event.Id);

		yield break;
	}

	/// <summary>
	/// Process element moved event subevents
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59MovedElement @event) {
		PrizeWalk59ElementView element = ElementsById[@event.Id];

		// Special case for spinner
		if(element == Spinner) {
			HOTween.To(element.transform, Settings.MoveSpinnerDuration, new TweenParms().Prop("localPosition", @event.ToPosition.ToVector3()).Ease(EaseType.EaseOutQuad));
			
			yield return new WaitForSeconds(Settings.MoveSpinnerDuration);
			Spinner.SetMode(PrizeWalk59SpinnerMode.Idle);
		} else {
			// Token moves take time proportional to distance. A move of 3 units at 0.2 seconds per
			// unit lasts 0.6 seconds.
			float duration = (@event.ToPosition - @event.FromPosition).ToVector2().magnitude * Settings.MoveTokenDurationPerUnit;
			HOTween.To(element.transform, duration, new TweenParms().Prop("localPosition", @event.ToPosition.ToVector3()).Ease(EaseType.Linear));

			yield return new WaitForSeconds(duration);
		}
	}

	/// <summary>
	/// Coroutine to handle an 'positioned cursor' event and its subevents
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59PositionedCursor @event) {
		CursorObject.transform.localPosition = @event.Position.ToVector2();

		yield break;
	}

	/// <summary>
	/// Coroutine to handle a 'moved cursor' event and its subevents
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59MovedCursor @event) {
		TurnNumberText.text = @event.TurnNumber + "";

		// Assumes a nonzero move; zero length would divide by zero and the loop would not run.
		Vector3 translateVector = (@event.ToPosition - @event.FromPosition).ToVector3();
		float magnitude = translateVector.magnitude;
		Vector3 direction = translateVector / magnitude;
		// The cursor steps one whole unit at a time, each with its own tween and sound. A
		// fractional remainder of the distance is never animated.
		for(float i = 1.0f; i <= (int) magnitude; i += 1.0f) {
			HOTween.To(CursorObject.transform, Settings.MoveCursorDuration, new TweenParms().Prop("localPosition", @event.FromPosition.ToVector3() + direction * i).Ease(EaseType.EaseOutQuad));
			AudioSource cursorAudioSource = CursorObject.GetComponent<AudioSource>();
			if(cursorAudioSource != null) {
				cursorAudioSource.Play();
			}
			// The extra 0.1 seconds lets each step's tween finish before the next one starts.
			yield return new WaitForSeconds(Settings.MoveCursorDuration + 0.1f);
		}
	}

	/// <summary>
	/// Coroutine to handle a 'resolved life token' event
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59ResolvedLifeToken @event) {
		// Show the player that they got a life
		var element = ElementsById[@event.Id] as PrizeWalk59TokenView;
		yield return StartCoroutine(element.CoResolve());

		if(Settings.WinLifeVfxPrefab != null) {
			var vfx = GameObject.Instantiate(Settings.WinLifeVfxPrefab);
			vfx.transform.SetParent(LifeUITransform);
			vfx.transform.localPosition = Vector3.zero;
			vfx.transform.localScale = Vector3.one;
		}

		// Wait a bit for the "win" vfx to play
		yield return new WaitForSeconds(Settings.WinLifeDelayBeforeChange);

		// Subevents (this is _after_ we update the machine lives count, but UI is unchanged)
		foreach(PrizeWalk59Event subEvent in @event.Events) {
			yield return StartCoroutine(ProcessDynamic(subEvent));
		}

		// Allow a bit of delay after this action so that people don't miss the result of this
		yield return new WaitForSeconds(Settings.WinLifeDelayAfterChange);
	}

	/// <summary>
	/// Coroutine to handle a 'resolved end token' event
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59ResolvedEndToken @event) {
		// Show the player they lost a life
		var element = ElementsById[@event.Id] as PrizeWalk59TokenView;
		yield return StartCoroutine(element.CoResolve());
		
		if(Settings.LoseLifeVfxPrefab != null) {
			var vfx = GameObject.Instantiate(Settings.LoseLifeVfxPrefab);
			vfx.transform.SetParent(LifeUITransform);
			vfx.transform.localPosition = Vector3.zero;
			vfx.transform.localScale = Vector3.one;
		}

		// Wait a bit for the "lose" vfx to play
		yield return new WaitForSeconds(Settings.LoseLifeDelayBeforeChange);

		// Subevents (this is _after_ we update the machine lives count, but UI is unchanged)
		foreach(PrizeWalk59Event subEvent in @event.Events) {
			yield return StartCoroutine(ProcessDynamic(subEvent));
		}

		// Allow a bit of delay after this action so that people don't miss the result of this
		yield return new WaitForSeconds(Settings.LoseLifeDelayAfterChange);
	}

	/// <summary>
	/// Coroutine to handle a 'resolved credit token' event
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59ResolvedCreditToken @event) {
		// Show the player they gained some credits
		var element = ElementsById[@event.Id] as PrizeWalk59TokenView;
		// The credit vfx is placed before the token resolves, while the token is still at its grid
		// position.
		var vfx = GameObject.Instantiate(Settings.CreditVfxPrefab);
		vfx.transform.SetParent(GridTransform);
		vfx.transform.localPosition = element.transform.localPosition;
		vfx.transform.localScale = Vector3.one;

		yield return StartCoroutine(element.CoResolve());

		// Handle subevents
		foreach(PrizeWalk59Event subEvent in @event.Events) {
			yield return StartCoroutine(ProcessDynamic(subEvent));
		}
	}

	/// <summary>
	/// Coroutine to handle a 'resolved upgrade token' event
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59ResolvedUpgradeToken @event) {
		// Show the player they advanced a level
		var element = ElementsById[@event.Id] as PrizeWalk59TokenView;
		// Upgrade tokens reuse the credit vfx prefab.
		var vfx = GameObject.Instantiate(Settings.CreditVfxPrefab);
		vfx.transform.SetParent(GridTransform);
		vfx.transform.localPosition = element.transform.localPosition;
		vfx.transform.localScale = Vector3.one;

		yield return StartCoroutine(element.CoResolve());

		// Handle subevents
		foreach(PrizeWalk59Event subEvent in @event.Events) {
			yield return StartCoroutine(ProcessDynamic(subEvent));
		}

		yield return new WaitForSeconds(Settings.UpgradeTokenDelayAfter);
	}

	/// <summary>
	/// Coroutine to handle a 'resolved fire token' event
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59ResolvedFireToken @event) {
		var fireTokenElement = ElementsById[@event.Id] as PrizeWalk59TokenView;
		fireTokenElement.Deactivate();

		// Replace all tokens in the _original_ grid with variable tokens; does nothing to the ones obscured by the spinner's decay
		var affectedPositions = new List<Point>();
		foreach(PrizeWalk59Event subEvent in @event.Events) {
			// Every sub-event of a fire token is assumed to be an added element; any other event
			// type makes this cast yield null and the next line throw.
			PrizeWalk59AddedElement addElemEvent = subEvent as PrizeWalk59AddedElement;
			affectedPositions.Add(addElemEvent.Position);
		    
			GameObject fireObject = GameObject.Instantiate(Settings.FireIdleVfxPrefab);
		    
		    if(fireObject != null) {
		        FireObjects.Add(fireObject);
		        fireObject.transform.SetParent(GridTransform);
		        fireObject.transform.localPosition = addElemEvent.Position.ToVector3();
		        fireObject.transform.localScale = Vector3.one;
		    }

		    // Elements are matched to a fire cell by their current grid position, not by id, so
		    // this depends on every element having finished moving onto whole grid coordinates.
		    PrizeWalk59TokenView elemView = ElementsById.Values.FirstOrDefault(e => e.transform.localPosition.ToPoint() == addElemEvent.Position) as PrizeWalk59TokenView;
		    if(elemView != null) {
		        // Only end and fire tokens are switched off here; other tokens stay active until
		        // the flash reaches their cell and they disappear.
		        if(elemView.ElementType == PrizeWalk59ElementType.EndToken || elemView.ElementType == PrizeWalk59ElementType.FireToken) {
		            elemView.Deactivate();
		        }
		    }
		}

		yield return StartCoroutine(FireFlash(@event.CenterPosition, affectedPositions, (Point pos) => {
		    // The idle fire placed for this cell is found by position and removed from the set, so
		    // each cell's idle fire is destroyed at most once.
		    GameObject fireObject = FireObjects.FirstOrDefault(obj => obj.transform.localPosition.ToPoint() == pos);
		    if(fireObject != null) {
		        FireObjects.Remove(fireObject);
		        Destroy(fireObject);
		    
		        PrizeWalk59TokenView elemView = ElementsById.Values.OfType<PrizeWalk59TokenView>().FirstOrDefault(e => e.transform.localPosition.ToPoint() == pos);
		        if(elemView != null) {
		            elemView.Dissapear();
		        }
		    }
		}));
	}

	private IEnumerator FireFlash(Point centerPosition, List<Point> affectedPositions, Action<Point> positionAction) {
		if(FireFlashSound != null) {
			FireFlashSound.Play();
		}

		// Throws on an empty position list, since Max has no elements to compare; callers must
		// pass at least one position.
		int maxDist = affectedPositions.Max(pos => (centerPosition - pos).Manhattan()); 
		// Fire spreads outward in rings of equal Manhattan distance from the center. For center
		// (2,1), cells (2,1), (1,1)/(3,1)/(2,0)/(2,2), and so on fire one ring per
		// FireFlashDelayPerUnit.
		for(int dist = 0; dist <= maxDist; dist++) {
			List<Point> positionsThisDistance = affectedPositions.Where(pos => (centerPosition - pos).Manhattan() == dist).ToList();
			foreach(Point pos in positionsThisDistance) {
				var fireObject = GameObject.Instantiate(Settings.FireBreathVfxPrefab);
				if(fireObject != null) {
					fireObject.transform.SetParent(GridTransform);
					fireObject.transform.localPosition = pos.ToVector3();

					// Also handle "directionality" of fire
					bool shouldFlip_y = pos.Y < centerPosition.Y;
					if(shouldFlip_y) {
						fireObject.transform.localScale = new Vector3(1, -1, 1);
					} else {
						fireObject.transform.localScale = Vector3.one;
					}
				}
			}

			yield return new WaitForSeconds(Settings.FireFlashDelayPerUnit);
		    
			// The per-position action runs only after the ring's delay, so a cell is cleared only
			// once its breath effect has had time to show.
			foreach(Point pos in positionsThisDistance) {
				positionAction(pos);
			}
		}
	}

	/// <summary>
	/// Coroutine to handle a 'set token credits' event
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59SetTokenCredits @event) {
		var element = ElementsById[@event.Id] as PrizeWalk59TokenView;
		element.SetValue(@event.Value);

		yield break;
	}

	/// <summary>
	/// Coroutine to handle a 'won credits' event
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59WonCredits @event) {
		// The running total of bonus winnings is kept separately from the win display.
		// PreExitMachine and OnExitMachine read it.
		TotalWinningsAmount += @event.Amount;
		UpdateWinDisplay(@event.Amount);

		Root.UI.CurrentSlotMachineUI.UpdateCreditsManual(UserManager.Instance.User.Credits, 2.0, false);

		yield break;
	}

	/// <summary>
	/// Coroutine to handle a 'won lives event'
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59WonLives @event) {
		LivesText.text = @event.CurrentTotal.ToString();

		yield break;
	}

	/// <summary>
	/// Coroutine to handle a 'lost lives event'
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59LostLives @event) {
		// A negative lives total is shown as a blank label instead of a number.
		if(@event.CurrentTotal >= 0) {
			LivesText.text = @event.CurrentTotal.ToString();
		} else {
			LivesText.text = string.Empty;
		}

		yield break;
	}

	/// <summary>
	/// Coroutine to handle an 'increased upgrade multiplier' event
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59IncreasedUpgradeMultiplier @event) {
		// Apply VFX to all unresolved upgrade tokens
		var unresolvedUpgradeTokens = ElementsById.Values
			.OfType<PrizeWalk59TokenView>()
			.Where(tok => tok.ElementType == PrizeWalk59ElementType.UpgradeToken && !tok.IsResolved);
		foreach(var tok in unresolvedUpgradeTokens) {
			var vfx = GameObject.Instantiate(Settings.UpgradeVfxPrefab);
			vfx.transform.SetParent(GridTransform);
			vfx.transform.localPosition = tok.transform.localPosition;
			vfx.transform.localScale = Vector3.one;
		}

		yield break;
	}

	/// <summary>
	/// Coroutine to handle a 'won jackpot' event
	/// </summary>
	/// <param name="event"></param>
	/// <returns></returns>
	private IEnumerator Process(PrizeWalk59WonJackpot @event) {
		JackpotCreditTarget.SetAmount(@event.Amount);
		bool isComplete = false;
		// Completion is signalled through a captured flag. The coroutine polls it each frame after
		// the sub-events run, so it ends only when both are done.
		JackpotTransition.OnComplete = () => {
			isComplete = true;
		};

		JackpotTransition.Trigger(false);

		foreach(PrizeWalk59Event subEvent in @event.Events) {
			yield return StartCoroutine(ProcessDynamic(subEvent));
		}

		while(!isComplete) {
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Resets the scene
	/// </summary>
	private void ResetScene() {
		// Without a machine there is no config or settings context, so nothing is reset.
		if(Machine == null) {
			return;
		}

		if(WinTotalDisplay != null) {
			WinTotalDisplay.SetAmount(0);
		}

		if(LivesText != null) {
			LivesText.text = "1";
		}

		// Children
		foreach(PrizeWalk59ElementView element in ElementsById.Values) {
			UnityEngine.Object.Destroy(element.gameObject);
		}
		ElementsById.Clear();

		// Cursor
		if(CursorObject != null) {
			UnityEngine.Object.Destroy(CursorObject);
		}
		// A fresh cursor is created on each reset, at the configured start position.
		CursorObject = GameObject.Instantiate(Settings.CursorPrefab);
		CursorObject.transform.SetParent(GridTransform);
		CursorObject.transform.localPosition = Machine.Config.InitialCursorPosition.ToVector2();
		CursorObject.transform.localScale = Vector3.one;
		
		TurnLimitText.text = Machine.Config.TurnLimit.ToString();
		TurnNumberText.text = (0).ToString();
	}

	/// <summary>
	/// Performs an animated update of the 'win amount' display
	/// </summary>
	private void UpdateWinDisplay(double winAmount) {
		if(WinTotalDisplay == null) {
			return;
		}

		// Animate
		Sequence sequence = new Sequence();
		sequence.AppendInterval(Settings.WinTotalCountUpDelay);
		sequence.AppendCallback(() => {
			WinTotalDisplay.Increment(winAmount, true, Settings.WinTotalCountUpDuration);
		});
		sequence.Play();
	}

	/// <summary>
	/// Triggered when the operation queue ends
	/// </summary>
	protected override void OnQueueEmpty() {
		base.OnQueueEmpty();
		
		// Only perform machine exits in this callback when the object is inactive
		if(!isActiveAndEnabled) {
			return;
		}

        if (Machine.CanTakeTurn()) {
	        // The player can still take turns, we're "done" with this action
	        Spinner.SetMode(PrizeWalk59SpinnerMode.Ready);
	        IsReadyToSpin = true;
	        OperationQueue.Push(WaitForTurn = new WaitForActionOperation());
	        OperationQueue.Execute();
        } else {
	        // The player can't take a turn, we should exit back to the main machine view
	        SimpleMachineFeature currentView = Root.LastSpinResult.CurrentView;
	        
	        // Exit order matters: show the bonus win, play the exit transition, restore the main
	        // view's music, then finalize in OnExitMachine.
	        OperationQueue.Push(new LambdaOperation(PreExitMachine));
	        
	        OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("ExitBonus"), feature: null, endAutoSpin: false));
	        
	        OperationQueue.Push(new ChangeMusicOperation(feature: this,
		        music: currentView.GetCurrentMusic(),
		        durationSeconds: 3.0f,
		        mixerGroup: currentView.GetCurrentMusicMixer(),
		        loopMusic: currentView.ShouldLoopCurrentMusic()));
	        
	        OperationQueue.Push(new LambdaOperation(OnExitMachine));
	        
	        OperationQueue.Execute();
        }
	}
	private void PreExitMachine() {
		Root.UI.CurrentSlotMachineUI.UpdateWin(TotalWinningsAmount, false, false, 1.0f);
	}
	/// <summary>
	/// Called when the machine is exited (either by quit condition or player action)
	/// </summary>
	private void OnExitMachine() {
		Machine.EndSession();

		PublishSpinStats();
		RecordSpinForTournament();
		UserManager.Instance.Save(true);

		// Until exit animation can be handled (probably using an "exit envelope"), we're going to directly trigger the win
		FinalizeExitBonus(TotalWinningsAmount);

		// The displayed win and the credit animation include the win from the spin that launched
		// the bonus, as well as the bonus total.
		Root.UI.CurrentSlotMachineUI.UpdateWin(InitialWinningsAmount + TotalWinningsAmount, false, false, 1.0f);
		Root.UI.CurrentSlotMachineUI.StartUpdateCreditsAnimations(InitialWinningsAmount + TotalWinningsAmount, false);
		
		// We have to change the bet button state explicitly after this portion of the spin
		OperationQueue.Push(new ShowBetButtonStateOperation(this, visible:true));
		
		// Over here, the player will normally get triggered to progress to the next level (or whatever else)
		OperationQueue.Push(new ShowLevelUpOperation(Root.MainMachineView));
		
		OperationQueue.Execute();
	}
	
	/// <summary>
	/// Performs all the necessary work for publishing win stats for this spin
	/// </summary>
	private void PublishSpinStats() {
		StatsManager.Instance.AppendHeartbeatStatsData("Inflow", Root.GetMachineName(), TotalWinningsAmount);
		// The multiplier is bonus winnings over bet. 500 won on a bet of 50 gives 10. A zero bet
		// yields infinity or NaN rather than an exception.
		double winMultiplier = TotalWinningsAmount / User.BetAmount;
		UserManager.Instance.User.Stats.TrackWinMultiplier(Root.GetMachineName(), winMultiplier);
		
		// Thresholds are checked from highest down, so only the single highest tier reached is
		// recorded.
		if(winMultiplier >= Root.GetSlotConfig().UltraWinThreshold) {
			StatsManager.Instance.AppendHeartbeatStatsData("EpicWin", string.Empty, 1);
		} else if(winMultiplier >= Root.GetSlotConfig().MegaWinThreshold) {
			StatsManager.Instance.AppendHeartbeatStatsData("MegaWin", string.Empty, 1);
		} else if(winMultiplier >= Root.GetSlotConfig().BigWinThreshold) {
			StatsManager.Instance.AppendHeartbeatStatsData("BigWin", string.Empty, 1);
		}
	}

	/// <summary>
	/// Performs tournament spin recording for this spin
	/// </summary>
	private void RecordSpinForTournament() {
		if(User.HasTournamentForMachine(TournamentManager.GenerateTournamentName()) && User.HasTournamantStarted(TournamentManager.GenerateTournamentName()) && !User.HasTournamantExpired(TournamentManager.GenerateTournamentName()) ){
			// The last argument flags a big win when the bonus total reaches BigWinThreshold times
			// the bet.
			User.RecordSpin(TournamentManager.GenerateTournamentName(), User.BetAmount, TotalWinningsAmount, TotalWinningsAmount >= Root.GetSlotConfig().BigWinThreshold * User.BetAmount);
		}
	}
}
