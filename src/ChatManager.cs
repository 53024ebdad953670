/*
 * Runs in-game chat over SendBird. Init attaches the SendBird dispatcher to the ChatUI,
 * initializes the client and calls Connect. A successful connect raises OnInit and then
 * StartChatChannel, which sets up a private group channel with the moderator, enters the public
 * open channel and registers one handler for incoming messages. Received messages and acknowledged
 * sent messages are stored in per-channel lists, update the unread counters and are raised through
 * OnNewMessage. Sending also needs the conditions that ParseConfig loads.
 */
using SendBird;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChatManager
{
	public const string ChatUsernameKey = "ChatUsernameKey";

	public const string GeneralChatURL = "generalChat";
	public const string AdminName = "Admin";
	/// <summary>
	/// User id added to each private group channel, and used to tag incoming user messages as
	/// Moderator.
	/// </summary>
	public const string ModeratorID = "zrw1tZjdwlOe";

    List<ChatMessageData> m_openMessages = new List<ChatMessageData>();
    List<ChatMessageData> m_groupMessages = new List<ChatMessageData>();

    public ChatEventHandler OnNewMessage;
    public EventHandler OnInit;
    public EventHandler OnMessageCountChanged;

    private static ChatManager m_instance;
    private bool m_isConnected;
    private OpenChannel m_openChannel;
    private GroupChannel m_groupChannel;
    private ChatUI m_chatUI;
    private int m_unreadOpenMessageCount;
    private int m_unreadGroupMessageCount;
    private List<Condition> m_conditions;
    private bool m_initialized;

    public static ChatManager Instance {
        get {
            if (m_instance == null) {
                m_instance = new ChatManager();
            }
            return m_instance;
        }
    }

    public int UnreadPrivateChatCount {
        get { return m_unreadGroupMessageCount; }
    }

    public int UnreadPublicChatCount {
        get { return m_unreadOpenMessageCount; }
    }

    /// <summary>
    /// A missing Conditions key yields an empty list. A value that is not a List&lt;object&gt;
    /// reaches ParseConditions as null through the as-cast.
    /// </summary>
    public void ParseConfig(Dictionary<string, object> config) {
        m_conditions = config.ContainsKey("Conditions") ? 
            Condition.ParseConditions(config["Conditions"] as List<object>, string.Empty) :
            new List<Condition>();
    }

    /// <summary>
    /// Must be called once per app session after UserManager has finished connecting
    /// </summary>
    /// <param name="ui">ChatUI from HUD</param>
    public void Init(ChatUI ui) {

        // The UI reference is replaced on every call, even when setup is skipped, so a later Init
        // can point counting and windows at a new ChatUI.
        m_chatUI = ui;

        // m_initialized becomes true only after Init succeeds and Connect is started. If Init
        // throws, the early returns leave it false, so a later call repeats the dispatcher setup.
        if (!m_initialized && IsActive()) {
            // The dispatcher runs as a coroutine on the ChatUI object, so it stops if that
            // GameObject is deactivated or destroyed.
            SendBirdClient.SetupUnityDispatcher(ui.gameObject);
            ui.StartCoroutine(SendBirdClient.StartUnityDispatcher);

            try {
                SendBirdClient.Init("YOUR_SENDBIRD_APP_ID");
            } catch (SendBirdException) {
                StatsManager.Instance.QuickEvent("sendBirdFailedInitSendbirdException", false);
                return;
            } catch (NotSupportedException) {
                StatsManager.Instance.QuickEvent("sendBirdFailedInitNotSupportedException", false);
                return;
            }
            
            SendBirdClient.Log += (message) => { Debug.Log(message); };
            
            Connect();

            m_initialized = true;
        }
    }

    /// <summary>
    /// Used to connect SendBird
    /// </summary>
    public void Connect() {
        // The login id is the app user id followed by the network id in brackets, for example
        // "123[abc]". On error, m_isConnected stays false and no channels are set up.
        SendBirdClient.Connect(UserManager.Instance.User.UserID + "["+ Talvirio.RocketNetwork.Id +"]", (user, e) => {
            if (e != null) {	// Error!
                Debug.Log(e.Code + ": " + e.Message);

                StatsManager.Instance.QuickEvent("GameChatCannotConnect", false);

                return;
            }
            
            m_isConnected = true;

            // Proceed to channel view
            if (OnInit != null) {
                OnInit(this, null);
            }

            // Channel setup has to wait for the connect callback because it reads
            // SendBirdClient.CurrentUser.
            StartChatChannel();
        });
    }

    /// <summary>
    /// Used to start response to listener for the chat channel
    /// </summary>
    public void StartChatChannel() {
        // The true argument asks for a distinct channel, so the same user and moderator pair
        // reuses its existing group channel.
        GroupChannel.CreateChannelWithUserIds(new List<string>
        {
            SendBirdClient.CurrentUser.UserId,
            ModeratorID
        }, true, (groupChannel, e) =>
        {
            if (e != null)
            {
                StatsManager.Instance.QuickEvent("GameChatCannotConnectPrivateChat", false);
                return;
            }
            m_groupChannel = groupChannel;

            // Renames the channel to "<UserID> Private Chat". The private window opens without
            // waiting for this rename to finish.
            m_groupChannel.UpdateChannel( UserManager.Instance.User.UserID + " Private Chat", null, null, (groupChannelUpdated, ex) =>
            {
                if (e != null)
                {
                    return;
                }
            });
            m_chatUI.PrivateChatPage.StartWindow();
        });

        // A failure to fetch the generalChat channel is silently ignored. m_openChannel is set
        // only after Enter succeeds, and until then SendOpenText sends nothing because SendText
        // requires a non-null channel.
        OpenChannel.GetChannel(GeneralChatURL, (openChannel, e) =>
        {
            if (e != null)
            {
                return;
            }

            openChannel.Enter((ex) =>
            {
                if (ex != null)
                {
                    StatsManager.Instance.QuickEvent("GameChatCannotConnectPublicChat", false);
                    return;
                }
                m_openChannel = openChannel;
                m_chatUI.PublicChatPage.StartWindow();
            });

        });

        // The handler is registered at once, before either channel callback may have run. Any
        // channel that is not m_openChannel, including the open channel before Enter completes, is
        // therefore counted as private.
        var handler = new SendBirdClient.ChannelHandler();
        handler.OnMessageReceived = (channel, message) => {
            ChatMessageData data = new ChatMessageData();

            if (message is UserMessage) {
                UserMessage obj = message as UserMessage;

                data.Sender = obj.Sender.Nickname;
                data.Message = obj.Message;
                data.Type = ChatMessageData.MessageType.Normal;
                // Moderator status comes from the sender id, not the nickname.
                if (obj.Sender.UserId == ModeratorID)
                {
                    data.Type = ChatMessageData.MessageType.Moderator;
                }

                if (channel == m_openChannel) {
                    m_openMessages.Add(data);
                    AddUnseenMessageCount(true);
                } else {
                    // Private-channel messages also send their text to analytics.
                    m_groupMessages.Add(data);
                    AddUnseenMessageCount(false);
                    StatsManager.Instance.LogEvent("GameChatRecievedVIPMessage",
                            new Dictionary<string, object> { { "msg", obj.Message} });
                }
            } else if (message is FileMessage) {
                // Was a meme or something
            } else if (message is AdminMessage) {	// AdminMessages are not associated with a User. Use it to send notifications and curated commands to support.
                AdminMessage obj = message as AdminMessage;

                data.Sender = AdminName;
                data.Message = obj.Message;
                data.Type = ChatMessageData.MessageType.Admin;

                if (channel == m_openChannel) {
                    m_openMessages.Add(data);
                    AddUnseenMessageCount(true);
                } else {
                    m_groupMessages.Add(data);
                    AddUnseenMessageCount(false);
                    StatsManager.Instance.LogEvent("GameChatRecievedVIPMessage",
                            new Dictionary<string, object> { { "msg", obj.Message }});
                }
            }
            // This runs for every message type, so a FileMessage or an unknown type raises
            // OnNewMessage with a ChatMessageData whose fields were never set.
            UpdateChatUI(data, channel == m_openChannel);
        };

        SendBirdClient.AddChannelHandler("default", handler);
    }

    /// <summary>
    /// Returns whether or not we're connected to SendBird
    /// </summary>
    /// <returns></returns>
    public bool IsConnected() {
        return m_isConnected;
    }

    /// <summary>
    /// Used to verif if the ui will script will activate GameChat button. 
    /// Also checks if conditions are met for the "online version" of chat
    /// </summary>
    public bool IsActive()
    {
        // All three must hold: the VIPManagement variant above zero, the GameChat experiment above
        // zero, and the user's PayerStatus.
        if (Talvirio.NetworkConfig.Experiments.GetVariant("VIPManagement") > 0 && 
            UserManager.Instance.GetExperiment("GameChat") > 0 && 
            UserManager.Instance.User.Stats.PayerStatus)
        {
            return true;
        }
        return false;
    }

    public bool IsChatOnline(){
        // Uses the conditions loaded by ParseConfig, so ParseConfig must run before any send can
        // pass this check.
        return Condition.AreConditionsValid(m_conditions);
    }

    /// <summary>
    /// Used to verify if the user has set a username or not
    /// </summary>
    public bool HasUserName() {
        // True only after connecting and only for a non-null, non-empty nickname.
        return SendBirdClient.CurrentUser != null && SendBirdClient.CurrentUser.Nickname != null && SendBirdClient.CurrentUser.Nickname != string.Empty;
    }

    /// <summary>
    /// Invoked by the PrivateChatPage.cs after a user successfully inputs name and edams submission check.
    /// If send bird doesn't have the nick name, then it updates SendBird. Saves it locally in HUD.cs which invokes it.
    /// Removed from this fuction for safety (at one point this fuction saved).
    /// </summary>
    /// <param name="UserName"></param>
    public void SetUserName(string UserName) {
        // The name is logged before the update, so it is recorded even if SendBird rejects it.
        StatsManager.Instance.LogEvent("GameChatRegisterName",
            new Dictionary<string, object> { { "name", UserName} });

        // Only the nickname changes; the profile image argument is null. Failures are only logged.
        SendBirdClient.UpdateCurrentUserInfo(UserName, null, (e) => {
            if (e != null) {
                Debug.Log(e.Code + ": " + e.Message);
                return;
            }
        });
    }

    /// <summary>
    /// Sends a text to the Open Channel, which is our General Chat.
    /// </summary>
    /// <param name="text"></param>
    public void SendOpenText(string text) {
        // The analytics event fires even when SendText sent nothing because chat was offline or
        // the channel was not ready.
        SendText(text, m_openChannel, m_openMessages);
        StatsManager.Instance.LogEvent("GameChatSentGroupMessage",
                new Dictionary<string, object> { { "msg", text} });
    }

    /// <summary>
    /// Sends a text to the Group Channel, which is our VIP Channel.
    /// </summary>
    /// <param name="text"></param>
    public void SendGroupText(string text) {
        SendText(text, m_groupChannel, m_groupMessages);
        StatsManager.Instance.LogEvent("GameChatSentVIPMessage",
            new Dictionary<string, object> { { "msg", text} });
    }

    /// <summary>
    /// A message is added to messageList and shown only after the server acknowledges it, typed as
    /// Mine. Whether it counts as public is decided by comparing the channel with m_openChannel.
    /// </summary>
    public void SendText(string text, BaseChannel channel, List<ChatMessageData> messageList) {
        if (IsChatOnline() && channel != null) {
            channel.SendUserMessage(text, (message, e) => {
                if (e != null) {
                    Debug.Log(e.Code + ": " + e.Message);
                    return;
                }

                UserMessage _message = message;

                var data = new ChatMessageData();
                data.Sender = _message.Sender.Nickname;
                data.Message = _message.Message;
                data.Type = ChatMessageData.MessageType.Mine;
                messageList.Add(data); 
                UpdateChatUI(data, channel == m_openChannel);
            });
        }
    }
    
    private void UpdateChatUI(ChatMessageData data, bool isOpenChannel) {
        if(OnNewMessage != null) {
            var type = ChatUI.ChatType.Private;
            if (isOpenChannel) {
                type = ChatUI.ChatType.Public;
            } 
            OnNewMessage(this, new ChatEventArgs { Type = type, Message = data});
        }   
    }

    /// <summary>
    /// Zeroes one counter and notifies listeners so badges can refresh.
    /// </summary>
    public void ResetUnreadCount(bool isOpenChannel) {
        if(isOpenChannel) {
            m_unreadOpenMessageCount = 0;
        } else {
            m_unreadGroupMessageCount = 0;
        }

        if (OnMessageCountChanged != null) {
            OnMessageCountChanged(this, null);
        }
    }

    /// <summary>
    /// Total badge value, for example 3 public plus 2 private gives 5.
    /// </summary>
    public int GetUnreadCount() {
        return (m_unreadOpenMessageCount + m_unreadGroupMessageCount);
    }

    /// <summary>
    /// While the chat window is open, a message is counted only if its own page is not the active
    /// one. For example, with the public page showing, a private message adds 1 to the private
    /// count and a public message adds nothing. With the window closed, every message counts.
    /// Listeners are notified even when no counter changed.
    /// </summary>
    private void AddUnseenMessageCount(bool isOpenChannel) {
        if (m_chatUI.IsChatOpen()) {
            if (isOpenChannel && !m_chatUI.PublicChatPage.gameObject.activeSelf) {
                ++m_unreadOpenMessageCount;        
            } else if (!isOpenChannel && !m_chatUI.PrivateChatPage.gameObject.activeSelf) {
                ++m_unreadGroupMessageCount;            
            }
        } else {
            if (isOpenChannel) {
                ++m_unreadOpenMessageCount;
            } else {
                ++m_unreadGroupMessageCount;   
            }
        }
        if (OnMessageCountChanged != null) {
            OnMessageCountChanged(this, null);
        }
    }
}
