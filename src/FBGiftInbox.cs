/*
 * Inbox panel listing received gifts as a vertical stack of cells, with an optional gift from
 * CanGetGiftFromRocket at the top, a credit total and an accept-all button. ClearDisplay empties
 * the list and shows loading. Populate checks its prefabs and container, builds the cells and
 * stores the callbacks. AcceptAllButton_OnClick then grants every gift, deletes the requests,
 * saves, logs, and can send gifts back. Gift-back skips friends recorded in User.PendingGiftSends
 * less than a day ago.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FBGiftInbox : MonoBehaviour
{
    /// <summary>
    /// Vertical distance between cells in scroll-content units; each row sits one step below the
    /// previous one.
    /// </summary>
    private static int CellSpaceY = 60;
    
    public tk2dUIItem AcceptAllButton;
    public tk2dUIToggleButton SendGiftsToggle;
    public tk2dTextMesh TotalReward;
    public tk2dUIScrollableArea ScrollArea;
    public FBGiftCell GiftCellPrefab;
    public RocketGiftCell RocketGiftCellPrefab;
    
    private List<FBGiftCell> GiftCells;
    private Action OnSendGifts;
    private Action<int> OnOpenGift;
    private FacebookGiftConfig Config;
    /// <summary>
    /// First entry of Config.Gifts; it stays null when the config or its list is missing, and then
    /// gift-back is skipped.
    /// </summary>
    private OpenGraphGift GiftConfig;

    public GameObject Loading;

    //------------------------------------------------------------------------
    // Main Functions
    //------------------------------------------------------------------------

    void Start()
    {
        if (AcceptAllButton != null)
        {
            AcceptAllButton.OnClick += AcceptAllButton_OnClick;
        }
        Config = PlatformConstants.GetConfig<FacebookGiftConfig>();
        if (Config == null)
        {
            Debug.LogWarning("FacebookGiftConfig not defined. Unable to send gifts");
        }
        else if (Config.Gifts != null && Config.Gifts.Count > 0)
        {
            GiftConfig = Config.Gifts[0];
        }
    }

    /// <summary>
    /// Resets the panel to a loading state, with a zero total and a disabled accept-all button.
    /// </summary>
    public void ClearDisplay()
    {
        TotalReward.text = "0";
        EnableAcceptAllButton(false);
        if (Loading != null)
        {
            Loading.SetActive(true);
        }

        if (GiftCells == null || GiftCells.Count == 0)
        {
            return;
        }

        foreach (FBGiftCell cell in GiftCells)
        {
            // Cells are destroyed and the list is cleared below. Populate replaces the list
            // afterwards.
            Destroy(cell.gameObject);
        }
        GiftCells.Clear();
    }

    public void Populate(List<FBRequest> requests, List<FBUser> friends, Action onSendGifts, Action<int> onOpenGift)
    {
        if (GiftCellPrefab == null)
        {
            Debug.LogError("GiftCellPrefab not defined in FacebookGiftDialog");
            // These early returns invoke OnSendGifts as stored by an earlier Populate, if any,
            // because the new callbacks are assigned only after the checks pass.
            if (OnSendGifts != null)
            {
                OnSendGifts();
            }
            return;
        }

        if (RocketGiftCellPrefab == null)
        {
            Debug.LogError("RocketGiftCellPrefab not defined in FacebookGiftDialog");
            if (OnSendGifts != null)
            {
                OnSendGifts();
            }
            return;
        }

        if (ScrollArea == null || ScrollArea.contentContainer == null)
        {
            Debug.LogError("ContentContainer for the scroll area is invalid");
            if (OnSendGifts != null)
            {
                OnSendGifts();
            }
            return;
        }

        if (friends == null)
        {
            if (OnSendGifts != null)
            {
                OnSendGifts();
            }
            return;
        }

        ClearDisplay();

        OnSendGifts = onSendGifts;
        OnOpenGift = onOpenGift;
        GiftCells = new List<FBGiftCell>();

        bool isRequestGift = requests != null && requests.Count > 0;
        bool isRocketGift = UserManager.Instance.CanGetGiftFromRocket();
        // Moves request cells down one slot when the rocket cell takes the top position.
        int NumExtraCells = isRocketGift ? 1 : 0;

        // Add the rocket gift cell
        if (isRocketGift)
        {
            RocketGiftCell rocketGiftCell = Instantiate(RocketGiftCellPrefab, Vector3.zero, Quaternion.identity) as RocketGiftCell;
            if (rocketGiftCell != null)
            {
                rocketGiftCell.transform.parent = ScrollArea.contentContainer.transform;
                rocketGiftCell.transform.localPosition = Vector3.zero;
                // The rocket cell is not added to GiftCells; accept-all grants its gift through
                // CanGetGiftFromRocket instead.
                rocketGiftCell.Populate(null, null);
            }
            else // don't include in Accept All by clearing bool
            {
                isRocketGift = false;
                NumExtraCells = 0;
            }
        }

        // Set up the facebook cells
        if (isRequestGift)
        {
            for (int i = 0; i < requests.Count; i++)
            {
                string userId = requests[i].From.Id;

                FBGiftCell giftCell = Instantiate(GiftCellPrefab, Vector3.zero, Quaternion.identity) as FBGiftCell;
                if (giftCell == null)
                {
                    continue;
                }
                giftCell.transform.parent = ScrollArea.contentContainer.transform;
                // Example: with the rocket cell and three requests, the rows sit at y 0, -60, -120
                // and -180.
                giftCell.transform.localPosition = new Vector3(0, (i + NumExtraCells) * -CellSpaceY);

                // A sender missing from the friends list gives a null friend, which the cell shows
                // under a generic name.
                FBUser friend = friends.FirstOrDefault(f => f.Id == userId);
                giftCell.Populate(requests[i], friend);
                GiftCells.Add(giftCell);
            }
        }

        // Set Total Reward
        if (TotalReward != null)
        {
            // Counts every request, including any whose cell failed to instantiate. Example: a
            // rocket gift plus three requests with a BasicGift count of 100 gives 400.
            int numGifts = isRocketGift ? 1 : 0; // count rocket gift
            if (requests != null)
            {
                numGifts += requests.Count;
            }
            TotalReward.text = Util.CreditFormat((numGifts * (int)UserManager.Instance.User.LastBundleConfig.GetGift("BasicGift").Count));
        }

        if (Loading != null)
        {
            Loading.SetActive(false);
        }

        EnableAcceptAllButton(true);

        // Measured after all cells are placed, so the scroll range covers the whole list.
        ScrollArea.ContentLength = ScrollArea.MeasureContentLength();
    }

    private void AcceptAllButton_OnClick()
    {
        // Nothing to accept when there is no rocket gift and no request cells.
        if (!UserManager.Instance.CanGetGiftFromRocket() && (GiftCells == null || GiftCells.Count == 0))
        {
            return;
        }

        List<string> friendIds = new List<string>();
        int numGifts = 0;

        // Request-Based Gifts
        if (GiftCells != null)
        {
            // Iterates a copy, so the loop does not depend on GiftCells staying unchanged during
            // its calls.
            List<FBGiftCell> copyGiftCells = new List<FBGiftCell>(GiftCells);
            foreach (FBGiftCell cell in copyGiftCells)
            {
                FBRequest request = cell.Request;
                if (request == null)
                {
                    continue;
                }
                if (request.From != null && !string.IsNullOrEmpty(request.From.Id))
                {
                    friendIds.Add(request.From.Id);
                }
                // Each cell with a request grants one BasicGift, then deletes that request by id.
                UserManager.Instance.User.UpdateResource(UserManager.Instance.User.LastBundleConfig.GetGift("BasicGift"));
                numGifts++;
                FacebookManager.Instance.DeleteRequest(request.Id);
            }
        }

        // Saved after the request gifts are granted and before the rocket gift below is added.
        UserManager.Instance.Save(true);

        if (OnOpenGift != null)
        {
            OnOpenGift(0);
        }

        // numEvents counts one per sender id plus one for the rocket gift. CanGetGiftFromRocket is
        // read here, before the ClaimedGiftFromRocket call below.
        StatsManager.Instance.LogEvent("acceptGiftsCollectAll", new Dictionary<string, object>() { 
            {"giftBackToggle", SendGiftsToggle.IsOn ? 1 : 0 }, {"friendIds", friendIds }, { "giftFromRocket", UserManager.Instance.CanGetGiftFromRocket() } }, numEvents: friendIds.Count + (UserManager.Instance.CanGetGiftFromRocket() ? 1 : 0));

        // Rocket Gifts
        if (UserManager.Instance.CanGetGiftFromRocket())
        {
            numGifts++;
            UserManager.Instance.User.UpdateResource(UserManager.Instance.User.LastBundleConfig.GetGift("BasicGift"));
            UserManager.Instance.ClaimedGiftFromRocket();
        }

        // Reports the credits gained from all accepted gifts, e.g. 4 gifts with a count of 100
        // report 400.
        StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "GiftAccept", numGifts * (int)UserManager.Instance.User.LastBundleConfig.GetGift("BasicGift").Count);

        // Gift Back
        if (SendGiftsToggle.IsOn && friendIds.Count > 0 && GiftConfig != null)
        {
            // Duplicate senders are merged so each friend is sent at most one gift back.
            string[] friendIdsArray = friendIds.Distinct().ToArray();

            // Remove users that have received gifts in the last day
            UserManager.Instance.User.PendingGiftSends = UserManager.Instance.User.PendingGiftSends
                .Where(pair => Util.DaysSinceDate(pair.Value) < 1)
                .ToDictionary(pair => pair.Key, pair => pair.Value);

            // Filter out the users that have received gifts in the last day
            string[] validFriends = friendIdsArray.Where(id => !UserManager.Instance.User.PendingGiftSends.ContainsKey(id)).ToArray();
            // Example: senders a, a and b, where b was sent a gift five hours ago, give distinct a
            // and b. The entry for b survives the one-day prune, so only a is sent a gift.
            if (validFriends.Length > 0)
            {
                FacebookManager.Instance.SendGift(GiftConfig.ObjectId, GiftConfig.Message, validFriends, GiftConfig.Title, GiftConfig.Data, () =>
                {
                    foreach (string id in validFriends)
                    {
                        // Timestamps are recorded only when the send's completion callback runs.
                        UserManager.Instance.User.PendingGiftSends[id] = DateTime.Now;
                    }
                });
            }
        }

        if (OnSendGifts != null)
        {
            // In the gift dialog this switches the view to the send panel.
            OnSendGifts();
        }
    }

    public void EnableAcceptAllButton(bool enable)
    {
        // The collider enables clicks, and the sliced sprite switches between green and gray, as
        // with the email submit button.
        string buttonSprite = enable ? "ui_button_chrome_green" : "ui_button_chrome_gray";

        //Inputs on/off are handled via OnClick callbacks in the editor.
        AcceptAllButton.GetComponent<Collider>().enabled = enable;
        tk2dSlicedSprite acceptAllButtonSprite = AcceptAllButton.GetComponentInChildren<tk2dSlicedSprite>();
        if (acceptAllButtonSprite)
        {
            acceptAllButtonSprite.SetSprite(buttonSprite);
        }
    }
}
