// Stand-in for the Unity engine: UnityWebRequest, real HTTP through HttpClient. The exchange runs on the
// thread pool; its result is applied on the main thread when the request is next looked at (isDone; the
// operation SendWebRequest returns looks at it at the start of each frame), which waits for it. When the environment variable GAME_SERVER_URL is set, every
// request goes to that base URL with its own path and query, and its original URL in X-Original-Url. A
// request sent while the host has the device offline, or to an address that names no host, ends with a network error.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient();

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> responseHeaders;
        private Task<Reply> pending;
        private CancellationTokenSource cancel;
        private bool finished;
        private long code;
        private string failure;
        private bool networkError;
        private string status;

        public UnityWebRequest()
        {
        }

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        // Seconds; 0 waits as long as the exchange takes.
        public int timeout { get; set; }

        public bool isDone => Poll();
        public long responseCode => Poll() ? code : 0;
        public string error => Poll() ? failure : null;
        public bool isNetworkError => Poll() && networkError;
        public bool isHttpError => Poll() && code >= 400;
        public float downloadProgress => Poll() ? 1f : 0f;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE", null, null);

        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));

        // As Unity does, the string is URL-encoded and sent as a form body.
        public static UnityWebRequest Post(string uri, string postData)
        {
            byte[] body = string.IsNullOrEmpty(postData) ? null : System.Text.Encoding.UTF8.GetBytes(System.Net.WebUtility.UrlEncode(postData));
            return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(body) { contentType = "application/x-www-form-urlencoded" });
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            foreach (KeyValuePair<string, string> header in formData.headers)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }
            return request;
        }

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;

        public string GetResponseHeader(string name) => Poll() && responseHeaders != null && responseHeaders.TryGetValue(name, out string value) ? value : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (pending != null || finished)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            }
            cancel = new CancellationTokenSource();
            if (timeout > 0)
            {
                cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            // With the device offline (EngineHost.Offline) no host name resolves, as on a device with no network.
            pending = EngineHost.Offline ? Task.FromResult(new Reply { Failure = "Cannot resolve destination host" })
                : Exchange(BuildMessage, uploadHandler != null, cancel.Token);
            return new UnityWebRequestAsyncOperation(this);
        }

        [Obsolete("Use SendWebRequest.")]
        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        public void Abort()
        {
            if (!finished && pending != null)
            {
                cancel.Cancel();
                Finish(0, "Request aborted", true);
            }
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose)
            {
                downloadHandler?.Dispose();
            }
            uploadHandler?.Dispose();
        }

        private HttpRequestMessage BuildMessage()
        {
            string target = url.Contains("://") ? url : "http://" + url;
            string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            bool redirected = !string.IsNullOrEmpty(server);
            if (redirected)
            {
                target = server.TrimEnd('/') + new Uri(target).PathAndQuery;
            }
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), target);
            if (redirected)
            {
                message.Headers.TryAddWithoutValidation("X-Original-Url", url);
            }
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
            }
            foreach (KeyValuePair<string, string> header in requestHeaders)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                {
                    // A content header (Content-Type...): the request's own value replaces the handler's.
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        private sealed class Reply
        {
            public long Code;
            public string Reason;
            public byte[] Body;
            public string ContentType;
            public Dictionary<string, string> Headers;
            public string Failure;
        }

        private static async Task<Reply> Exchange(Func<HttpRequestMessage> build, bool uploading, CancellationToken token)
        {
            Reply reply = new Reply();
            try
            {
                using (HttpRequestMessage message = build())
                using (HttpResponseMessage response = await Client.SendAsync(message, token).ConfigureAwait(false))
                {
                    reply.Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                    {
                        reply.Headers[header.Key] = string.Join(", ", header.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                    {
                        reply.Headers[header.Key] = string.Join(", ", header.Value);
                    }
                    reply.Body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    reply.Code = (long)response.StatusCode;
                    reply.Reason = response.ReasonPhrase;
                    reply.ContentType = response.Content.Headers.ContentType?.ToString();
                }
            }
            catch (OperationCanceledException)
            {
                reply.Failure = "Request timeout";
            }
            catch (HttpRequestException e)
            {
                reply.Failure = e.InnerException is SocketException s && (s.SocketErrorCode == SocketError.HostNotFound || s.SocketErrorCode == SocketError.TryAgain)
                    ? "Cannot resolve destination host"
                    : uploading ? "Failed to send data" : "Cannot connect to destination host";
            }
            catch (Exception e)
            {
                reply.Failure = e.Message;
            }
            return reply;
        }

        // Applies a finished exchange on the caller's (the main) thread; true once the request is done.
        private bool Poll()
        {
            if (finished)
            {
                return true;
            }
            // Frames here take no time of the clock, so the game's own timeouts (counted in frame
            // time) would expire before any answer came: a request in flight is waited for, as the
            // frames of a running game would take that time.
            if (pending == null || !pending.Wait(TimeSpan.FromSeconds(timeout > 0 ? timeout : 10)))
            {
                return false;
            }
            Reply reply = pending.Result;
            if (reply.Failure != null)
            {
                Finish(0, reply.Failure, true);
                return true;
            }
            responseHeaders = reply.Headers;
            downloadHandler?.Receive(reply.Body, reply.ContentType);
            status = reply.Code >= 400 ? reply.Code + " " + reply.Reason : null;
            Finish(reply.Code, status == null ? null : "HTTP/1.1 " + status, false);
            return true;
        }

        private void Finish(long responseCode, string failure, bool networkError)
        {
            finished = true;
            code = responseCode;
            this.failure = failure;
            this.networkError = networkError;
            downloadHandler?.Complete();
        }

        // WWW reports an HTTP error by its status alone ("404 Not Found").
        internal string WwwError => Poll() ? status ?? failure : null;
    }
}
