// Stand-in for the game's real-time tournament service, under /rt/: rounds per bet range that run for a
// while and pay their pool to the top three, ranked by the credits the joined players win; the weekly
// leaderboard of those scores, with its payouts and jackpot claimed once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal sealed partial class Server
    {
        private sealed class Round
        {
            public int Tier;
            public string Id;
            public DateTime Start;
            public bool Finished;
            public long Pool;
            public readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
        }

        private const int RoundSeconds = 300;
        private const int GraceSeconds = 30;
        private static readonly int[][] Tiers = { new[] { 1, 999 }, new[] { 1000, 10000000 } };
        private static readonly int[] TopShares = { 50, 30, 20 };
        private static readonly long[] WeeklyPayouts = { 500000, 250000, 100000, 50000, 25000 };

        private readonly Round[] m_rounds = new Round[Tiers.Length];
        private readonly Dictionary<string, JsonObject> m_entrants = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, JsonArray> m_results = new Dictionary<string, JsonArray>();
        private readonly Dictionary<DateTime, Dictionary<string, long>> m_weeks = new Dictionary<DateTime, Dictionary<string, long>>();
        private readonly Dictionary<DateTime, long> m_weekBets = new Dictionary<DateTime, long>();
        private readonly HashSet<string> m_rtClaimed = new HashSet<string>();

        private Reply? RouteTournaments(Request r)
        {
            if (r[0] != "rt")
            {
                return null;
            }
            string user = r.Query["UserId"] ?? r.Str("UserId") ?? "";
            DateTime now = DateTime.UtcNow;
            for (int tier = 0; tier < Tiers.Length; tier++)
            {
                Advance(tier, now);
            }

            if (r.Is("GET", "rt", "tournaments"))
            {
                return List(user, now, m_rounds);
            }
            if (r.Is("GET", "rt", "tournaments", "*"))
            {
                var round = m_rounds.FirstOrDefault(t => t.Id == r[2]);
                return round == null ? Error(404, "No such tournament") : List(user, now, new[] { round });
            }
            if (user.Length == 0)
            {
                return Error(400, "No UserId");
            }
            if (r.Is("POST", "rt", "join"))
            {
                m_entrants[user] = new JsonObject
                {
                    ["Name"] = r.Str("Name"), ["FBId"] = r.Str("FBId"), ["VIPLevel"] = (int)r.Num("VIPTier"), ["Payer"] = r.Str("Payer"), ["GameVersion"] = r.Str("GameVersion"),
                };
                return List(user, now, m_rounds);
            }
            if (r.Is("GET", "rt", "weekly"))
            {
                DateTime week = WeekStart(now);
                return Json(new JsonObject { ["Current"] = Weekly(user, week, false), ["Last"] = Weekly(user, week.AddDays(-7), true) });
            }
            if (!m_entrants.ContainsKey(user))
            {
                return Error(404, "Not joined");
            }
            if (r.Is("POST", "rt", "rank"))
            {
                long bet = (long)r.Num("Bet");
                var round = m_rounds.FirstOrDefault(t => Tiers[t.Tier][0] <= bet && bet <= Tiers[t.Tier][1]);
                if (round != null && !round.Finished && bet > 0)
                {
                    round.Scores[user] = round.Scores.GetValueOrDefault(user) + Math.Max(0, (long)r.Num("Won"));
                    round.Pool += bet / 10;
                    DateTime week = WeekStart(now);
                    m_weekBets[week] = m_weekBets.GetValueOrDefault(week) + bet;
                }
                return List(user, now, m_rounds);
            }
            if (r.Is("POST", "rt", "claims", "*"))
            {
                var claims = (JsonArray)Weekly(user, WeekStart(now).AddDays(-7), true)["Claims"];
                var claim = claims.FirstOrDefault(c => (string)c["Id"] == r[2]);
                if (claim == null)
                {
                    return m_rtClaimed.Contains(user + "/" + r[2]) ? Error(409, "Already claimed") : Error(404, "No such claim");
                }
                m_rtClaimed.Add(user + "/" + r[2]);
                return Json(claim.DeepClone());
            }
            return null;
        }

        /// <summary>
        /// Finishes the round whose time is up, paying its pool, and starts the next once the grace
        /// period is over.
        /// </summary>
        private void Advance(int tier, DateTime now)
        {
            var round = m_rounds[tier];
            if (round == null)
            {
                m_rounds[tier] = new Round { Tier = tier, Id = tier + "-" + now.Ticks, Start = now };
                return;
            }
            if (!round.Finished && now >= round.Start.AddSeconds(RoundSeconds))
            {
                round.Finished = true;
                var ranking = Ranking(round);
                var week = m_weeks.GetValueOrDefault(WeekStart(round.Start)) ?? (m_weeks[WeekStart(round.Start)] = new Dictionary<string, long>());
                for (int i = 0; i < ranking.Count; i++)
                {
                    long win = i < TopShares.Length && ranking[i].Value > 0 ? round.Pool * TopShares[i] / 100 : 0;
                    if (!m_results.ContainsKey(ranking[i].Key))
                    {
                        m_results[ranking[i].Key] = new JsonArray();
                    }
                    m_results[ranking[i].Key].Add(new JsonObject { ["Tier"] = tier, ["Position"] = i, ["WinAmount"] = win });
                    week[ranking[i].Key] = week.GetValueOrDefault(ranking[i].Key) + ranking[i].Value;
                }
            }
            int cycle = RoundSeconds + GraceSeconds;
            if (now >= round.Start.AddSeconds(cycle))
            {
                var start = round.Start.AddSeconds(Math.Floor((now - round.Start).TotalSeconds / cycle) * cycle);
                m_rounds[tier] = new Round { Tier = tier, Id = tier + "-" + start.Ticks, Start = start };
            }
        }

        private static List<KeyValuePair<string, long>> Ranking(Round round)
        {
            return round.Scores.OrderByDescending(s => s.Value).ToList();
        }

        /// <summary>
        /// The rounds as the player sees them, with the results of the rounds it finished since it last
        /// asked.
        /// </summary>
        private Reply List(string user, DateTime now, IEnumerable<Round> rounds)
        {
            var list = new JsonArray();
            foreach (var round in rounds)
            {
                var ranking = Ranking(round);
                int position = ranking.FindIndex(s => s.Key == user);
                DateTime end = round.Start.AddSeconds(round.Finished ? RoundSeconds + GraceSeconds : RoundSeconds);
                list.Add(new JsonObject
                {
                    ["Info"] = new JsonObject
                    {
                        ["Id"] = round.Id, ["Tier"] = round.Tier, ["MinBet"] = Tiers[round.Tier][0], ["MaxBet"] = Tiers[round.Tier][1],
                        ["DurationSeconds"] = RoundSeconds, ["GracePeriodSeconds"] = GraceSeconds,
                    },
                    ["Active"] = !round.Finished, ["SecondsRemaining"] = (int)Math.Ceiling(Math.Max(0, (end - now).TotalSeconds)),
                    ["PrizeTotal"] = round.Pool, ["PlayerCount"] = ranking.Count, ["PlayerPosition"] = position,
                    ["PlayerScore"] = position < 0 ? 0 : ranking[position].Value,
                    ["Leaders"] = Entrants(ranking.Take(10)),
                    ["LocalPlayers"] = Entrants(position < 0 ? ranking.Take(0) : ranking.Skip(Math.Max(0, position - 2)).Take(Math.Min(position, 2) + 1)),
                });
            }
            JsonArray results;
            if (!m_results.TryGetValue(user, out results))
            {
                results = new JsonArray();
            }
            m_results.Remove(user);
            return Json(new JsonObject { ["Tournaments"] = list, ["Results"] = results });
        }

        private JsonArray Entrants(IEnumerable<KeyValuePair<string, long>> scores)
        {
            return new JsonArray(scores.Select(s =>
            {
                var entrant = m_entrants.GetValueOrDefault(s.Key);
                return (JsonNode)new JsonObject
                {
                    ["Name"] = (string)entrant?["Name"], ["FBId"] = (string)entrant?["FBId"], ["VIPLevel"] = entrant == null ? 0 : (int)entrant["VIPLevel"], ["Score"] = s.Value,
                };
            }).ToArray());
        }

        /// <summary>
        /// The weekly board of the week starting at week; a finished week carries the player's unclaimed
        /// prizes: its position payout and, for first place, the jackpot (1% of the week's bets).
        /// </summary>
        private JsonObject Weekly(string user, DateTime week, bool finished)
        {
            var ranking = (m_weeks.GetValueOrDefault(week) ?? new Dictionary<string, long>()).OrderByDescending(s => s.Value).ToList();
            int rank = ranking.FindIndex(s => s.Key == user);
            long jackpot = m_weekBets.GetValueOrDefault(week) / 100;
            var claims = new JsonArray();
            string stamp = week.ToString("yyyyMMdd");
            if (finished && rank >= 0 && rank < WeeklyPayouts.Length)
            {
                claims.Add(new JsonObject { ["Id"] = "weekly-" + stamp + "-" + rank, ["Amount"] = WeeklyPayouts[rank] });
                if (rank == 0 && jackpot > 0)
                {
                    claims.Add(new JsonObject { ["Id"] = "jackpot-" + stamp, ["Amount"] = jackpot });
                }
            }
            return new JsonObject
            {
                ["StartTime"] = Stamp(week), ["StopTime"] = Stamp(week.AddDays(7)), ["PlayerRank"] = rank, ["PlayerScore"] = rank < 0 ? 0 : ranking[rank].Value,
                ["Leaders"] = Entrants(ranking.Take(10)), ["PositionPayouts"] = new JsonArray(WeeklyPayouts.Select(p => (JsonNode)p).ToArray()),
                ["JackpotPrize"] = jackpot,
                ["Claims"] = new JsonArray(claims.Where(c => !m_rtClaimed.Contains(user + "/" + (string)c["Id"])).Select(c => c.DeepClone()).ToArray()),
            };
        }

        private static DateTime WeekStart(DateTime time)
        {
            return time.Date.AddDays(-(((int)time.DayOfWeek + 6) % 7));
        }
    }
}
