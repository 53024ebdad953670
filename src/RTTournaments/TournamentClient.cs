/*
 * Calls the tournament service over HTTP through TalvirioCore, and keeps the tournaments it
 * reports by tier. Connect's first list request marks the client connected and starts a Poll
 * coroutine tagged with a fresh connection number. Every poll, join, rank and position answer goes
 * through Apply, which merges the list into m_tournaments and raises the started, updated, ended
 * and new-tournaments events. A failed join or poll calls Drop, which clears the tournaments and
 * raises OnDisconnected once. Requests that carry m_userId send it as null or empty until JoinAs
 * has been called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Talvirio.Api;
using Talvirio.Api.Requests;
using Talvirio.Api.Responses;
using UnityEngine;

namespace RTTournaments
{
    /// <summary>
    /// Client of the real-time tournament service. Its calls go through TalvirioCore like every other
    /// request; while connected it asks for the tournaments every few seconds and raises an event for each
    /// change it sees.
    /// </summary>
    public class TournamentClient
    {
        /// <summary>
        /// Poll waits this long before each request, so the first poll comes five seconds after
        /// Connect succeeds.
        /// </summary>
        private const float PollSeconds = 5f;

        /// <summary>
        /// Maps an HTTP status to the type its body is read into; only 200 is mapped, to
        /// TournamentList.
        /// </summary>
        private static readonly Dictionary<int, Type> ListResponses = new Dictionary<int, Type> { {(int)HttpStatusCode.OK, typeof(TournamentList)} };
        private static readonly Dictionary<int, Type> WeeklyResponses = new Dictionary<int, Type> { {(int)HttpStatusCode.OK, typeof(WeeklyLeaderboardData)} };
        private static readonly Dictionary<int, Type> ClaimResponses = new Dictionary<int, Type> { {(int)HttpStatusCode.OK, typeof(CreditClaim)} };

        /// <summary>
        /// The tournaments by bet range.
        /// </summary>
        private readonly SortedDictionary<int, Tournament> m_tournaments = new SortedDictionary<int, Tournament>();
        private string m_baseUrl;
        private string m_userId;

        /// <summary>
        /// Counts the connections, so that the poll of an earlier one stops.
        /// </summary>
        private int m_connection;

        public event Action<bool> OnConnected;
        public event Action OnDisconnected;
        public event Action OnNewTournaments;
        public event Action<Tournament> OnTournamentStarted;
        public event Action<Tournament> OnTournamentUpdated;
        public event Action<Tournament, int, long> OnTournamentEnded;
        public event Action<WeeklyLeaderboardData> OnWeeklyLeaderboardPosition;

        public bool IsConnected { get; private set; }

        public void Connect(string address, int port)
        {
            m_baseUrl = "http://" + address + ":" + port + "/rt";
            // This first request carries no user id, and its answer is not passed to Apply; the
            // tournaments arrive with the join or the first poll.
            Send("/tournaments", TalvirioVerb.Get, new ListRequest(), ListResponses, response =>
            {
                IsConnected = true;
                // The pre-increment gives this poll a number above every earlier one, so an older
                // poll loop sees the mismatch when it next wakes and stops. Without it, a
                // reconnect would leave two polls running.
                UnityRunner.Instance.StartCoroutine(Poll(++m_connection));
                OnConnected?.Invoke(true);
            }, error =>
            {
                // A failed connect leaves IsConnected as it was.
                OnConnected?.Invoke(false);
            });
        }

        public void Disconnect()
        {
            Drop();
        }

        public void JoinAs(string userId, string name, bool payer, string fbId, int vipTier, string gameVersion)
        {
            m_userId = userId;
            var request = new JoinRequest { UserId = userId, Name = name, Payer = payer, FBId = fbId, VIPTier = vipTier, GameVersion = gameVersion };
            // The join answer is merged like a poll; a failed join drops the connection.
            Send("/join", TalvirioVerb.Post, request, ListResponses, Apply, error => Drop());
        }

        /// <summary>
        /// Adds a spin to the player's score in the tournament of its bet.
        /// </summary>
        public void UpdateRank(int betAmount, long creditsWon, long credits)
        {
            var request = new RankRequest { UserId = m_userId, Bet = betAmount, Won = creditsWon, Credits = credits };
            // The answer refreshes the tournaments; a failure is ignored and leaves the connection
            // up.
            Send("/rank", TalvirioVerb.Post, request, ListResponses, Apply, error => { });
        }

        /// <summary>
        /// Refreshes one tournament; the service always sends its leaders and the player's neighbours.
        /// </summary>
        public void RequestPosition(string tournamentId, bool includeLeaders, bool includeNeighbours)
        {
            // The id is escaped so that it stays one path segment. The two include flags are not
            // sent, and a missing user id is sent as an empty string.
            Send("/tournaments/" + Uri.EscapeDataString(tournamentId), TalvirioVerb.Get, new PlayerRequest { UserId = m_userId ?? "" }, ListResponses, Apply, error => { });
        }

        public void RequestWeeklyLeaderboard()
        {
            // Before JoinAs nothing is sent, and OnWeeklyLeaderboardPosition is not raised.
            if (m_userId == null)
            {
                return;
            }
            Send("/weekly", TalvirioVerb.Get, new PlayerRequest { UserId = m_userId }, WeeklyResponses, response =>
            {
                OnWeeklyLeaderboardPosition?.Invoke((WeeklyLeaderboardData)response);
            }, error => { });
        }

        public void Claim(string claimId)
        {
            // The claim is sent with m_userId as it is. A successful answer is ignored, and a
            // refusal is only logged with its code and message.
            Send("/claims/" + Uri.EscapeDataString(claimId), TalvirioVerb.Post, new PlayerRequest { UserId = m_userId }, ClaimResponses, response => { },
                error => Debug.LogError("Tournament claim " + claimId + " refused: " + error.Code + " " + error.Error));
        }

        public Tournament[] GetAllTournaments()
        {
            return m_tournaments.Values.ToArray();
        }

        public Tournament GetTournamentForBet(int betAmount)
        {
            // Takes the first tournament, in tier order, whose inclusive range holds the bet. With
            // MinBet 100 and MaxBet 500, both 100 and 500 match. Where ranges overlap, the lowest
            // tier wins; when no range matches, the result is null.
            return m_tournaments.Values.FirstOrDefault(t => t.Info.MinBet <= betAmount && betAmount <= t.Info.MaxBet);
        }

        private IEnumerator Poll(int connection)
        {
            while (true)
            {
                yield return new WaitForSeconds(PollSeconds);
                // The check runs after the wait, so a dropped or replaced connection stops its
                // poll at most PollSeconds later.
                if (connection != m_connection || !IsConnected)
                {
                    yield break;
                }
                // Drop does not change m_connection; this loop ends on its next wake through the
                // IsConnected check.
                Send("/tournaments", TalvirioVerb.Get, new PlayerRequest { UserId = m_userId ?? "" }, ListResponses, Apply, error => Drop());
            }
        }

        /// <summary>
        /// Forgets the tournaments, so that the next connection announces them again.
        /// </summary>
        private void Drop()
        {
            // Makes Drop run once per connection, so OnDisconnected is raised once. Calling
            // Disconnect before any connection does nothing.
            if (!IsConnected)
            {
                return;
            }
            IsConnected = false;
            // Because the map is emptied, the next Apply treats every tier as new and raises
            // OnNewTournaments again.
            m_tournaments.Clear();
            OnDisconnected?.Invoke();
        }

        private void Apply(ITalvirioResponse response)
        {
            // Only requests registered with ListResponses route their success here.
            var list = (TournamentList)response;
            bool added = false;
            Tournament known;
            foreach (var fresh in list.Tournaments)
            {
                // A tier not seen before is stored as received and raises neither started nor
                // updated; it counts only toward OnNewTournaments.
                if (!m_tournaments.TryGetValue(fresh.Info.Tier, out known))
                {
                    m_tournaments[fresh.Info.Tier] = fresh;
                    added = true;
                    continue;
                }
                // The tournament has started when the fresh copy is active and the stored one was
                // inactive or had another id. For example, stored tier 2 active with id "a" and
                // fresh tier 2 active with id "b" counts as started; the same active id in both
                // counts as updated.
                bool started = fresh.Active && (!known.Active || known.Info.Id != fresh.Info.Id);
                // started must be worked out first because CopyFrom overwrites Active and Id on
                // the stored object. Listeners receive the stored object, not the fresh one.
                known.CopyFrom(fresh);
                if (started)
                {
                    OnTournamentStarted?.Invoke(known);
                }
                else
                {
                    OnTournamentUpdated?.Invoke(known);
                }
            }
            // Results run after the tournaments loop, so a tier that first appears in this same
            // list can already report a result. A result for an unknown tier is skipped.
            foreach (var result in list.Results)
            {
                if (m_tournaments.TryGetValue(result.Tier, out known))
                {
                    OnTournamentEnded?.Invoke(known, result.Position, result.WinAmount);
                }
            }
            // Raised once per answer, after all per-tournament events.
            if (added)
            {
                OnNewTournaments?.Invoke();
            }
        }

        private void Send(string path, TalvirioVerb verb, ITalvirioRequest request, Dictionary<int, Type> responses, Action<ITalvirioResponse> onSuccess, Action<ErrorResponse> onFailure)
        {
            // The timeout comes from the shared TalvirioCore config.
            var wrapper = new TalvirioStandardWrapper(verb, request, responses, false, TalvirioCore.Config.DefaultTimeout);
            // The same failure callback is passed as both of TalvirioHandler's failure arguments.
            TalvirioCore.SendRequest(m_baseUrl + path, wrapper, new TalvirioHandler(onSuccess, onFailure, onFailure));
        }

        private struct ListRequest : ITalvirioRequest
        {
        }

        private struct PlayerRequest : ITalvirioRequest
        {
            public string UserId { get; set; }
        }

        private struct JoinRequest : ITalvirioRequest
        {
            public string UserId { get; set; }
            public string Name { get; set; }
            public bool Payer { get; set; }
            public string FBId { get; set; }
            public int VIPTier { get; set; }
            public string GameVersion { get; set; }
        }

        private struct RankRequest : ITalvirioRequest
        {
            public string UserId { get; set; }
            public int Bet { get; set; }
            public long Won { get; set; }
            public long Credits { get; set; }
        }

        /// <summary>
        /// The tournaments as the player sees them, and the results of the rounds the player finished
        /// since it last asked.
        /// </summary>
        private class TournamentList : ITalvirioResponse
        {
            public List<Tournament> Tournaments { get; set; }
            public List<TournamentResult> Results { get; set; }
        }

        private class TournamentResult
        {
            public int Tier { get; set; }
            public int Position { get; set; }
            public long WinAmount { get; set; }
        }
    }
}
