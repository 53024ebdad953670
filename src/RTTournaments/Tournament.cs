using System;
using System.Collections.Generic;
using Talvirio.Api.Responses;

namespace RTTournaments
{
    /// <summary>
    /// A real-time tournament for one bet range. The object stays the same from round to round; each
    /// round brings a new Info.Id.
    /// </summary>
    public class Tournament
    {
        private DateTime m_endsAt;

        public TournamentInfo Info { get; set; }

        /// <summary>
        /// False during the break between two rounds.
        /// </summary>
        public bool Active { get; set; }
        public long PrizeTotal { get; set; }
        public int PlayerCount { get; set; }

        /// <summary>
        /// Zero-based rank of the player, -1 until the player has entered the round.
        /// </summary>
        public int PlayerPosition { get; set; }
        public long PlayerScore { get; set; }

        /// <summary>
        /// The top of the ranking, best first.
        /// </summary>
        public List<TournamentEntrant> Leaders { get; set; }

        /// <summary>
        /// The two entrants just ahead of the player, then the player.
        /// </summary>
        public List<TournamentEntrant> LocalPlayers { get; set; }

        /// <summary>
        /// Seconds left of the round while active, else of the break before the next round.
        /// </summary>
        public int SecondsRemaining
        {
            get { return Math.Max(0, (int)Math.Ceiling((m_endsAt - DateTime.UtcNow).TotalSeconds)); }
            set { m_endsAt = DateTime.UtcNow.AddSeconds(value); }
        }

        internal void CopyFrom(Tournament other)
        {
            Info = other.Info;
            Active = other.Active;
            PrizeTotal = other.PrizeTotal;
            PlayerCount = other.PlayerCount;
            PlayerPosition = other.PlayerPosition;
            PlayerScore = other.PlayerScore;
            Leaders = other.Leaders;
            LocalPlayers = other.LocalPlayers;
            m_endsAt = other.m_endsAt;
        }
    }

    public class TournamentInfo
    {
        /// <summary>
        /// The id of the current round.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The bet range's index, the same for all its rounds.
        /// </summary>
        public int Tier { get; set; }
        public int MinBet { get; set; }
        public int MaxBet { get; set; }
        public int DurationSeconds { get; set; }
        public int GracePeriodSeconds { get; set; }
    }

    public class TournamentEntrant
    {
        public string Name { get; set; }
        public string FBId { get; set; }
        public long Score { get; set; }
        public int VIPLevel { get; set; }
    }

    /// <summary>
    /// The player's standing on the weekly leaderboard: this week's and last week's.
    /// </summary>
    public class WeeklyLeaderboardData : ITalvirioResponse
    {
        public WeeklyLeaderboard Current { get; set; }
        public WeeklyLeaderboard Last { get; set; }
    }

    public class WeeklyLeaderboard
    {
        public DateTime StartTime { get; set; }
        public DateTime StopTime { get; set; }

        /// <summary>
        /// Zero-based, -1 when unranked.
        /// </summary>
        public int PlayerRank { get; set; }
        public long PlayerScore { get; set; }
        public TournamentEntrant[] Leaders { get; set; }

        /// <summary>
        /// The credits each rank wins, first place first.
        /// </summary>
        public long[] PositionPayouts { get; set; }
        public long JackpotPrize { get; set; }

        /// <summary>
        /// The prizes of a finished week still to be claimed; a jackpot claim has "jackpot" in its id.
        /// </summary>
        public CreditClaim[] Claims { get; set; }
    }

    /// <summary>
    /// A prize to claim; the service answers a claim with it once, and refuses it after.
    /// </summary>
    public class CreditClaim : ITalvirioResponse
    {
        public string Id { get; set; }
        public long Amount { get; set; }
    }
}
