// Stand-in for the game's server: the API routes under /1/, /2/ and /admin/ (accounts, devices, users,
// mailbox, incentive links, marquee, promo codes, customers' credits, config, time, purchases, and the
// per-machine tournament players and results), and the save-file upload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal sealed partial class Server
    {
        private sealed class Account
        {
            public string Id;
            public string Session;
            public DateTime CreatedAt;
            public DateTime UpdatedAt;
            public readonly List<KeyValuePair<int, string>> Ids = new List<KeyValuePair<int, string>>();
            public readonly JsonObject NetworkData = new JsonObject();
            public readonly List<Mail> Mails = new List<Mail>();
            public readonly HashSet<string> Claimed = new HashSet<string>();
        }

        private sealed class Mail
        {
            public string Id;
            public JsonObject Payload;
            public DateTime CreatedAt;
            public bool Read;
            public bool Claimed;
            public bool Hidden;
        }

        private const int EmailNetwork = 0;

        private readonly DateTime m_started = DateTime.UtcNow;
        private readonly Dictionary<string, Account> m_accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> m_sessions = new Dictionary<string, Account>();
        private readonly Dictionary<string, JsonObject> m_devices = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, JsonObject> m_users = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, JsonObject> m_links = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, JsonObject> m_promos = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, JsonObject> m_customers = new Dictionary<string, JsonObject>();
        private readonly HashSet<string> m_tokens = new HashSet<string>();
        private readonly Dictionary<string, JsonObject> m_marquee = new Dictionary<string, JsonObject>();
        // The rewards program's members by account number: the birthday (MMDDYYYY) that a link must
        // give, and the account it links.
        private readonly Dictionary<string, KeyValuePair<string, JsonObject>> m_marqueeMembers = new Dictionary<string, KeyValuePair<string, JsonObject>>();
        private readonly Dictionary<string, JsonObject> m_players = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, Dictionary<string, JsonObject>> m_brackets = new Dictionary<string, Dictionary<string, JsonObject>>();
        private readonly Dictionary<string, string> m_uploads = new Dictionary<string, string>();
        private readonly SortedSet<string> m_configVersions = new SortedSet<string>();
        private JsonObject m_config;

        private void SeedApi()
        {
            m_links["credits5000"] = new JsonObject { ["RewardResource"] = "Credits", ["RewardAmount"] = "5000", ["Text"] = "You collected 5,000 free credits!" };
            AddPromo("WELCOME", "Credits", 10000, "Once Only", "Welcome! Here are 10,000 free credits.");
            AddPromo("DAILY", "Credits", 2500, "Daily", "Your daily 2,500 credits.");
            m_marqueeMembers["100200300"] = new KeyValuePair<string, JsonObject>("01311985", new JsonObject
            {
                ["PlayerId"] = "100200300", ["Level"] = "Gold", ["TierPointsBalance"] = 12500, ["CompsBalance"] = 2550,
                ["EffectiveDate"] = Stamp(m_started.AddYears(-2)), ["ExpirationDate"] = Stamp(m_started.AddYears(1)),
            });

            // The app config is revision 1 of every version, when the data files hold one.
            string file = m_content == null ? null : new[] { "Config.txt", "Config.json" }.Select(f => Path.Combine(m_content, f)).FirstOrDefault(File.Exists);
            if (file != null)
            {
                try
                {
                    m_config = JsonNode.Parse(File.ReadAllText(file)) as JsonObject;
                }
                catch (System.Text.Json.JsonException)
                {
                }
            }
        }

        private void AddPromo(string code, string type, double quantity, string limit, string message)
        {
            var payload = new JsonObject
            {
                ["SchemaVersion"] = 1, ["PromoCode"] = code, ["Type"] = type, ["Quantity"] = quantity, ["RewardMessage"] = message,
                ["LimitTime"] = limit, ["LimitUserType"] = "All", ["Claimable"] = 1,
            };
            m_promos[code] = new JsonObject
            {
                ["id"] = NewId(), ["promoName"] = code, ["promoCode"] = code, ["payload"] = payload.ToJsonString(s_json), ["schemaVersion"] = 1,
                ["claimed"] = 0, ["available"] = 1000, ["startTime"] = Stamp(m_started.AddDays(-1)), ["endTime"] = Stamp(m_started.AddYears(1)),
                ["createdAt"] = Stamp(m_started), ["updatedAt"] = Stamp(m_started),
            };
        }

        private Reply? Route(Request r)
        {
            string root = r[0];
            if (root == "2" && r.Is("POST", "2", "purchases", "verify", "*"))
            {
                // No store receipt is ever valid here.
                return Error(400, "Purchase could not be verified");
            }
            if (root == "admin" && r.Is("GET", "admin", "config", "getVersionList"))
            {
                return Json(new JsonObject { ["VersionList"] = new JsonArray(m_configVersions.Select(v => (JsonNode)v).ToArray()) });
            }
            if (r.Form != null && r.Is("POST", ""))
            {
                // A save file sent for support, kept under its key.
                var key = System.Text.RegularExpressions.Regex.Match(r.Form, "name=\"key\"\r\n\r\n([^\r]*)");
                if (!key.Success)
                {
                    return Error(400, "No key");
                }
                m_uploads[key.Groups[1].Value] = r.Form;
                return Json(new JsonObject { ["key"] = key.Groups[1].Value });
            }
            if (root != "1")
            {
                return null;
            }

            switch (r[1])
            {
                case "time":
                    return r.Is("GET", "1", "time", "current") ? Json(new JsonObject { ["currentTime"] = Stamp(DateTime.UtcNow) }) : (Reply?)null;
                case "config":
                    return r.Is("GET", "1", "config", "*") ? GetConfig(r) : (Reply?)null;
                case "accounts":
                    return Accounts(r);
                case "devices":
                    return Devices(r);
                case "login":
                case "users":
                    return Users(r);
                case "customers":
                    return Customers(r);
                case "games":
                    return r.Method == "GET" && (r.Path.Length == 3 || r.Path.Length == 4) ? Json(new JsonObject { ["games"] = Games(r[r.Path.Length - 1]) }) : (Reply?)null;
                case "tournaments":
                    return MachineTournaments(r);
                case "marquee":
                    return Marquee(r);
            }

            // The rest belongs to the session's account.
            if (r[1] != "messages" && r[1] != "incentives" && r[1] != "promoCodes")
            {
                return null;
            }
            Account account;
            if (r.Session == null || !m_sessions.TryGetValue(r.Session, out account))
            {
                return Error(401, "No session");
            }
            if (r.Is("GET", "1", "messages"))
            {
                return Json(new JsonObject { ["messages"] = new JsonArray(account.Mails.Where(m => !m.Hidden && !m.Claimed).Select(ToJson).ToArray()) });
            }
            if (r.Is("POST", "1", "messages", "readAll"))
            {
                account.Mails.ForEach(m => m.Read = true);
                return NoContent();
            }
            if (r.Is("POST", "1", "messages", "*", "claim") || r.Is("POST", "1", "messages", "*", "hide"))
            {
                var mail = account.Mails.Find(m => m.Id == r[2]);
                if (mail == null)
                {
                    return Error(404, "No such message");
                }
                if (r[3] == "hide")
                {
                    mail.Hidden = true;
                    return NoContent();
                }
                if (mail.Claimed)
                {
                    return Error(409, "Message already claimed");
                }
                mail.Claimed = mail.Read = true;
                return NoContent();
            }
            if (r.Is("PUT", "1", "incentives", "links", "*"))
            {
                JsonObject link;
                if (!m_links.TryGetValue(r[3], out link))
                {
                    return Json(new JsonObject { ["Response"] = "not_valid", ["Text"] = "This link is not valid." });
                }
                if (!account.Claimed.Add("link:" + r[3]))
                {
                    return Json(new JsonObject { ["Response"] = "not_valid", ["Text"] = "You have already collected this reward." });
                }
                var reply = (JsonObject)link.DeepClone();
                reply["Response"] = "success";
                return Json(reply);
            }
            if (r.Is("GET", "1", "promoCodes", "*", "claim"))
            {
                JsonObject promo;
                if (!m_promos.TryGetValue(r[2], out promo))
                {
                    return Error(404, "Unknown promo code");
                }
                // A daily code is claimed once a day (UTC), any other once.
                string day = ((string)promo["payload"]).Contains("\"Daily\"") ? ":" + DateTime.UtcNow.ToString("yyyy-MM-dd") : "";
                bool first = account.Claimed.Add("promo:" + promo["promoCode"] + day);
                if (first)
                {
                    promo["claimed"] = (int)promo["claimed"] + 1;
                }
                return Json(new JsonObject { ["Response"] = first ? "success" : "already_claimed", ["PromoCode"] = promo.DeepClone() });
            }
            return null;
        }

        private Reply GetConfig(Request r)
        {
            if (m_config == null)
            {
                return Error(404, "No config");
            }
            m_configVersions.Add(r[2]);
            int last;
            int.TryParse(r.Query["lastRevision"], out last);
            if (last >= 1)
            {
                return NoContent();
            }
            return Json(new JsonObject
            {
                ["Id"] = "config-" + r[2], ["AppCode"] = r.AppId, ["Version"] = r[2], ["Revision"] = 1, ["Config"] = m_config.DeepClone(),
                ["CreatedAt"] = Stamp(m_started), ["UpdatedAt"] = Stamp(m_started),
            });
        }

        private Reply? Accounts(Request r)
        {
            if (r.Is("POST", "1", "accounts", "identify"))
            {
                var ids = r.Body == null ? null : r.Body["Ids"] as JsonArray;
                var keys = ids == null ? new List<KeyValuePair<int, string>>() : ids.OfType<JsonObject>()
                    .Select(n => new KeyValuePair<int, string>((int)n["AuthNetwork"], (string)n["AuthData"]?["NetworkId"]))
                    .Where(k => !string.IsNullOrEmpty(k.Value)).ToList();
                if (keys.Count == 0)
                {
                    return Error(400, "No ids to identify");
                }
                var account = keys.Select(k => m_accounts.GetValueOrDefault(k.Key + ":" + k.Value)).FirstOrDefault(a => a != null);
                if (account == null)
                {
                    account = new Account { Id = NewId(), CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
                    SeedMailbox(account);
                }
                foreach (var key in keys.Where(k => !m_accounts.ContainsKey(k.Key + ":" + k.Value)))
                {
                    m_accounts[key.Key + ":" + key.Value] = account;
                    account.Ids.Add(key);
                }
                if (account.Session != null)
                {
                    m_sessions.Remove(account.Session);
                }
                account.Session = Guid.NewGuid().ToString("N");
                m_sessions[account.Session] = account;
                return Json(ToJson(account));
            }

            Account me;
            if (r.Session == null || !m_sessions.TryGetValue(r.Session, out me))
            {
                return Error(401, "No session");
            }
            if (r.Is("GET", "1", "accounts", "me"))
            {
                return Json(ToJson(me));
            }
            if (r.Is("POST", "1", "accounts", "save"))
            {
                var data = new JsonObject();
                foreach (string field in new[] { "TotalSpend", "VipTier", "Level", "PayerChurnProbability", "MedianWallet" })
                {
                    data[field] = r.Num(field);
                }
                me.NetworkData[r.AppId ?? "app"] = data;
                me.UpdatedAt = DateTime.UtcNow;
                return Json(ToJson(me));
            }
            if (r.Is("POST", "1", "accounts", "email"))
            {
                string email = r.Str("Email");
                if (email == null || !email.Contains("@"))
                {
                    return Error(400, "Invalid e-mail address");
                }
                if (!me.Ids.Any(k => k.Key == EmailNetwork && k.Value == email))
                {
                    me.Ids.Add(new KeyValuePair<int, string>(EmailNetwork, email));
                }
                return NoContent();
            }
            return null;
        }

        private Reply? Devices(Request r)
        {
            string id;
            if (r.Is("POST", "1", "devices"))
            {
                id = NewId();
            }
            else if (r.Is("PUT", "1", "devices", "*"))
            {
                id = r[2];
            }
            else
            {
                return null;
            }
            m_devices[id] = new JsonObject { ["Id"] = id, ["PushToken"] = r.Str("PushToken"), ["AppVersion"] = r.Str("AppVersion"), ["AppPlatform"] = r.Str("AppPlatform") };
            return Json(m_devices[id].DeepClone());
        }

        private Reply? Users(Request r)
        {
            if (r.Is("PUT", "1", "users", "*"))
            {
                var user = m_users.Values.FirstOrDefault(u => (string)u["ObjectId"] == r[2]);
                if (user == null)
                {
                    return Error(404, "No such user");
                }
                user["GameData"] = r.Str("GameData");
                user["SessionIdentifier"] = r.Str("SessionIdentifier");
                return Json(new JsonObject { ["UpdatedAt"] = Stamp(DateTime.UtcNow), ["Result"] = "success" });
            }
            bool login = r.Is("POST", "1", "login");
            if (!login && !r.Is("POST", "1", "users"))
            {
                return null;
            }
            string key = r.Num("AuthNetwork") + ":" + (string)r.Body?["AuthData"]?["NetworkId"];
            JsonObject found;
            if (!m_users.TryGetValue(key, out found))
            {
                if (login)
                {
                    return Error(404, "No such user");
                }
                found = m_users[key] = new JsonObject { ["ObjectId"] = NewId(), ["GameData"] = null, ["SessionIdentifier"] = Guid.NewGuid().ToString("N") };
            }
            return Json(new JsonObject
            {
                ["User"] = new JsonObject { ["ObjectId"] = (string)found["ObjectId"], ["GameData"] = (string)found["GameData"] },
                ["SessionIdentifier"] = (string)found["SessionIdentifier"],
            });
        }

        /// <summary>
        /// A customer's credits change only through its transactions; a token already applied is not
        /// applied again.
        /// </summary>
        private Reply? Customers(Request r)
        {
            JsonObject customer;
            if (r.Method == "GET" && r.Path.Length == 3)
            {
                return m_customers.TryGetValue(r[2], out customer) ? Json(customer.DeepClone()) : Error(404, "No such customer");
            }
            bool init = r.Is("PUT", "1", "customers", "initCustomer");
            bool add = r.Is("PUT", "1", "customers", "*", "addCredits");
            if (!init && !add && !r.Is("PUT", "1", "customers", "*", "setCredits"))
            {
                return null;
            }
            string id = init ? r.Str("customerId") : r[2];
            if (string.IsNullOrEmpty(id))
            {
                return Error(400, "No customer id");
            }
            if (!m_customers.TryGetValue(id, out customer))
            {
                if (!init)
                {
                    return Error(404, "No such customer");
                }
                customer = m_customers[id] = new JsonObject { ["id"] = id, ["accountId"] = id, ["credits"] = 0.0, ["createdAt"] = Stamp(DateTime.UtcNow) };
            }
            string token = r.Str("token");
            if (string.IsNullOrEmpty(token) || m_tokens.Add(id + ":" + token))
            {
                customer["credits"] = (add ? (double)customer["credits"] : 0) + r.Num("credits");
                customer["updatedAt"] = Stamp(DateTime.UtcNow);
            }
            return Json(new JsonObject { ["credits"] = (double)customer["credits"] });
        }

        /// <summary>
        /// The partners' web games: each that a bundle of the app config names a provider's game id
        /// for, with its page on the partner's site and the customer's token for it.
        /// </summary>
        private JsonArray Games(string customer)
        {
            var games = new JsonArray();
            foreach (JsonNode bundle in m_config?["Bundles"]?["Bundles"] as JsonArray ?? new JsonArray())
            {
                string id = (string)bundle?["ProviderData"]?["GameID"];
                if (id != null)
                {
                    games.Add(new JsonObject { ["id"] = id, ["url"] = "https://partner.example/games/" + id, ["token"] = customer + ":" + id });
                }
            }
            return games;
        }

        private Reply? Marquee(Request r)
        {
            if (r.Is("POST", "1", "marquee", "link"))
            {
                string player = r.Str("PlayerId");
                KeyValuePair<string, JsonObject> member;
                if (player == null || !m_marqueeMembers.TryGetValue(player, out member) || member.Key != r.Str("Birthday"))
                {
                    return Error(400, "Account not found");
                }
                m_marquee[player] = member.Value;
                return Json(member.Value.DeepClone());
            }
            JsonObject account;
            if (r.Is("GET", "1", "marquee", "info", "*"))
            {
                return m_marquee.TryGetValue(r[3], out account) ? Json(account.DeepClone()) : Error(404, "Account not linked");
            }
            return null;
        }

        /// <summary>
        /// Per-machine tournaments: players, the results they post to a bracket, and a bracket's board.
        /// </summary>
        private Reply? MachineTournaments(Request r)
        {
            JsonObject player;
            if (r[2] == "players")
            {
                if (r.Is("POST", "1", "tournaments", "players") || r.Is("PUT", "1", "tournaments", "players", "*"))
                {
                    var sent = r.Body?["TournamentPlayer"] as JsonObject;
                    string id = r.Path.Length == 4 ? r[3] : (string)sent?["GameUserId"];
                    if (string.IsNullOrEmpty(id))
                    {
                        return Error(400, "No GameUserId");
                    }
                    if (!m_players.TryGetValue(id, out player))
                    {
                        if (r.Method == "PUT")
                        {
                            return Error(404, "No such player");
                        }
                        player = m_players[id] = new JsonObject { ["ObjectId"] = NewId(), ["GameUserId"] = id };
                    }
                    player["ScreenName"] = (string)sent?["ScreenName"];
                    player["NetworkId"] = (string)sent?["NetworkId"];
                    return Json(new JsonObject { ["TournamentPlayer"] = player.DeepClone() });
                }
                if (r.Is("GET", "1", "tournaments", "players", "*"))
                {
                    return m_players.TryGetValue(r[3], out player) ? Json(new JsonObject { ["TournamentPlayer"] = player.DeepClone() }) : Error(404, "No such player");
                }
                return null;
            }

            Dictionary<string, JsonObject> bracket;
            if (!m_brackets.TryGetValue(r[2] ?? "", out bracket))
            {
                bracket = new Dictionary<string, JsonObject>();
            }
            if (r.Is("POST", "1", "tournaments", "*", "results"))
            {
                string id = (string)r.Body?["TournamentPlayer"]?["GameUserId"];
                if (string.IsNullOrEmpty(id))
                {
                    return Error(400, "No GameUserId");
                }
                var run = new JsonObject { ["TournamentType"] = r[2] };
                run["TournamentPlayerResult"] = m_players.TryGetValue(id, out player) ? player.DeepClone() : r.Body["TournamentPlayer"].DeepClone();
                foreach (string field in new[] { "Level", "FinalScore", "FinalSpend", "FinalSpins", "VipPoints" })
                {
                    run[field] = r.Num(field);
                }
                run["RunData"] = r.Str("RunData");
                bracket[id] = run;
                m_brackets[r[2]] = bracket;
                return Json(new JsonObject { ["Response"] = "success" });
            }
            if (r.Is("GET", "1", "tournaments", "*", "*"))
            {
                // The pool is a tenth of what the bracket's runs spent.
                return Json(new JsonObject
                {
                    ["Opponents"] = new JsonArray(bracket.Where(b => b.Key != r[3]).Select(b => b.Value.DeepClone()).ToArray()),
                    ["Pool"] = Math.Floor(bracket.Values.Sum(b => (double)b["FinalSpend"]) / 10),
                });
            }
            return null;
        }

        private void SeedMailbox(Account account)
        {
            AddMail(account, new JsonObject { ["Type"] = "FreeCredits", ["Title"] = "A gift for you", ["Message"] = "Enjoy 10,000 free credits!", ["FreeCredits"] = 10000 });
            AddMail(account, new JsonObject
            {
                ["Type"] = "FreeSpins", ["Title"] = "Free spins", ["Message"] = "10 free spins on us!", ["ResourceAmount"] = 10,
                ["MachineList"] = GameServerHost.FreeSpinMachines, ["BetAmount"] = 100, ["StatsKey"] = "mailFreeSpins",
            });
            AddMail(account, new JsonObject { ["Type"] = "Coupon", ["Title"] = "Coupon", ["Message"] = "20% more credits on your next purchase!", ["Coupon"] = 20 });
        }

        private static void AddMail(Account account, JsonObject payload)
        {
            var mail = new Mail { Id = NewId(), Payload = payload, CreatedAt = DateTime.UtcNow };
            payload["ObjectId"] = mail.Id;
            account.Mails.Add(mail);
        }

        private static JsonNode ToJson(Mail mail)
        {
            return new JsonObject
            {
                ["id"] = mail.Id, ["schemaVersion"] = 1, ["payload"] = mail.Payload.ToJsonString(s_json), ["createdAt"] = Stamp(mail.CreatedAt),
                ["updatedAt"] = Stamp(mail.CreatedAt), ["read"] = mail.Read, ["claimed"] = mail.Claimed, ["hidden"] = mail.Hidden,
            };
        }

        private static JsonObject ToJson(Account account)
        {
            var data = (JsonObject)account.NetworkData.DeepClone();
            return new JsonObject
            {
                ["Id"] = account.Id, ["CannonicalId"] = account.Id, ["SessionToken"] = account.Session,
                ["Apps"] = new JsonArray(data.Select(d => (JsonNode)d.Key).ToArray()), ["NetworkData"] = data,
                ["NetworkIds"] = new JsonArray(account.Ids.Select(k => (JsonNode)new JsonObject { ["Network"] = k.Key, ["Id"] = k.Value }).ToArray()),
                ["CreatedAt"] = Stamp(account.CreatedAt), ["UpdatedAt"] = Stamp(account.UpdatedAt),
            };
        }
    }
}
