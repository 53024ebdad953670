// Stand-in for the game's server: a plain HTTP server on 127.0.0.1 that answers every route the game
// calls (accounts, devices, mailbox, incentive links, promo codes, customers' credits, config, server
// time, purchase verification, tournaments, support tickets, content files) from its own in-memory state.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
    public static class GameServerHost
    {
        private static HttpListener s_listener;

        /// <summary>
        /// The base URL of the running server, null when stopped.
        /// </summary>
        public static string BaseUrl { get; private set; }

        /// <summary>
        /// Comma-separated machine names the seeded free-spins mail offers.
        /// </summary>
        public static string FreeSpinMachines = "";

        /// <summary>
        /// Starts the server on a free port of 127.0.0.1 and returns its base URL. Content requests are
        /// answered from contentFolder (the project's data files), or 404 when it is null or lacks the file.
        /// </summary>
        public static string Start(string contentFolder = null)
        {
            if (s_listener != null)
            {
                return BaseUrl;
            }

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            s_listener = listener;
            BaseUrl = "http://127.0.0.1:" + port;

            var server = new Server(contentFolder);
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    _ = Task.Run(() => server.Handle(context));
                }
            });
            return BaseUrl;
        }

        public static void Stop()
        {
            if (s_listener == null)
            {
                return;
            }
            s_listener.Close();
            s_listener = null;
            BaseUrl = null;
        }
    }

    /// <summary>
    /// One request as the routes see it.
    /// </summary>
    internal sealed class Request
    {
        public string Method;
        public string[] Path;
        public NameValueCollection Query;
        public JsonObject Body;
        public string Form;
        public string Session;
        public string AppId;
        public string Authorization;

        public string this[int i] { get { return i < Path.Length ? Path[i] : null; } }

        public bool Is(string method, params string[] path)
        {
            if (Method != method || Path.Length != path.Length)
            {
                return false;
            }
            for (int i = 0; i < path.Length; i++)
            {
                if (path[i] != "*" && path[i] != Path[i])
                {
                    return false;
                }
            }
            return true;
        }

        public string Str(string name)
        {
            return Body != null && Body[name] != null ? Body[name].ToString() : null;
        }

        public double Num(string name)
        {
            double value;
            return double.TryParse(Str(name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }

    internal struct Reply
    {
        public int Status;
        public byte[] Body;
        public string ContentType;
    }

    internal sealed partial class Server
    {
        private static readonly System.Text.Json.JsonSerializerOptions s_json = new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly object m_lock = new object();
        private readonly string m_content;

        public Server(string contentFolder)
        {
            m_content = contentFolder;
            SeedApi();
        }

        public void Handle(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                var request = Read(context.Request);
                lock (m_lock)
                {
                    reply = Route(request) ?? RouteTournaments(request) ?? RouteHelpdesk(request) ?? Content(request);
                }
            }
            catch (Exception e)
            {
                // A body the routes cannot read.
                reply = Error(400, "Bad request: " + e.Message);
            }

            var response = context.Response;
            response.StatusCode = reply.Status;
            if (reply.Body != null)
            {
                response.ContentType = reply.ContentType;
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            }
            response.Close();
        }

        private static Request Read(HttpListenerRequest raw)
        {
            var request = new Request
            {
                Method = raw.HttpMethod,
                Path = Array.ConvertAll(raw.Url.AbsolutePath.Trim('/').Split('/'), Uri.UnescapeDataString),
                Query = raw.QueryString,
                Session = raw.Headers["x-rocket-session-id"],
                AppId = raw.Headers["x-rocket-app-id"],
                Authorization = raw.Headers["Authorization"],
            };
            string text = new StreamReader(raw.InputStream, Encoding.UTF8).ReadToEnd();
            if (raw.ContentType != null && raw.ContentType.StartsWith("multipart/form-data"))
            {
                request.Form = text;
            }
            else if (text.Trim().Length > 0)
            {
                request.Body = JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject;
            }
            return request;
        }

        /// <summary>
        /// A GET that no route takes is a content file: the path under the content folder, else the file
        /// name at its top, else 404.
        /// </summary>
        private Reply Content(Request request)
        {
            if (request.Method == "GET" && m_content != null && request.Path.Length > 0)
            {
                string root = Path.GetFullPath(m_content).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (string candidate in new[] { Path.Combine(request.Path), request.Path[request.Path.Length - 1] })
                {
                    string file = Path.GetFullPath(Path.Combine(root, candidate));
                    if (file.StartsWith(root, StringComparison.Ordinal) && File.Exists(file))
                    {
                        return new Reply { Status = 200, Body = File.ReadAllBytes(file), ContentType = "application/octet-stream" };
                    }
                }
            }
            return Error(404, "Not found: /" + string.Join("/", request.Path));
        }

        private static Reply Json(JsonNode body, int status = 200)
        {
            return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(body.ToJsonString(s_json)), ContentType = "application/json" };
        }

        private static Reply NoContent()
        {
            return new Reply { Status = 204 };
        }

        private static Reply Error(int code, string error)
        {
            return Json(new JsonObject { ["Code"] = code, ["Error"] = error }, code);
        }

        private static string Stamp(DateTime time)
        {
            return time.ToString("o");
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 16);
        }
    }
}
