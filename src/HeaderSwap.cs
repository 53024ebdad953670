/*
 * Rotates banner headers over a base and a free-spin slot machine, picking the header set from a
 * four-value state. Machine events call SwitchState, which stops the running rotation and starts
 * SwapHeadersIEnumerator for the new state. That coroutine calls SetHeader on a timer, which
 * destroys the current banner clone and instantiates the next header under the parent for the
 * current state. TurnOffBanner and TurnOnBanner are the virtual steps subclasses replace to
 * animate the change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeaderSwap : MonoBehaviour 
{
	public enum GameHeaderState
	{
		Base,
		Free,
		TransitionBaseToFree,
		TransitionFreeToFree
	}

	public GameObject BaseInstantiateTarget;
	public GameObject FreeInstantiateTarget;

	public DeluxeMachine BaseMachine;
	public DeluxeMachine FreeMachine;

	[Tooltip("Place Headers in Order of Appearance")]
	public GameObject[] SlotMachineHeaders;
	[Tooltip("Place Headers in Order of Appearance")]
	public GameObject[] FreeSpinMachineHeaders;
	[Tooltip("Place Headers in Order of Appearance")]
	public GameObject[] SlotToFreeHeaders;
	[Tooltip("Place Headers in Order of Appearance")]
	public GameObject[] FreeToFreeHeaders;

	[Space(10)]
	public float BaseHeaderDuration;
	public float FreeHeaderDuration;
	public float BaseToFreeDuration;
	public float FreeToFreeDuration;

	/// <summary>
	/// SwitchCurrentBanner reads this to pick the parent, so it is set before the coroutine calls
	/// SetHeader.
	/// </summary>
	public GameHeaderState CurrentState;
	
	/// <summary>
	/// This is the live clone on screen; the header arrays only serve as templates.
	/// </summary>
	protected GameObject CurrentBanner;

	private Dictionary<GameHeaderState, GameObject[]> HeaderDictionary;
	private Dictionary<GameHeaderState, float> DurationDictionary;

	private Coroutine CoroutineSwapHeaders;

	private OnEnabledBroadcaster BaseMachineBroadcast;
	private OnEnabledBroadcaster FreeMachineBroadCast;

	[Space(10)]
	[Tooltip("Only delays once at the start of the game")]
	public float InitialDelay = 1;
	/// <summary>
	/// Set only after the initial delay finishes, so a switch during that delay takes the
	/// immediate-show path again.
	/// </summary>
	private bool IsInitialDelayDone;

	private void Start()
	{
		HeaderDictionary = new Dictionary<GameHeaderState, GameObject[]>();
		HeaderDictionary.Add(GameHeaderState.Base, SlotMachineHeaders);
		HeaderDictionary.Add(GameHeaderState.Free, FreeSpinMachineHeaders);
		HeaderDictionary.Add(GameHeaderState.TransitionBaseToFree, SlotToFreeHeaders);
		HeaderDictionary.Add(GameHeaderState.TransitionFreeToFree, FreeToFreeHeaders);

		DurationDictionary = new Dictionary<GameHeaderState, float>();
		DurationDictionary.Add(GameHeaderState.Base, BaseHeaderDuration);
		DurationDictionary.Add(GameHeaderState.Free, FreeHeaderDuration);
		DurationDictionary.Add(GameHeaderState.TransitionBaseToFree, BaseToFreeDuration);
		DurationDictionary.Add(GameHeaderState.TransitionFreeToFree, FreeToFreeDuration);

		List<GameObject> allHeaders = new List<GameObject>();
		allHeaders.AddRange(SlotMachineHeaders);
		allHeaders.AddRange(FreeSpinMachineHeaders);
		allHeaders.AddRange(SlotToFreeHeaders);
		allHeaders.AddRange(FreeToFreeHeaders);

		// Templates are deactivated, so their clones start inactive until TurnOnBanner activates
		// them.
		foreach (GameObject header in allHeaders)
		{
			header.SetActive(false);
		}

		SetHeader(allHeaders.ToArray(), -1);

		// Each machine needs an OnEnabledBroadcaster component, and enabling that machine switches
		// the headers to its state.
		if (BaseMachine != null)
		{
			BaseMachineBroadcast = BaseMachine.GetComponent<OnEnabledBroadcaster>();
			BaseMachine.OnSpinStartReceiver += OnBaseSpinStartCallback;
			BaseMachine.OnSpinStoppedReceiver += OnBaseSpinCallback;
			BaseMachineBroadcast.OnEnabledReciever += OnBaseSwitched;
		}

		if (FreeMachine != null)
		{
			FreeMachineBroadCast = FreeMachine.GetComponent<OnEnabledBroadcaster>();
			FreeMachine.OnSpinStartReceiver += OnFreeSpinStartCallback;
			FreeMachine.OnSpinStoppedReceiver += OnFreeSpinCallback;
			FreeMachineBroadCast.OnEnabledReciever += OnFreeSwitched;
		}

		SwitchState(GameHeaderState.Base);
	}

	/// <summary>
	/// Switching to the state already current still restarts its rotation from the first header.
	/// </summary>
	public void SwitchState(GameHeaderState state)
	{
		if (CoroutineSwapHeaders != null) 
		{
			StopCoroutine(CoroutineSwapHeaders);
			CoroutineSwapHeaders = null;
			SetHeader(HeaderDictionary[CurrentState], -1);
		}

		CurrentState = state;
		CoroutineSwapHeaders = StartCoroutine(SwapHeadersIEnumerator(state));
	}

	private void SetHeader(GameObject[] headers, int index)
	{
		if (index >= 0 && index <= headers.Length)
		{
			TurnOffBanner();

			if (headers.Length > 0 && headers[index] != null)
			{
				SwitchCurrentBanner(headers[index]);
			}
			
			TurnOnBanner();
		}
	}

	private void SwitchCurrentBanner(GameObject banner)
	{
		// Base and base-to-free headers go under BaseInstantiateTarget and both free states under
		// FreeInstantiateTarget. With no parent set, no clone is made.
		if (CurrentState == GameHeaderState.Base || CurrentState == GameHeaderState.TransitionBaseToFree)
		{
			if (BaseInstantiateTarget != null)
			{
				CurrentBanner = Instantiate(banner, BaseInstantiateTarget.transform) as GameObject;
			}
		}
		else
		{
			if (FreeInstantiateTarget != null)
			{
				CurrentBanner = Instantiate(banner, FreeInstantiateTarget.transform) as GameObject;
			}
		}
	}

	protected virtual void TurnOffBanner()
	{
		if (CurrentBanner != null)
		{
			Destroy(CurrentBanner);
		}
	}
	protected virtual void TurnOnBanner()
	{
		if (CurrentBanner != null)
		{
			CurrentBanner.SetActive(true);
		}
	}

	private void OnBaseSwitched()
	{
		SwitchState(GameHeaderState.Base);
	}

	private void OnFreeSwitched()
	{
		SwitchState(GameHeaderState.Free);
	}

	private void OnBaseSpinStartCallback(Engine.Spin spin)
	{
		
	}

	private void OnFreeSpinStartCallback(Engine.Spin spin)
	{
		// Leaves the free-to-free transition once the next free spin starts.
		if (CurrentState == GameHeaderState.TransitionFreeToFree)
		{
			SwitchState(GameHeaderState.Free);
		}
	}

	private void OnFreeSpinCallback(Engine.Spin spin)
	{
		bool isFreeSpin = false;
		
		// Any single free-spin payout among the winnings triggers the transition.
		foreach (Engine.Winning win in spin.Result.Winnings)
		{
			if (win.Payout.IsFreeSpin)
			{
				isFreeSpin = true;
			}
		}

		if (isFreeSpin)
		{
			SwitchState(GameHeaderState.TransitionFreeToFree);
		}
	}

	private void OnBaseSpinCallback(Engine.Spin spin)
	{
		bool isFreeSpin = false;

		foreach (Engine.Winning win in spin.Result.Winnings)
		{
			if (win.Payout.IsFreeSpin)
			{
				isFreeSpin = true;
			}
		}

		if (isFreeSpin)
		{
			SwitchState(GameHeaderState.TransitionBaseToFree);
		}
	}

	private IEnumerator SwapHeadersIEnumerator(GameHeaderState state)
	{
		GameObject[] headers = HeaderDictionary[state];
		int headerIndex = 0;

		if (!IsInitialDelayDone)
		{
			SetHeader(headers, headerIndex);
			// Advances and wraps the index, so with 3 headers it runs 0, 1, 2, 0.
			headerIndex = ++headerIndex >= headers.Length ? 0 : headerIndex;
			yield return new WaitForSeconds(InitialDelay);
			IsInitialDelayDone = true;
		}

		// Each header here waits the state's duration first, so after a switch nothing new is
		// shown until that duration has passed.
		while (true)
		{
			yield return new WaitForSeconds(DurationDictionary[state]);

			SetHeader(headers, headerIndex);

			headerIndex = ++headerIndex >= headers.Length ? 0 : headerIndex;
		}
	}
}
