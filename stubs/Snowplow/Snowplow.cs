// Stand-in for the Snowplow Unity tracker (SnowplowTracker and its Emitters, Enums, Events and Payloads
// namespaces): the tracker hands each event tracked while it runs to its emitter, which keeps them
// (no collector is reached from here).
using System.Collections.Generic;
using SnowplowTracker.Emitters;
using SnowplowTracker.Enums;
using SnowplowTracker.Events;

namespace SnowplowTracker
{
    public static class Log
    {
        public static int Level { get; private set; }

        public static void SetLogLevel(int level)
        {
            Level = level;
        }
    }

    public class Session
    {
    }

    public class Subject
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public void SetUserId(string id)
        {
            Values["uid"] = id;
        }

        public void SetNetworkUserId(string id)
        {
            Values["tnuid"] = id;
        }

        public void SetDomainUserId(string id)
        {
            Values["duid"] = id;
        }
    }

    public class Tracker
    {
        /// <summary>
        /// session, platform and base64Encoded are dropped here. The Snowplow tracker uses them for
        /// the session context, the platform field and the encoding of each event's payload.
        /// </summary>
        public Tracker(IEmitter emitter, string trackerNamespace, string appId, Subject subject, Session session,
            DevicePlatforms platform, bool base64Encoded)
        {
            Emitter = emitter;
            Namespace = trackerNamespace;
            AppId = appId;
            Subject = subject;
        }

        public IEmitter Emitter { get; private set; }
        public string Namespace { get; private set; }
        public string AppId { get; private set; }
        public Subject Subject { get; private set; }
        public bool Tracking { get; private set; }

        public void StartEventTracking()
        {
            Tracking = true;
        }

        public void StopEventTracking()
        {
            Tracking = false;
        }

        public void Track(Unstructured newEvent)
        {
            if (Tracking)
            {
                Emitter.Add(newEvent);
            }
        }
    }
}

namespace SnowplowTracker.Enums
{
    public enum HttpProtocol
    {
        HTTP,
        HTTPS
    }

    public enum HttpMethod
    {
        GET,
        POST
    }

    public enum DevicePlatforms
    {
        Mobile
    }
}

namespace SnowplowTracker.Emitters
{
    public interface IEmitter
    {
        void Add(Unstructured newEvent);
    }

    public class AsyncEmitter : IEmitter
    {
        /// <summary>
        /// Only the endpoint is kept. The Snowplow emitter uses protocol, method, the limits and
        /// the database path to store and send events.
        /// </summary>
        public AsyncEmitter(string endpoint, HttpProtocol protocol, HttpMethod method, int sendLimit, long byteLimitGet,
            long byteLimitPost, string databasePath)
        {
            Endpoint = endpoint;
        }

        public string Endpoint { get; private set; }
        public readonly List<Unstructured> Events = new List<Unstructured>();

        public void Add(Unstructured newEvent)
        {
            Events.Add(newEvent);
        }
    }
}

namespace SnowplowTracker.Payloads
{
    public class SelfDescribingJson
    {
        public SelfDescribingJson(string schema, object data)
        {
            Schema = schema;
            Data = data;
        }

        public string Schema { get; private set; }
        public object Data { get; private set; }
    }
}

namespace SnowplowTracker.Events
{
    public class Unstructured
    {
        public Payloads.SelfDescribingJson EventData { get; private set; }
        public string EventId { get; private set; }

        public Unstructured SetEventData(Payloads.SelfDescribingJson eventData)
        {
            EventData = eventData;
            return this;
        }

        public Unstructured SetEventId(string eventId)
        {
            EventId = eventId;
            return this;
        }

        public Unstructured Build()
        {
            return this;
        }
    }
}
