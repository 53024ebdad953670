/*
 * Gift dialog that fetches pending gift requests and then shows either the inbox of received gifts
 * or the send-gifts panel. Init chooses the panel inside the request callback. The inbox is given
 * OnSendGift, so accepting gifts can switch the view to sending. Opening the send panel also logs
 * the ids of playing and suggested friends. Close logs a cancel event named after whichever panel
 * is active.
 */
using Talvirio;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class FBGiftDialog : DialogView
{
    public enum Page { DEFAULT, GIFTING, INBOX }

    public MFSDialog Mfs;
    public FBGiftInbox Inbox;

    private Action<int> OnGiftOpened;

    //------------------------------------------------------------------------
    // Main Functions
    //------------------------------------------------------------------------

    public void Start()
    {
        // Makes sure PendingGiftSends exists, since the inbox's gift-back step prunes and filters
        // it.
        if (UserManager.Instance.User.PendingGiftSends == null)
        {
            UserManager.Instance.User.PendingGiftSends = new Dictionary<string, DateTime>();
        }
    }


    public void Init(Action<int> onGiftOpened, Page page = Page.DEFAULT, bool force_page = false)
    {
        OnGiftOpened = onGiftOpened;

        FacebookManager.Instance.GetRequests((requests) =>
        {
            if (requests == null)
            {
                requests = new List<FBRequest>();
            }

            // send gifts page 
            bool isSendGifts = false;
            if (force_page)
            {
                // When forced, only GIFTING opens the send panel; DEFAULT and INBOX both show the
                // inbox.
                isSendGifts = page == Page.GIFTING;
            }
            else
            {
                // When not forced, DEFAULT opens the send panel only when there are no requests
                // and CanGetGiftFromRocket is false. For example, DEFAULT with two requests shows
                // the inbox.
                isSendGifts = (page == Page.DEFAULT && !UserManager.Instance.CanGetGiftFromRocket() && requests.Count == 0)
                    || page == Page.GIFTING;
            }

            // Set up the main display
            if (isSendGifts)
            {
                MFSOpenStats();

                if (Inbox != null && Inbox.gameObject != null)
                {
                    Inbox.gameObject.SetActive(false);
                }

                if (Mfs == null || Mfs.gameObject == null) { return; }
                Mfs.gameObject.SetActive(true);
                Mfs.Init();
            }
            // inbox view
            else
            {
                if (Inbox == null || Inbox.gameObject == null) { return; }
                Inbox.gameObject.SetActive(true);
                Inbox.ClearDisplay();

                //stats
                StatsManager.Instance.QuickEvent("acceptGiftsDialogView");

                //load up the appfriends in case someone shared requests before loading facebook login
                if (FacebookManager.Instance.LocalUser == null ||
                    FacebookManager.Instance.LocalUser.Friends == null)
                {
                    // Friends are loaded first so the inbox can match request senders to names and
                    // pictures. If the loaded user has no friends, Populate is never called and
                    // the inbox stays in the loading state set by ClearDisplay.
                    FacebookManager.Instance.LoadRemoteOrCachedUser((user) =>
                    {
                        if (Inbox != null && Inbox.gameObject != null &&
                            user != null && user.Friends != null)
                        {
                            Inbox.Populate(requests, user.Friends, OnSendGift, OnGiftOpened);
                        }
                    });
                }
                else
                {
                    Inbox.Populate(requests, FacebookManager.Instance.LocalUser.Friends, OnSendGift, OnGiftOpened);
                }

                if (Mfs != null && Mfs.gameObject != null)
                {
                    Mfs.gameObject.SetActive(false);
                }
            }
        }, true);
    }

    private void MFSOpenStats()
    {
        FacebookManager.Instance.GetAppFriends((appFriends) =>
        {
            FacebookManager.Instance.GetNonAppFriends((nonAppFriends) =>
            {
                // Nothing is logged when the non-app friend list is null.
                if (nonAppFriends == null)
                {
                    return;
                }
                StatsManager.Instance.LogEvent("sendGiftsDialogView", new Dictionary<string, object>{
                        { "playingfriends", (appFriends.Select(f=>f.Id).ToList())},
                        { "suggestedFriends", (nonAppFriends.Select(f=>f.Id).ToList() )}
                    });
            });
        });
    }


    /// <summary>
    /// Handed to the inbox, which calls it after accepting gifts, switching this dialog to the send
    /// panel.
    /// </summary>
    private void OnSendGift()
    {
        MFSOpenStats();
        Inbox.gameObject.SetActive(false);
        Mfs.gameObject.SetActive(true);
        Mfs.Init();
    }

    public override void Close()
    {
        // The on-screen keyboard is dismissed by deselecting the search box before the dialog
        // closes.
        if (TouchScreenKeyboard.visible)
        {
            Mfs.SearchBox.InputDeselected();
        }
        StatsManager.Instance.QuickEvent(Mfs.gameObject.activeSelf ? "sendGiftsDialogCancel" : "acceptGiftsDialogCancel");
        base.Close();
    }
}
