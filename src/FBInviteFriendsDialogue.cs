/*
 * Shows the player's Facebook friends in a scrollable list and lets the player send app invites.
 * Start wires the buttons and launches Populate. Populate clears old cells, shows the loading
 * indicator, queries the Graph API friends edge and waits frame by frame for the callback. Each
 * friend dictionary becomes a cell stacked downward, and the scroll area's content length is
 * measured afterwards, or set to zero when there are no friends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;

public class FBInviteFriendsDialogue : DialogView {

	public tk2dUIItem CloseButton;
	public tk2dUIItem InviteFriendsButton;
	public tk2dUIScrollableArea ScrollArea;
	public FacebookFriendCell FacebookFriendCellPrefab;
	private List<FacebookFriendCell> FacebookFriendCells;
	public GameObject Loading;
	
	/// <summary>
	/// Vertical spacing between stacked friend cells: cell i sits at y = -120 * i, so the third
	/// cell (i = 2) sits at -240.
	/// </summary>
	private static int CellSpaceY = 120;
	
	// Use this for initialization
	void Start () {
		if(CloseButton != null)
			CloseButton.OnClick += Close;

		if(InviteFriendsButton != null)
			InviteFriendsButton.OnClick += InviteFriends;
		
		StartCoroutine(Populate());
	}
	
	//--------------------------
	// Public
	//--------------------------
	
	public void ClearDisplay()
	{
		if (FacebookFriendCells == null || FacebookFriendCells.Count == 0)
			return;
		
		foreach (FacebookFriendCell cell in FacebookFriendCells) {
			if (cell != null)
            	Destroy (cell.gameObject);
		}
	}
	
	//--------------------------
	// Private
	//--------------------------
	
	IEnumerator Populate()
	{
		ClearDisplay ();
		
		string query = "/me/friends";
		
		List<object> friendsList = null;
		bool loading = true;
		Loading.SetActive (true);
		FB.API(query, HttpMethod.GET, result => {
			
			var dict = Facebook.MiniJSON.Json.Deserialize(result.RawResult) as Dictionary<string, object>;
			// A response that is missing, is not a dictionary or has no "data" key leaves
			// friendsList null, which later counts as having no friends.
			if (dict != null && dict.ContainsKey("data"))
				friendsList = dict["data"] as List<object>;
			
			loading = false;
			
		});
		
		while (loading) {
			yield return null;
		}
		
		FacebookFriendCells = new List<FacebookFriendCell>();
		
		bool hasFriends = friendsList != null && friendsList.Count > 0;
		if (hasFriends) {
			for (int i = 0; i < friendsList.Count; i++)
			{
				var dict = (Dictionary<string, object>) friendsList[i];
				FacebookFriendCell cell = Instantiate(FacebookFriendCellPrefab, Vector3.zero, Quaternion.identity) as FacebookFriendCell;
				// A failed cast skips this friend without adding a cell, but later cells still
				// position by i, so a gap is left in its place.
				if(cell == null)
					continue;
				
				cell.transform.parent = ScrollArea.contentContainer.transform;
				cell.transform.localPosition = new Vector3(0, i * -CellSpaceY);
				cell.Populate(dict);
				
				FacebookFriendCells.Add(cell);
			}
			ScrollArea.ContentLength = ScrollArea.MeasureContentLength ();
		} else {
			ScrollArea.ContentLength = 0f;
		}
		
		Loading.SetActive (false);

	}

	void InviteFriends(){

		string title = "Come play Viva Slots with me and win huge jackpots!";

		List<object> excludeExistingUsers = new List<object> ();
		// The "app_non_users" filter limits the request dialog to friends who do not already use
		// the app.
		excludeExistingUsers.Add ("app_non_users");
		FB.AppRequest(
			title,
			null,
			excludeExistingUsers,
			null,
			null,
			null,
			null,
			(IAppRequestResult result) => {
				// The result is only logged, and nothing else reacts to whether invites were sent.
				Debug.Log(result.RawResult);
			});


	}
}
