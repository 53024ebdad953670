/*
 * Request shapes for tournament players and scores. Creating, updating and scoring a player all
 * send the same TournamentPlayerParams block, while the two Get requests carry no fields. Each
 * request maps a 200 reply to its own response type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Talvirio.Api.Responses;

namespace Talvirio.Api.Requests
{
    public struct CreateTournamentPlayerRequest : ITalvirioRequest
    {
        public static readonly Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(CreateTournamentPlayerResponse)}
        };

        /// <summary>
        /// Nested as a whole, so the player is serialized under a single TournamentPlayer property
        /// rather than as flat fields.
        /// </summary>
        public TournamentPlayerParams TournamentPlayer { get; set; }
    }

    public struct GetTournamentLeaderboardRequest : ITalvirioRequest
    {
        public static readonly Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(GetTournamentLeaderboardResponse)}
        };
    }

    public struct GetTournamentPlayerRequest : ITalvirioRequest
    {
        public static readonly Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(GetTournamentPlayerResponse)}
        };
    }

    /// <summary>
    /// Identifies a player by ScreenName, GameUserId and NetworkId, all strings that stay null
    /// unless set.
    /// </summary>
    public struct TournamentPlayerParams
    {
        public String ScreenName { get; set; }
        public String GameUserId { get; set; }
        public String NetworkId { get; set; }
    }

    public struct UpdateTournamentPlayerRequest : ITalvirioRequest
    {
        public static readonly Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(UpdateTournamentPlayerResponse)}
        };

        public TournamentPlayerParams TournamentPlayer { get; set; }

    }

    /// <summary>
    /// Sends a finished run's results next to the player block: Level and FinalSpins as integers,
    /// score, spend and VIP points as doubles, and RunData as an opaque string.
    /// </summary>
    public struct UpdateTournamentScoreRequest : ITalvirioRequest
    {
        public static readonly Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(UpdateTournamentScoreResponse)}
        };

        public TournamentPlayerParams TournamentPlayer { get; set; }
        public int Level { get; set; }
        public double FinalScore { get; set; }
        public double FinalSpend { get; set; }
        public int FinalSpins { get; set; }
        public string RunData { get; set; }
        public double VipPoints { get; set; }
    }
}
