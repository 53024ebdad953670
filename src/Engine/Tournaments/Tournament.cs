using System;
using System.Collections.Generic;

namespace Engine
{
    /// <summary>
    /// The player's run of a per-machine tournament against the recorded runs of other players.
    /// </summary>
    public class Tournament
    {
        public DateTime StartTime;
        public TimeSpan Duration;

        /// <summary>
        /// Credits the player has won in it so far, with what was bet and how many spins.
        /// </summary>
        public double UserCurrentScore;
        public double UserCurrentSpend;
        public int UserCurrentSpins;
        public bool HasWonOneSpin;

        /// <summary>
        /// The prize pool, shared by rank through the machine's tournament config.
        /// </summary>
        public double CurrentRewardPool;
        public List<TournamentOpponent> Opponents = new List<TournamentOpponent>();
    }

    public class TournamentOpponent
    {
        public TournamentPlayer Player;
        public double CurrentScore;
    }

    /// <summary>
    /// The player's tournaments by machine, its identity, medals (count per place) and past results.
    /// </summary>
    public class TournamentCollection
    {
        public Dictionary<string, Tournament> Tournaments = new Dictionary<string, Tournament>();
        public TournamentPlayer UserPlayer;
        public List<int> Stats = new List<int>();
        public List<TournamentHistoryEntry> History = new List<TournamentHistoryEntry>();
    }

    public class TournamentHistoryEntry
    {
        /// <summary>
        /// Zero-based.
        /// </summary>
        public int Place;
        public double Prize;
        public string Game;
        public DateTime Date;
    }
}
