/*
 * Talks to the Zendesk REST API to submit support requests, list and comment on the user's open
 * tickets, fetch help-center FAQ articles, and open the matching dialogs. Each public request
 * method starts a coroutine on UnityRunner that builds a UnityWebRequest and waits for it. On
 * success the coroutine stores the parsed result in a public field and raises an Action or
 * callback. Failures are only logged, except for ticket loading, which also raises
 * OnTicketsLoadError. The ticket host is chosen on each call from the user's VIP tier, and ticket
 * reads and comments carry Basic credentials built from the registered email and a stored
 * password.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Engine;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Handles the zendesk requests
/// </summary>
public class ZendeskManager
{
    /// <summary>
    /// User string key for the password that GetAuthizationString puts into the Basic credentials.
    /// </summary>
    public const string PASSWORD_KEY = "ZendeskPassword";

    /// <summary>
    /// The single key of the custom-field entry that carries debug data in new requests.
    /// </summary>
    private const string USER_DATA_KEY = "80859887";

    private static ZendeskManager m_instance;

    public List<ZDArticle> Articles = new List<ZDArticle>();
    public Dictionary<string, string> ArticleTextSwaps = new Dictionary<string, string>();
    public string PhoneNumber = string.Empty;

    public List<ZDTicket> Tickets = new List<ZDTicket>();

    /// <summary>
    /// Only CheckAuthError writes this, and it only ever sets it to true.
    /// </summary>
    public bool IncorrectPassword = false;

    /// <summary>
    /// Raised only after a successful fetch, once Articles or Tickets has been replaced, so
    /// subscribers can read the new contents.
    /// </summary>
    public Action OnFAQLoaded;
    public Action OnTicketsLoaded;
    public Action OnTicketsLoadError;

    public ZendeskManager()
    {

    }

    public static ZendeskManager Instance
    {
        get
        {
            if (m_instance == null)
                m_instance = new ZendeskManager();
            return m_instance;
        }
    }

    /// <summary>
    /// Both sections are optional. A missing TextSwaps keeps the previous swaps, and a missing
    /// PhoneNumber keeps the previous number. When TextSwaps is present the swaps are rebuilt from
    /// scratch, and a Text that appears twice makes Dictionary.Add throw.
    /// </summary>
    public void ParseConfig(Dictionary<string, object> config)
    {
        if (config.ContainsKey("ArticleConfig"))
        {
            Dictionary<string, object> articleConfig = config["ArticleConfig"] as Dictionary<string, object>;
            if (articleConfig.ContainsKey("TextSwaps"))
            {
                ArticleTextSwaps = new Dictionary<string, string>();

                List<object> articleTextSwaps = articleConfig["TextSwaps"] as List<object>;
                foreach (var item in articleTextSwaps)
                {
                    Dictionary<string, object> articleTextSwap = item as Dictionary<string, object>;
                    ArticleTextSwaps.Add(articleTextSwap["Text"] as string, articleTextSwap["Swap"] as string);
                }
            }
        }

        if (config.ContainsKey("TalkConfig"))
        {
            Dictionary<string, object> talkConfig = config["TalkConfig"] as Dictionary<string, object>;
            if (talkConfig.ContainsKey("PhoneNumber"))
            {
                PhoneNumber = talkConfig["PhoneNumber"] as string;
            }
        }
    }

    /// <summary>
    /// Gets all the relevant user data for this manager. FAQ, tickets, etc.
    /// </summary>
    public void GetUserData()
    {
        // The two fetches run as independent coroutines, so OnFAQLoaded and OnTicketsLoaded can
        // fire in either order.
        GetFAQ();
        
        GetTickets();
    }

    #region Submitting Tickets
    /// <summary>
    /// Calls the web request
    /// </summary>
    public void SendRequest(string email, string subject, string body)
    {
        UnityRunner.Instance.StartCoroutine(SendRequestInternal(email, subject, body));
    }

    /// <summary>
    /// Sends a new ticket to zendesk
    /// </summary>
    private IEnumerator SendRequestInternal(string email, string subject, string body)
    {
        //build the Json blocks
        Dictionary<string, object> requester = new Dictionary<string, object>()
        {
            {"name", email},
            {"email", email}
        };

        Dictionary<string, object> comment = new Dictionary<string, object>()
        {
            {"body", body}
        };

        //userdata key
        Dictionary<string, object> userData = new Dictionary<string, object>()
        {
            {USER_DATA_KEY, UserManager.Instance.GenerateDebugData(null, "\n") }
        };

        // custom_fields holds one object whose key is USER_DATA_KEY and whose value is the user's
        // debug data joined with newlines.
        List<object> customFields = new List<object>();
        customFields.Add(userData);

        // Serializes as
        // {"request":{"requester":{...},"subject":...,"comment":{"body":...},"custom_fields":[...]}},
        // with the email used as both the requester name and the requester address.
        Dictionary<string, object> requestBlk = new Dictionary<string, object>()
        {
            {"requester", requester},
            {"subject", subject},
            {"comment", comment},
            {"custom_fields", customFields}
        };

        Dictionary<string, object> jsonBlk = new Dictionary<string, object>()
        {
            {"request", requestBlk}
        };


        string jsonString = MiniJSON.Json.Serialize(jsonBlk);

        //make the post
        UTF8Encoding encoding = new UTF8Encoding();
        UnityWebRequest request = new UnityWebRequest(GetURL() + "/api/v2/requests.json")
        {
            uploadHandler = new UploadHandlerRaw(encoding.GetBytes(jsonString)),
            downloadHandler = new DownloadHandlerBuffer(),
            method = "POST"
        };

        // Unlike ticket reads and comments, this POST sends no Authorization header.
        request.SetRequestHeader("Content-Type", "application/json");
        yield return request.Send();

        bool isError = Util.CheckRequestForError(request);
        // No callback or event reports the outcome, so a failed submission is only logged.
        if (isError)
        {
            Debug.Log("zendesk SendRequestInternal error: " + request.error);
        }
    }
    #endregion

    #region FAQ
    public void GetFAQ()
    {
        UnityRunner.Instance.StartCoroutine(GetFAQInternal());
    }

    private IEnumerator GetFAQInternal()
    {
        // Uses the separate FAQ host with no credentials and asks for en-us articles sorted by
        // position, ascending.
        UnityWebRequest request = new UnityWebRequest(GetFAQURL() + "/api/v2/help_center/en-us/articles.json?sort_by=position&sort_order=asc")
        {
            downloadHandler = new DownloadHandlerBuffer()
        };

        yield return request.Send();

        bool isError = Util.CheckRequestForError(request);
        // On error Articles keeps its previous contents and OnFAQLoaded is not raised.
        if (isError)
        {
            Debug.Log("zendesk GetFAQInternal error: " + request.error);
        }
        else
        {
            Articles = ZDArticle.ParseZDArticle(request.downloadHandler.text);

            if (OnFAQLoaded != null)
                OnFAQLoaded();
        }
    }

    //FAQ Dialogs
    public void ShowFaq()
    {
        // Each Show method follows the same pattern. If the scene has no UILogic nothing happens;
        // otherwise the named dialog is created from DialogPrefabs/, initialized with its
        // argument, and queued on the DialogManager.
        UILogic uiLogic = GameObject.FindObjectOfType<UILogic>();
        if (uiLogic != null)
        {
            ZendeskFAQDialog dialog = uiLogic.DialogManager.CreateDialog<ZendeskFAQDialog>("Zendesk/ZendeskFAQDialog", "DialogPrefabs/");
            if (dialog != null)
            {
                dialog.Init();
                uiLogic.DialogManager.Queue(dialog, false);
            }
        }
    }

    public void ShowAnswer(ZDArticle article)
    {
        UILogic uiLogic = GameObject.FindObjectOfType<UILogic>();
        if (uiLogic != null)
        {
            ZendeskAnswerDialog dialog = uiLogic.DialogManager.CreateDialog<ZendeskAnswerDialog>("Zendesk/ZendeskAnswerDialog", "DialogPrefabs/");
            if (dialog != null)
            {
                dialog.Init(article);
                uiLogic.DialogManager.Queue(dialog, false);
            }
        }
    }

    public void ShowEmailDialog(string source)
    {
        UILogic uiLogic = GameObject.FindObjectOfType<UILogic>();
        if (uiLogic != null)
        {
            ZendeskEmailDialog dialog = uiLogic.DialogManager.CreateDialog<ZendeskEmailDialog>("Zendesk/ZendeskEmailDialog", "DialogPrefabs/");
            if (dialog != null)
            {
                dialog.Init(source);
                uiLogic.DialogManager.Queue(dialog, false);
            }
        }
    }

    #endregion

    #region Tickets
    //Ticket stuffs
    public void ShowTicketsDialog()
    {
        UILogic uiLogic = GameObject.FindObjectOfType<UILogic>();
        if (uiLogic != null)
        {
            ZendeskTicketsDialog dialog = uiLogic.DialogManager.CreateDialog<ZendeskTicketsDialog>("Zendesk/ZendeskTicketsDialog", "DialogPrefabs/");
            if (dialog != null)
            {
                dialog.Init();
                uiLogic.DialogManager.Queue(dialog, false);
            }
        }
    }

    public void ShowTicketReplyDialog(ZDTicket ticket)
    {
        UILogic uiLogic = GameObject.FindObjectOfType<UILogic>();
        if (uiLogic != null)
        {
            ZendeskTicketReplyDialog dialog = uiLogic.DialogManager.CreateDialog<ZendeskTicketReplyDialog>("Zendesk/ZendeskTicketReplyDialog", "DialogPrefabs/");
            if (dialog != null)
            {
                dialog.Init(ticket);
                uiLogic.DialogManager.Queue(dialog, false);
            }
        }
    }

    public void CallCSAgent()
    {
        Application.OpenURL("tel://" + Instance.PhoneNumber);
    }

    public bool CanCallCSAgent()
    {
        // Depends on WhitelistManager having parsed a ZendeskCallCSAgent whitelist, so before that
        // every user gets false.
        return WhitelistManager.Instance.IsUserWhitelisted("ZendeskCallCSAgent", Talvirio.RocketNetwork.Id);
    }

    /// <summary>
    /// Calls the web request
    /// </summary>
    public void GetTickets()
    {
        UnityRunner.Instance.StartCoroutine(GetTicketsInternal());
    }

    /// <summary>
    /// Gets all the tickets associated with this user
    /// </summary>
    private IEnumerator GetTicketsInternal()
    {
        //for now we just get all tickets. But it might one day be useful to get only a single ticket 
        //but unfortunately using search.json or the web portal is the only way to search by custom fields
        //so instead, we get all tickets and filter locally
        UnityWebRequest request = new UnityWebRequest(GetURL() + "/api/v2/requests/search.json?status=hold,open,new,pending")
        {
            downloadHandler = new DownloadHandlerBuffer()
        };

        // The search asks only for tickets in hold, open, new or pending status, and this header
        // carries the user's Basic credentials.
        request.SetRequestHeader("Authorization", GetAuthizationString());

        yield return request.Send();

        bool isError = Util.CheckRequestForError(request);
        if (isError)
        {
            Debug.Log("zendesk error: " + request.error);
            //Failed to read client data
            if (OnTicketsLoadError != null)
                OnTicketsLoadError();
        }
        else
        {
            // Runs only on the non-error path and only sets IncorrectPassword. The tickets are
            // parsed and OnTicketsLoaded is raised either way.
            CheckAuthError(request);

            Tickets = ZDTicket.ParseZDTicket(request.downloadHandler.text);

            if (OnTicketsLoaded != null)
                OnTicketsLoaded();
        }
    }

    /// <summary>
    /// Gets comments for the given ticket
    /// </summary>
    public void GetTicketComments(ZDTicket ticket, Action<ZDTicket> callback)
    {
        UnityRunner.Instance.StartCoroutine(GetTicketCommentsInternal(ticket, callback));
    }

    private IEnumerator GetTicketCommentsInternal(ZDTicket ticket, Action<ZDTicket> callback)
    {
        UnityWebRequest request = new UnityWebRequest(GetURL() + "/api/v2/requests/" + ticket.ID + "/comments.json")
        {
            downloadHandler = new DownloadHandlerBuffer()
        };

        request.SetRequestHeader("Authorization", GetAuthizationString());

        yield return request.Send();

        bool isError = Util.CheckRequestForError(request);
        if (isError)
        {
            Debug.Log("zendesk GetTicketCommentsInternal error: " + request.error);
        }
        else
        {
            // ParseComments fills the given ticket in place, and that same ticket object goes to
            // the callback. The callback is skipped on error.
            ticket.ParseComments(request.downloadHandler.text);

            if (callback != null)
                callback(ticket);
        }
    }

    /// <summary>
    /// Calls the web request
    /// </summary>
    public void CommentTicket(double id, string body)
    {
        UnityRunner.Instance.StartCoroutine(CommentTicketInternal(id, body));
    }

    /// <summary>
    /// Comments on a ticket
    /// </summary>
    private IEnumerator CommentTicketInternal(double id, string body)
    {
        //build the Json blocks
        Dictionary<string, object> comment = new Dictionary<string, object>()
        {
            {"body", body}
        };

        Dictionary<string, object> requestBlk = new Dictionary<string, object>()
        {
            {"comment", comment}
        };

        Dictionary<string, object> jsonBlk = new Dictionary<string, object>()
        {
            {"request", requestBlk}
        };


        string jsonString = MiniJSON.Json.Serialize(jsonBlk);

        //make the post
        UTF8Encoding encoding = new UTF8Encoding();
        // The double id is appended in its string form, so 12345 becomes /requests/12345.json, and
        // the comment is sent as a PUT on that request.
        UnityWebRequest request = new UnityWebRequest(GetURL() + "/api/v2/requests/" + id +".json")
        {
            uploadHandler = new UploadHandlerRaw(encoding.GetBytes(jsonString)),
            downloadHandler = new DownloadHandlerBuffer(),
            method = "PUT"
        };

        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("Authorization", GetAuthizationString());
        yield return request.Send();

        bool isError = Util.CheckRequestForError(request);
        if (isError)
        {
            Debug.Log("zendesk CommentTicketInternal error: " + request.error);
        }
    }
    #endregion

    private string GetAuthizationString()
    {
        string username = string.Empty;
        if (EmailRequestManager.Instance.HasAlreadyRegisteredEmail())
            username = UserManager.Instance.User.Stats.RegisteredEmail;

        string password = string.Empty;
        if (UserManager.Instance.User.HasString(PASSWORD_KEY))
            password = UserManager.Instance.User.GetString(PASSWORD_KEY);

        // Builds HTTP Basic credentials. With username u and password pw it Base64-encodes "u:pw",
        // and with neither stored it encodes just ":".
        return "Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(
           username + ":" + password));
    }

    private void CheckAuthError(UnityWebRequest request)
    {
        //{"error":"Couldn't authenticate you"}
        string requestResult = request.downloadHandler.text;
        // Empty or whitespace-only bodies are skipped. Only the exact message "Couldn't
        // authenticate you" under the error key sets IncorrectPassword, and any other error text
        // is ignored.
        if (requestResult != null && requestResult.Trim() != string.Empty)
        {
            Dictionary<string, object> jsonResultDict = MiniJSON.Json.Deserialize(requestResult) as Dictionary<string, object>;
            if (jsonResultDict.ContainsKey("error"))
            {
                string authError = jsonResultDict["error"] as string;
                if (authError == "Couldn't authenticate you")
                {
                    IncorrectPassword = true;
                }
            }
        }
    }

    private string GetFAQURL()
    {
        return "https://helpdesk.example";
    }

    private string GetURL()
    {
        string url = "https://" + PlatformConstants.ZENDESK_CS_NORMAL + ".zendesk.com";
        // Recomputed on every call, so a tier change applies to the next request. A tier index of
        // 4 or above selects the VIP subdomain, and 3 or below keeps the normal one.
        if (VIPUserEx.GetVIPTierIndex(UserManager.Instance.User, PlatformConstants.GetConfig<VIPConfig>().Tiers) >= 4)
        {
            url = "https://" + PlatformConstants.ZENDESK_CS_VIP + ".zendesk.com";
        }

        return url;
    }
}
