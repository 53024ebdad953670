// Stand-in for the support helpdesk the game talks to (/api/v2/): tickets sent by players, their comments,
// and the help-center articles; and for the page the game polls to see that the network is up.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal sealed partial class Server
    {
        private readonly List<JsonObject> m_tickets = new List<JsonObject>();
        private readonly Dictionary<double, JsonArray> m_comments = new Dictionary<double, JsonArray>();
        private readonly Dictionary<string, double> m_requesters = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

        private Reply? RouteHelpdesk(Request r)
        {
            if (r.Is("GET", ""))
            {
                return Json(new JsonObject { ["ok"] = true });
            }
            if (r[0] != "api" || r[1] != "v2")
            {
                return null;
            }
            if (r.Is("GET", "api", "v2", "help_center", "*", "articles.json"))
            {
                var file = Content(r);
                // Articles come from a file under the content folder when one exists; otherwise
                // this stub answers an empty article list, whereas a live help center returns the
                // articles it holds.
                return file.Status == 200 ? file : Json(new JsonObject { ["articles"] = new JsonArray() });
            }
            var sent = r.Body?["request"] as JsonObject;
            if (r.Is("POST", "api", "v2", "requests.json"))
            {
                string email = (string)sent?["requester"]?["email"];
                string body = (string)sent?["comment"]?["body"];
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(body))
                {
                    return Json(new JsonObject { ["error"] = "RecordInvalid" }, 422);
                }
                double requester;
                if (!m_requesters.TryGetValue(email, out requester))
                {
                    requester = m_requesters[email] = m_requesters.Count + 1;
                }
                var fields = new JsonArray();
                foreach (var field in (sent["custom_fields"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().SelectMany(f => f))
                {
                    fields.Add(new JsonObject { ["id"] = double.Parse(field.Key), ["value"] = field.Value?.DeepClone() });
                }
                double id = m_tickets.Count + 1;
                var ticket = new JsonObject
                {
                    ["url"] = "/api/v2/requests/" + id + ".json", ["id"] = id, ["status"] = "new", ["subject"] = (string)sent["subject"], ["description"] = body,
                    ["requester_id"] = requester, ["created_at"] = Stamp(DateTime.UtcNow), ["updated_at"] = Stamp(DateTime.UtcNow), ["custom_fields"] = fields,
                };
                m_tickets.Add(ticket);
                m_comments[id] = new JsonArray();
                AddComment(id, requester, body);
                return Json(new JsonObject { ["request"] = ticket.DeepClone() }, 201);
            }

            // The rest is the signed-in requester's own tickets.
            double me;
            string user = r.Authorization != null && r.Authorization.StartsWith("Basic ") ? Encoding.ASCII.GetString(Convert.FromBase64String(r.Authorization.Substring(6))).Split(':')[0] : "";
            if (!m_requesters.TryGetValue(user, out me))
            {
                return Json(new JsonObject { ["error"] = "Couldn't authenticate you" }, 401);
            }
            if (r.Is("GET", "api", "v2", "requests", "search.json"))
            {
                var statuses = (r.Query["status"] ?? "").Split(',');
                return Json(new JsonObject { ["requests"] = new JsonArray(m_tickets.Where(t => (double)t["requester_id"] == me && statuses.Contains((string)t["status"])).Select(t => t.DeepClone()).ToArray()) });
            }
            var mine = m_tickets.FirstOrDefault(t => (double)t["requester_id"] == me && (r[3] == t["id"] + ".json" || r[3] == t["id"].ToString()));
            if (mine == null)
            {
                return null;
            }
            double ticketId = (double)mine["id"];
            if (r.Is("GET", "api", "v2", "requests", "*", "comments.json"))
            {
                var users = new JsonArray(m_comments[ticketId].Select(c => (double)c["author_id"]).Distinct()
                    .Select(a => (JsonNode)new JsonObject { ["id"] = a, ["name"] = m_requesters.First(q => q.Value == a).Key, ["agent"] = false }).ToArray());
                return Json(new JsonObject { ["comments"] = m_comments[ticketId].DeepClone(), ["users"] = users });
            }
            if (r.Is("PUT", "api", "v2", "requests", "*") && sent?["comment"]?["body"] != null)
            {
                AddComment(ticketId, me, (string)sent["comment"]["body"]);
                mine["status"] = "open";
                mine["updated_at"] = Stamp(DateTime.UtcNow);
                return Json(new JsonObject { ["request"] = mine.DeepClone() });
            }
            return null;
        }

        private void AddComment(double ticket, double author, string body)
        {
            m_comments[ticket].Add(new JsonObject { ["id"] = m_comments.Values.Sum(c => c.Count) + 1, ["author_id"] = author, ["plain_body"] = body });
        }
    }
}
