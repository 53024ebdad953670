/*
 * Response payloads for tournament calls. The player create, get and update responses each wrap a
 * single TournamentPlayerResult, the leaderboard returns opponent runs with a pool value, and the
 * score update returns only a response string.
 */
using System.Collections.Generic;

namespace Talvirio.Api.Responses
{
    public struct CreateTournamentPlayerResponse : ITalvirioResponse
    {
        public TournamentPlayerResult TournamentPlayer { get; set; }
    }

    public struct GetTournamentLeaderboardResponse : ITalvirioResponse
    {
        public List<TournamentRunResult> Opponents { get; set; }
        public double Pool { get; set; }
    }

    public struct GetTournamentPlayerResponse : ITalvirioResponse
    {
        public TournamentPlayerResult TournamentPlayer { get; set; }
    }

    public struct TournamentPlayerResult
    {
        public string ObjectId { get; set; }
        public string ScreenName { get; set; }
        public string GameUserId { get; set; }
        public string NetworkId { get; set; }
    }

    /// <summary>
    /// One player's run on the leaderboard: the player record is embedded next to the level, score,
    /// spend, spin count and VIP points, and the run data is kept as a raw string.
    /// </summary>
    public struct TournamentRunResult
    {
        public string TournamentType { get; set; }
        public TournamentPlayerResult TournamentPlayerResult { get; set; }
        public int Level { get; set; }
        public double FinalScore { get; set; }
        public double FinalSpend { get; set; }
        public int FinalSpins { get; set; }
        public string RunData { get; set; }     
        public double VipPoints { get; set; }
    }

    public struct UpdateTournamentPlayerResponse : ITalvirioResponse
    {
        public TournamentPlayerResult TournamentPlayer { get; set; }

    }

    public struct UpdateTournamentScoreResponse : ITalvirioResponse
    {
        public string Response { get; set; }
    }
}
