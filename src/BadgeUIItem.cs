/*
 * Renders one badge cell. Init tilts the icon by an angle chosen from its grid index and loads the
 * badge image. It then shows exactly one of three things: the completion date, "Failed", or, for
 * an unfinished challenge found in the manager's list, a progress bar with a dimmed icon. Button
 * clicks are forwarded through OnClick.
 */
using System.Linq;
using UnityEngine;

public class BadgeUIItem : MonoBehaviour
{
	public tk2dSprite Icon;
	public tk2dTextMesh FinishedDateText;
	public LoadingBar ProgressBar;
	public tk2dUIItem Button;
	public event System.Action OnClick;

	private Engine.ChallengeData ChallengeDataObj;

	/// <summary>
	/// Tilt angles in degrees, picked by index % 8, so index 9 gets 0.4.
	/// </summary>
	private float[] badgeAngles = { -2.3f, 0.4f, -3.1f, 1.2f, 2.5f, -3.1f, 1.5f, -1.9f };

	void Awake()
	{
		Button.OnClick += Button_OnClick;
	}

	void Start()
	{

	}

	public void Init(Engine.ChallengeData data, int index)
	{
		ChallengeDataObj = data;

		if (ChallengeDataObj.Badge != null)
		{
			float angle = badgeAngles[index % badgeAngles.Length];
			Icon.gameObject.transform.localRotation = Quaternion.Euler(0, 0, angle);
			ChallengeManager.Instance.DisplayChallengeImage(ChallengeDataObj.Badge, Icon);
		}

		// Both are hidden first, so each branch below turns on only what its state needs.
		ProgressBar.gameObject.SetActive(false);
		FinishedDateText.gameObject.SetActive(false);

		if (data.Completed)
		{
			FinishedDateText.gameObject.SetActive(true);
			FinishedDateText.text = data.CompletedTime.ToString("MM/dd/yy");
		}
		else if (data.Failed)
		{
			FinishedDateText.gameObject.SetActive(true);
			FinishedDateText.text = "Failed";
		}
		else
		{
			// Show progress for active challenge
			System.Collections.Generic.List<Challenge> foundChallenges = ChallengeManager.Instance.GetChallenges().Where(ch => ch.Key == data.Key).ToList();
			// If no challenge matches the key, neither the date nor the bar is shown.
			if (foundChallenges.Count > 0)
			{
				Challenge foundChallenge = foundChallenges[0];

				double goal = ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, foundChallenge);
				double progress = data.Progress;

				ProgressBar.gameObject.SetActive(true);
				// For example, a progress of 3 against a goal of 10 shows "3 / 10" and fills the
				// bar to 0.3.
				ProgressBar.Text = progress + " / " + goal;
				ProgressBar.Value = (float)(progress / goal);

				// An alpha of about 0.28 fades the icon of an unfinished badge.
				Icon.color = new UnityEngine.Color(1, 1, 1, 0.2784314f);
			}
		}
	}

	private void Button_OnClick()
	{
		if (OnClick != null)
			OnClick();
	}
}
