using UnityEngine;
using Holoville.HOTween;
using Engine;
using System.Collections.Generic;

public class ForceUpdate
{
	/* this class is for the force update modal that can be enabled remotely via the admin portal
	 * the basic idea is that a user will see a modal that directs them to the app store in order to update
	 * modal will only be re-opened a number of times per session as defined by ViewCount
	 * TargetVersion is checked at some point in the user's life, determining whether or not they have in-fact updated -- if they have then their Views are reset to 0
	 */
	public string TargetVersion;
	public int UpgradeBonus;
	public int ViewCount; // number of times the user can view the modal per session
	public string ViewPattern; // 'Odd' -- every odd day, 'Even' -- every even day
	public Dictionary<string, string> AssetDictionary;

	/// <summary>
	/// The constructor has side effects. It may pay out a pending bonus through CheckForUpdate,
	/// then overwrite the stored target and bonus with this campaign's values. Views are set to 0
	/// only when no count is stored.
	/// </summary>
	public ForceUpdate (string target, int bonus = 0, int views = 3, string pattern = null, Dictionary<string, string> assetDictionary = null)
	{
		TargetVersion = target;
		UpgradeBonus = bonus;
		ViewCount = views;
		ViewPattern = pattern;
		AssetDictionary = assetDictionary;
		CheckForUpdate();
		if (UserManager.Instance.User != null) 
		{
			if (!UserManager.Instance.User.Resources.ContainsKey("ForceUpdateViews")) ResetViews();
			ResetTarget();
			ResetBonus();
		}
	}

	/// <summary>
	/// When the running version is at least the stored target, the bonus is paid once and the
	/// stored target, views and bonus are removed.
	/// </summary>
	public static void CheckForUpdate()
	{
		if (UserManager.Instance.User != null)
		{
			if (UserManager.Instance.User.HasString("TargetVersion"))
			{
                if (IsVersionGreater(PlatformConstants.GAME_VERSION, UserManager.Instance.User.GetString("TargetVersion")))
				{
					//Then they have updated
                    UserManager.Instance.User.UnsetString("TargetVersion"); //stop looking for this version update
                    UserManager.Instance.User.Resources.Remove("ForceUpdateViews");
                    UserManager.Instance.User.Credits += (int)UserManager.Instance.User.GetResource("ForceUpdateBonus").Count;
                    UserManager.Instance.User.Resources.Remove("ForceUpdateBonus");
                 }
			}
		}
	}

	public static bool IsVersionGreater(string a, string b)
	{
		//The point of doing it this way is that it correctly says 1.0 is less than 1.0.1, and it's scalable
		System.Version versionA = new System.Version(a);
		System.Version versionB = new System.Version(b);
		// This returns true for equal versions too, so "1.2" against "1.2" counts as updated.
		// System.Version throws on strings it cannot parse.
		return versionA >= versionB;
	}

	public void ResetViews()
	{
		UserManager.Instance.User.SetResource("ForceUpdateViews", 0);
	}

	public void ResetTarget()
	{
		UserManager.Instance.User.SetString("TargetVersion", TargetVersion);
	}

	public void ResetBonus()
	{
		UserManager.Instance.User.SetResource("ForceUpdateBonus", UpgradeBonus);
	}

	public bool CanShow(int DOY)
	{
		// A ViewCount of -1 means unlimited views.
		if (UserManager.Instance.User.GetResource("ForceUpdateViews").Count >= ViewCount && ViewCount != -1) return false;
		// DOY is a day-of-year number. "Odd" shows on days like 1 and 3. Any other pattern,
		// including null, shows every day.
		switch (ViewPattern)
		{
			case "Even":
				return DOY % 2 == 0;
			case "Odd":
				return DOY % 2 == 1;
		}
		return true;//they probably want to show all the time then
	}
}
