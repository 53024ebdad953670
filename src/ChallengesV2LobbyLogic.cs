// C#
using UnityEngine;

// Game
using Engine;

/// <summary>
/// Lobby button that opens the challenges dialog when the challenge experiment is on.
/// </summary>
public class ChallengesV2LobbyLogic : MonoBehaviour
{
	public tk2dUIItem Button;
	public GameObject On;
	public GameObject Off;

	public UILogic UI
	{
		get; set;
	}

	private bool IsChallengesOn
	{
		get; set;
	}

	private static ChallengesV2LobbyLogic m_instance;
	public static ChallengesV2LobbyLogic Instance
	{
		get
		{
			if (m_instance == null)
			{
				// Creating a MonoBehaviour with new gives an object not attached to any
				// GameObject, so this fallback has no scene presence.
				m_instance = new ChallengesV2LobbyLogic();
			}
			return m_instance;
		}
	}

	// Use this for initialization
	protected virtual void Start()
	{
		On.SetActive(false);
		Off.SetActive(true);

		if (Button != null && UserManager.Instance.GetExperiment("ChallengeAndBadges2") != 0)
		{
			// Removing before adding keeps a repeated Start from subscribing the handler twice.
			Button.OnClick -= Button_OnClick;
			Button.OnClick += Button_OnClick;

			IsChallengesOn = true;
		}
		else
		{
			IsChallengesOn = false;
		}
	}

	/// <summary>
	/// Applies the on/off visuals chosen in Start, so it must run after Start.
	/// </summary>
	public void Init()
	{
		On.SetActive(IsChallengesOn);
		Off.SetActive(!IsChallengesOn);
	}

	// If user clicks on the challenge star sign from the lobby, since we want to display a challenge dialog based on the challenge in progress, we check to see if we have an active challenge. 
	// If there are any that are in progress, it will be one that is Individual mission or Challenge bundle. We will init the appropriate dialog based on that. 
	// If we do not have one, we will just init a dialog where user can pick a challenge from.
	private void Button_OnClick()
	{
		if (UI == null)
		{
			// Looked up on first click and cached for later clicks.
			UI = FindObjectOfType<UILogic>();
		}

		if (ChallengeManager.Instance.ActiveChallenge != null && (ChallengeManager.Instance.CurrentChallengeKey == "IndividualChallenges" || ChallengeManager.Instance.CurrentChallengeKey == "ChallengeBundles"))
		{
			ChallengeManager.Instance.InitChallengeDialog(UI, ChallengeManager.Instance.ActiveChallenge, "lobby", null, false, true);
		}
		else
		{
			// No challenge already in progress. Direct user to pick challenge. 
			ChallengeManager.Instance.InitChallengeDialog(UI, null, "lobby", null, false, false);
		}
	}
    
	private void OnDestroy()
	{
		if (Button != null)
		{
			Button.OnClick -= Button_OnClick;
		}
	}
}
