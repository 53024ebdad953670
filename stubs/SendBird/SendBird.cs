// Stand-in for the SendBird Unity SDK (SendBird): a chat service inside this process. Channels are
// kept by URL; a message sent to a channel is answered to its sender and delivered to the channel
// handlers of the connected user when it comes from someone else. Every answer is dispatched by the
// Unity dispatcher coroutine, on a later frame.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SendBird
{
    public class SendBirdException : Exception
    {
        public SendBirdException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }

    public class User
    {
        public string UserId { get; internal set; }
        public string Nickname { get; internal set; }
    }

    public class BaseMessage
    {
    }

    public class UserMessage : BaseMessage
    {
        public User Sender { get; internal set; }
        public string Message { get; internal set; }
    }

    public class AdminMessage : BaseMessage
    {
        public string Message { get; internal set; }
    }

    public class FileMessage : BaseMessage
    {
    }

    public static class SendBirdClient
    {
        public class ChannelHandler
        {
            public Action<BaseChannel, BaseMessage> OnMessageReceived;
        }

        static readonly Queue<Action> s_dispatch = new Queue<Action>();
        static readonly Dictionary<string, ChannelHandler> s_handlers = new Dictionary<string, ChannelHandler>();
        static readonly Dictionary<string, User> s_users = new Dictionary<string, User>();

        public static event Action<string> Log;

        public static string AppId { get; private set; }
        public static User CurrentUser { get; private set; }

        public static void SetupUnityDispatcher(GameObject gameObject)
        {
        }

        /// <summary>The coroutine that runs the SDK's callbacks, each on the frame after it was queued.</summary>
        public static IEnumerator StartUnityDispatcher
        {
            get { return Dispatch(); }
        }

        static IEnumerator Dispatch()
        {
            while (true)
            {
                yield return null;
                for (int n = s_dispatch.Count; n > 0; n--)
                {
                    s_dispatch.Dequeue()();
                }
            }
        }

        internal static void Later(Action action)
        {
            s_dispatch.Enqueue(action);
        }

        public static void Init(string appId)
        {
            if (string.IsNullOrEmpty(appId))
            {
                throw new SendBirdException(400100, "Application ID is empty");
            }
            AppId = appId;
            if (Log != null)
            {
                Log("SendBird initialized for " + appId);
            }
        }

        internal static User GetUser(string userId)
        {
            User user;
            if (!s_users.TryGetValue(userId, out user))
            {
                s_users[userId] = user = new User { UserId = userId, Nickname = string.Empty };
            }
            return user;
        }

        public static void Connect(string userId, Action<User, SendBirdException> handler)
        {
            CurrentUser = GetUser(userId);
            Later(() => handler(CurrentUser, null));
        }

        public static void UpdateCurrentUserInfo(string nickname, string profileUrl, Action<SendBirdException> handler)
        {
            if (CurrentUser == null)
            {
                Later(() => handler(new SendBirdException(800101, "Connection required.")));
                return;
            }
            CurrentUser.Nickname = nickname;
            Later(() => handler(null));
        }

        public static void AddChannelHandler(string identifier, ChannelHandler handler)
        {
            s_handlers[identifier] = handler;
        }

        internal static void Deliver(BaseChannel channel, BaseMessage message)
        {
            foreach (ChannelHandler handler in new List<ChannelHandler>(s_handlers.Values))
            {
                if (handler.OnMessageReceived != null)
                {
                    handler.OnMessageReceived(channel, message);
                }
            }
        }
    }

    public class BaseChannel
    {
        public string Url { get; internal set; }
        public string Name { get; internal set; }
        public readonly List<BaseMessage> Messages = new List<BaseMessage>();

        internal virtual bool HasMember(User user)
        {
            return false;
        }

        public void SendUserMessage(string message, Action<UserMessage, SendBirdException> handler)
        {
            User sender = SendBirdClient.CurrentUser;
            if (sender == null)
            {
                SendBirdClient.Later(() => handler(null, new SendBirdException(800101, "Connection required.")));
                return;
            }
            var sent = new UserMessage { Sender = sender, Message = message };
            Messages.Add(sent);
            SendBirdClient.Later(() => handler(sent, null));
        }

        /// <summary>
        /// Takes a message that someone other than the connected user sent to this channel and delivers
        /// it to the channel handlers when the connected user is in the channel.
        /// </summary>
        void Receive(BaseMessage message)
        {
            Messages.Add(message);
            SendBirdClient.Later(() =>
            {
                if (HasMember(SendBirdClient.CurrentUser))
                {
                    SendBirdClient.Deliver(this, message);
                }
            });
        }

        /// <summary>A message from the user with this id, as another member would send it.</summary>
        public void Receive(string senderId, string text)
        {
            Receive(new UserMessage { Sender = SendBirdClient.GetUser(senderId), Message = text });
        }

        /// <summary>An admin message, as the service would send it.</summary>
        public void ReceiveAdminMessage(string text)
        {
            Receive(new AdminMessage { Message = text });
        }
    }

    public class OpenChannel : BaseChannel
    {
        static readonly Dictionary<string, OpenChannel> s_channels = new Dictionary<string, OpenChannel>();
        readonly HashSet<User> m_participants = new HashSet<User>();

        /// <summary>The open channel with this URL, which the service creates on first use.</summary>
        public static void GetChannel(string channelUrl, Action<OpenChannel, SendBirdException> handler)
        {
            OpenChannel channel;
            if (!s_channels.TryGetValue(channelUrl, out channel))
            {
                s_channels[channelUrl] = channel = new OpenChannel { Url = channelUrl, Name = channelUrl };
            }
            SendBirdClient.Later(() => handler(channel, null));
        }

        internal override bool HasMember(User user)
        {
            return user != null && m_participants.Contains(user);
        }

        public void Enter(Action<SendBirdException> handler)
        {
            m_participants.Add(SendBirdClient.CurrentUser);
            SendBirdClient.Later(() => handler(null));
        }
    }

    public class GroupChannel : BaseChannel
    {
        static readonly List<GroupChannel> s_channels = new List<GroupChannel>();
        readonly List<string> m_memberIds = new List<string>();

        /// <summary>A group channel of these users; when distinct, the existing channel of the same users if there is one.</summary>
        public static void CreateChannelWithUserIds(List<string> userIds, bool isDistinct, Action<GroupChannel, SendBirdException> handler)
        {
            var ids = new List<string>(new HashSet<string>(userIds));
            ids.Sort(StringComparer.Ordinal);
            GroupChannel channel = isDistinct ? s_channels.Find(c => c.m_memberIds.Count == ids.Count && !c.m_memberIds.Exists(id => !ids.Contains(id))) : null;
            if (channel == null)
            {
                channel = new GroupChannel { Url = "group_channel_" + Guid.NewGuid().ToString("N") };
                channel.m_memberIds.AddRange(ids);
                s_channels.Add(channel);
            }
            SendBirdClient.Later(() => handler(channel, null));
        }

        internal override bool HasMember(User user)
        {
            return user != null && m_memberIds.Contains(user.UserId);
        }

        public void UpdateChannel(string name, string coverUrl, string data, Action<GroupChannel, SendBirdException> handler)
        {
            Name = name;
            SendBirdClient.Later(() => handler(this, null));
        }
    }
}
