/*
 * Lets the player pick Facebook friends to send gifts or invites to, from a Playing list of app
 * friends, a Suggested list of non-app friends, or a local search. Init clears the scroll area and
 * picks a list; each list arrives at Populate, which builds one cell per friend not already sent
 * to. Checkbox toggles keep SelectedFriends in step with the cells and drive the send-all button's
 * state; sends record recipients in the user's PendingGiftSends, which Start prunes to entries
 * under a day old and Populate uses to leave those friends out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class MFSDialog : MonoBehaviour {
    // View params
    public tk2dUIScrollableArea ScrollArea;
    public GameObject NoFriendsDisplay;
    public tk2dUIToggleButton SelectAllToggle;
    public tk2dUIToggleButton PlayingToggle;
    public tk2dUIToggleButton SuggestedToggle;
    public tk2dUITextInput SearchBox;
    public tk2dUIItem SendAllButton;

    public FBFriendCell FriendCellPrefab;
    public GameObject Loading;

    // MFS params
    private List<FBFriendCell> FriendCells;

    /// <summary>
    /// Friends whose checkboxes are on; read by the send-all button.
    /// </summary>
    private List<FBUser> SelectedFriends;
    /// <summary>
    /// The filtered, capped list shown by the last Populate that got past its checks; used to tell
    /// when every shown friend is selected.
    /// </summary>
    private List<FBUser> PopulatedFriends;
    private OpenGraphGift GiftConfig;

    void Start() {
        if (SendAllButton != null) {
            SendAllButton.OnClick += SendButton_OnClick;
        }

        FacebookGiftConfig gifts = PlatformConstants.GetConfig<FacebookGiftConfig>();
        if (gifts != null) {
            // Only the first configured gift is used for every send.
            GiftConfig = gifts.Gifts[0];
        }

        if (NoFriendsDisplay != null && PlayingToggle.IsOn) {
            NoFriendsDisplay.SetActive(false);
        }

        SelectedFriends = new List<FBUser>();
        // Keeps only sends made less than one day ago; older entries are dropped so those friends
        // show up in lists again.
        UserManager.Instance.User.PendingGiftSends = UserManager.Instance.User.PendingGiftSends.Where(pair => Util.DaysSinceDate(pair.Value) < 1).ToDictionary(pair => pair.Key, pair => pair.Value);
    }

    public void SelectAllOnToggle(tk2dUIToggleButton obj) {
        // Turning on only ticks the cells; SelectedFriends is cleared explicitly just in the off
        // branch, and otherwise holds whatever Checkbox_OnToggle has added.
        if (SelectAllToggle.IsOn) {
            foreach (FBFriendCell cell in FriendCells) {
                cell.Checkbox.IsOn = true;
            }
            SelectAllToggle.IsOn = true;
        } else {
            foreach (FBFriendCell cell in FriendCells) {
                cell.Checkbox.IsOn = false;
            }
            SelectedFriends.Clear();
            SelectAllToggle.IsOn = false;
        }
        
        EnableSendButton(SelectedFriends.Count > 0);
    }

    void SendButton_OnClick() {
        if (SelectedFriends.Count == 0) {
            return;
        }

        // Recipients are the selected friends' ids, e.g. three ticked cells give three ids and a
        // logged count of 3.
        string[] toRecipients = SelectedFriends.Select(f => f.Id).ToArray();
        if (GiftConfig != null) {
            StatsManager.Instance.LogEvent("sendGiftAllClick", new Dictionary<string, object>() {
                {"displayToggle", PlayingToggle.IsOn ? "playing" : "suggested"},
                {"selectToggle", SelectAllToggle.IsOn ? 1 : 0},
                {"searchActive", string.IsNullOrEmpty(SearchBox.Text) ? 0 : 1},
                {"friendIds", toRecipients}
            }, false, 0L, false, toRecipients.Length);

            FacebookManager.Instance.SendGift(GiftConfig.ObjectId, GiftConfig.Message, toRecipients, GiftConfig.Title, GiftConfig.Data, () => {
                foreach (string id in toRecipients) {
                    // Marked pending only after the send succeeds, so the refreshed list drops
                    // these friends.
                    UserManager.Instance.User.PendingGiftSends[id] = DateTime.Now;
                    SelectAllToggle.IsOn = false;
                    ConditionallySetDefaultList();
                }
            });
        }
    }

    void ClearContent() {
        if (ScrollArea == null) {
            return;
        }

        if (ScrollArea.contentContainer == null) {
            return;
        }

        // Selection is reset along with the cells, since the cells it refers to are about to be
        // destroyed.
        SelectedFriends = new List<FBUser>();

        if (Loading != null) {
            Loading.SetActive(true);
        }

        // Destroy takes effect at the end of the frame, so childCount stays the same while this
        // loop walks the children.
        for (int i = 0; i < ScrollArea.contentContainer.transform.childCount; i++) {
            Destroy(ScrollArea.contentContainer.transform.GetChild(i).gameObject);
        }

        // remove from events
        if (FriendCells != null) {
            foreach (FBFriendCell cell in FriendCells) {
                if (cell.Checkbox != null) {
                    // Detached so destroyed cells no longer feed Checkbox_OnToggle.
                    cell.Checkbox.OnToggle -= Checkbox_OnToggle;
                }
            }
        }
    }
    
    public void Init() {
        ClearContent();
        SearchBox.enabled = true;
        // The list fills in asynchronously through Facebook callbacks; the send button stays
        // disabled until something is ticked.
        ConditionallySetDefaultList();
        EnableSendButton(false);
    }

    public void Populate(List<FBUser> tabUsers) {
        ClearContent();

        if (Loading != null) {
            Loading.SetActive(false);
        }

        SelectAllToggle.IsOn = false;

        // NOTE: Can't specify a default parameter (e.g.: bool isInvite = true) because this function
        // is called from some system callback with one parameter.
        UpdateSendText(SuggestedToggle.IsOn);

        EnableSendButton(false);

        if (FriendCellPrefab == null) {
            Debug.LogError("No FriendCellPrefab assigned in MFSDialog");
            return;
        }
        
        if (ScrollArea == null || ScrollArea.contentContainer == null) {
            Debug.LogError("No content container in scroll area in MFSDialog");
            return;
        }
        
        // Friends already sent to within the pruned window are left out and at most 50 are shown;
        // e.g. 80 friends with 5 pending give the first 50 of the remaining 75.
        PopulatedFriends = tabUsers.Where(u => !UserManager.Instance.User.PendingGiftSends.ContainsKey(u.Id)).Take(50).ToList();
        // The empty-state display appears only on the Playing tab.
        if (PopulatedFriends.Count == 0) {
            if (NoFriendsDisplay != null && PlayingToggle.IsOn) {
                NoFriendsDisplay.SetActive(true);
            }
            return;
        }

        FriendCells = new List<FBFriendCell>();
        
        for (int i = 0; i < PopulatedFriends.Count; i++) {

            FBUser fbFriend = PopulatedFriends[i];
            FBFriendCell row = (FBFriendCell)Instantiate(FriendCellPrefab, Vector3.zero, Quaternion.identity);
            // The callback captures this iteration's row, so each cell's gift button sends to its
            // own friend.
            row.Populate(fbFriend, () => { SendGiftCallback(row); }, SuggestedToggle.IsOn); // only suggested don't have the gift button
            
            row.transform.parent = ScrollArea.contentContainer.transform;
            // Rows are 60 units apart starting at -30: the first three sit at y = -30, -90 and
            // -150.
            row.transform.localPosition = new Vector3(0, i * -60 - 30);

            // hook up events
            if (row.Checkbox != null) {
                row.Checkbox.OnToggle += Checkbox_OnToggle;
            }

            FriendCells.Add(row);
        }

        ScrollArea.Value = 0;
        // Scroll length is trimmed by one row height of 60 from the measured content.
        ScrollArea.ContentLength = ScrollArea.MeasureContentLength() - 60;
    }

    public void ClearButtonPressed() {
        // reset the search field and re-populate
        SearchBox.Text = string.Empty;
        ConditionallySetDefaultList();
    }

    public void OnSearch() {
        // search off of the friends we have locally
        if (string.IsNullOrEmpty(SearchBox.Text)) {
            ConditionallySetDefaultList();
        } else {         
            SuggestedToggle.IsOn = false;
            PlayingToggle.IsOn = false;
            // A search clears both tab toggles, so the search results belong to neither tab.
            Populate(FacebookManager.Instance.LocalUser.SearchFriends(SearchBox.Text));
        }
    }

    private void ConditionallySetDefaultList() {
        if (SearchBox != null && !string.IsNullOrEmpty(SearchBox.Text)) {
            Populate(FacebookManager.Instance.LocalUser.SearchFriends(SearchBox.Text));
            return;
        }
        // Opens the Playing tab when at least one app friend has no pending send, otherwise the
        // Suggested tab; a null list leaves the view as it is.
        FacebookManager.Instance.GetAppFriends(list => {
            if (list != null) {
                if (list.Count > 0) {
                    if (list.Exists(u => !UserManager.Instance.User.PendingGiftSends.ContainsKey(u.Id))) {
                        PlayingOnToggle();
                        return;
                    }
                }
                
                SuggestedOnToggle();
            }
        });
    }

    public void InviteMoreClicked() {
        SuggestedOnToggle();
    }

    public void PlayingOnToggle(tk2dUIToggleButton obj = null) {

        SearchBox.Text = string.Empty;
        SuggestedToggle.IsOn = false;
        PlayingToggle.IsOn = true;
        FacebookManager.Instance.GetAppFriends(Populate);
    }

    public void SuggestedOnToggle(tk2dUIToggleButton obj = null) {

        SearchBox.Text = string.Empty;
        if (NoFriendsDisplay != null) {
            NoFriendsDisplay.SetActive(false);
        }

        SuggestedToggle.IsOn = true;
        PlayingToggle.IsOn = false;
        FacebookManager.Instance.GetNonAppFriends(Populate);
    }

    /// <summary>
    /// Runs from a cell's own gift button: the friend is marked pending before the send is
    /// attempted, so they are left out of later lists either way, and is deselected at once without
    /// waiting for the send.
    /// </summary>
    void SendGiftCallback(FBFriendCell cell) {
        // Mark this id with a send date in the pending send dictionary
        UserManager.Instance.User.PendingGiftSends[cell.User.Id] = DateTime.Now;

        StatsManager.Instance.LogEvent("sendGiftSingleClick", new Dictionary<string, object>() {
            {"displayToggle", PlayingToggle.IsOn ? "playing" : "suggested"},
            {"searchActive", string.IsNullOrEmpty(SearchBox.Text) ? 0 : 1},
            {"friendId", cell.User.Id}
        });

        // The send is skipped when no gift config was loaded, like the send-all path.
        if (GiftConfig != null) {
            FacebookManager.Instance.SendGift(GiftConfig.ObjectId, GiftConfig.Message, new string[] { cell.User.Id }, GiftConfig.Title, GiftConfig.Data, () => {
                // On success the friend leaves the shown list and its cell is removed with the
                // rows below moved up.
                if (PopulatedFriends.Contains(cell.User)) {
                    PopulatedFriends.Remove(cell.User);
                }
                ClearCell(cell);
            });
        }

        if (SelectedFriends.Contains(cell.User)) {
            SelectedFriends.Remove(cell.User);
        }
    }

    void ClearCell(FBFriendCell cell, bool animate = true) {
        if (cell == null || FriendCells == null) {
            return;
        }

        // A cell not in the list, e.g. one already removed, is ignored.
        int index = FriendCells.IndexOf(cell);
        if (index < 0) {
            return;
        }

        FriendCells.Remove(cell);
        Destroy(cell.gameObject);

        if (FriendCells.Count == 0) {
            return;
        }
        
        if (!animate) {
            return;
        }

        // move all of the cells below this one up one slot
        for (int i = index; i < FriendCells.Count; i++) {
            // After the removal each following cell has shifted down one index, so it takes the
            // slot it now indexes; removing index 1 of four moves the last two to y = -90 and
            // -150.
            FBFriendCell fbFriendCell = FriendCells[i];
            if (fbFriendCell == null || fbFriendCell.transform == null) {
                continue;
            }
            fbFriendCell.transform.localPosition = new Vector3(0, i * -60 - 30);
        }
    }

    void Checkbox_OnToggle(tk2dUIToggleButton obj) {
        FBFriendCell selectedCell = FriendCells.FirstOrDefault(c => c.Checkbox == obj);
        if (selectedCell == null) {
            return;
        }

        if (obj.IsOn) {
            SelectedFriends.Add(selectedCell.User);
            // Select-all turns on once every shown friend is ticked, e.g. 3 of 3, and goes off
            // whenever one is unticked.
            SelectAllToggle.IsOn = SelectedFriends.Count == PopulatedFriends.Count;
        } else {
            SelectedFriends.Remove(selectedCell.User);
            SelectAllToggle.IsOn = false;
        }

        EnableSendButton(SelectedFriends.Count > 0);
    }

    /// <summary>
    /// A true isInvite, as passed on the Suggested tab, labels the button for invites, otherwise
    /// for gifts.
    /// </summary>
    void UpdateSendText(bool isInvite) {
        if (SendAllButton != null) {
            // The label changes only while the button object is active.
            if (SendAllButton.gameObject != null && SendAllButton.gameObject.activeSelf) {
                tk2dTextMesh sendTextMesh = SendAllButton.GetComponentInChildren<tk2dTextMesh>();
                if (sendTextMesh != null) {
                    // NOTE: The button is disabled by default in the game object, so it is impossible to 
                    // compare isInvite parameter with SuggestedToggle.IsOn status of the UI, since it may not be set to
                    // required value yet at this moment.
                    sendTextMesh.text = isInvite ? "SEND INVITES" : "SEND GIFTS";
                }
            }
        }
    }

    void EnableSendButton(bool enable) {
        string spriteName = enable ? "ui_button_chrome_green" : "ui_button_chrome_gray";

        if (SendAllButton != null) {
            // The collider gates clicks, and the green or gray sprite shows the same state.
            SendAllButton.GetComponent<Collider>().enabled = enable;

            tk2dSlicedSprite sendBtnSprite = SendAllButton.GetComponentInChildren<tk2dSlicedSprite>();
            if (sendBtnSprite != null) {
                sendBtnSprite.SetSprite(spriteName);
            }
        }
    }
}
