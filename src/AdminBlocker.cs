/*
 * Keeps at most one screen-sized BoxCollider alive: Show creates it on a new GameObject only if it
 * is absent, and Hide destroys it only if it is present, so both can run every frame.
 */
using UnityEngine;

public class AdminBlocker
{
	private const string BLOCKER = "AdminUIBlocker";

	private BoxCollider Blocker;

	public AdminBlocker()
	{
		Blocker = null;
	}

	public void Show()
	{
		if (Blocker == null)
		{
			Blocker = new GameObject("AdminUIBlocker").AddComponent<BoxCollider>();
			Blocker.size = new Vector3(Screen.width, Screen.height, 1f);
			Blocker.transform.position = new Vector3(0f, 0f, 2f);
		}
	}

	public void Hide()
	{
		if (Blocker != null)
		{
			Object.Destroy(Blocker.gameObject);
			Blocker = null;
		}
	}
}
