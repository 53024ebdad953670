/*
 * Tracks internet connectivity. A coroutine fetches a fixed URL once a second and combines the
 * result with Unity's reachability type into a ConnectionState. Observers are notified only when
 * that state changes. Start begins the loop, and Stop ends it after the current poll finishes.
 */
using System.Collections;
using UnityEngine;

public class NetworkManager : Subject<Observer>
{
	private static readonly float POLLING_TIME = 1.0f;
	// Apple recommends against using a specific domain that may go away (eg gstatic)
	// because a removal of that domain would break the network connectivity check
	private static readonly string POLLING_URL = "http://google.com";

	private NetworkManager()
	{
		// No poll ever sets this state, so the first completed poll always triggers Notify.
		State = ConnectionState.CONNECTION_STATUS_UNKNOWN;
	}

	// Singleton
	private static NetworkManager ManagerInstance
	{
		get;
		set;
	}
	
	private ConnectionState State
	{
		get;
		set;
	}

	private bool StopLooping
	{
		get;
		set;
	}

	public static NetworkManager Instance
	{
		get
		{
			if (ManagerInstance == null)
			{
				ManagerInstance = new NetworkManager();
			}
			return ManagerInstance;
		}
	}

	/// <summary>
	/// Each call starts another loop coroutine. Stop ends all of them, because they share one flag.
	/// </summary>
	public void Start()
	{
		if (StopLooping)
		{
			StopLooping = false;
		}
		UnityRunner.Instance.StartCoroutine(CheckAvailabilityLoop());
	}

	private IEnumerator CheckAvailabilityLoop()
	{
		while (!StopLooping)
		{
			yield return new WaitForSeconds(POLLING_TIME);
			// Waiting on the nested coroutine keeps the polls in one loop sequential.
			yield return UnityRunner.Instance.StartCoroutine(Poll());
		}
		yield return null;
	}

	private IEnumerator Poll()
	{
		// poll a URL to catch a blocked public wifi network, which will redirect to
		// a captive portal for users to accept the TOS or login before accessing the internet
		WWW www = new WWW(POLLING_URL);
		yield return www;
		// Any request error counts as disconnected.
		bool isConnected = (www.error == null) ? true : false;

		ConnectionState previousState = State;

		if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
		{
			State = isConnected ? ConnectionState.INTERNET_AVAILABLE_CELL : ConnectionState.INTERNET_DISRUPTED_CELL;
		}
		else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			State = isConnected ? ConnectionState.INTERNET_AVAILABLE_WIFI : ConnectionState.INTERNET_DISRUPTED_WIFI;
		}
		else if (!isConnected)
		{
			// With no reachable network type and a failed request, the state is unavailable. A
			// successful request in that case falls through to the odd-state branch.
			State = ConnectionState.NETWORK_UNAVAILABLE;
		}
		else
		{
			Debug.Log("Network Manager:: Connection is OK, but network is in an odd state.");
			State = ConnectionState.INTERNET_AVAILABLE_UNKNOWN;
		}

		if (previousState != State)
		{
			Notify();
		}
		yield return null;
	}

	public void Stop()
	{
		StopLooping = true;
	}
	
	public bool IsInternetAvailable()
	{
		// The disrupted states count as unavailable even though a network is attached.
		return (State == ConnectionState.INTERNET_AVAILABLE_CELL) ||
				(State == ConnectionState.INTERNET_AVAILABLE_WIFI) ||
				(State == ConnectionState.INTERNET_AVAILABLE_UNKNOWN);
	}
	
	public bool OnWifi()
	{
		return (State == ConnectionState.INTERNET_AVAILABLE_WIFI);
	}
	
	public bool OnCellInternet()
	{
		return (State == ConnectionState.INTERNET_AVAILABLE_CELL);
	}
	
	public ConnectionState GetConnectionStatus()
	{
		return State;
	}
}
