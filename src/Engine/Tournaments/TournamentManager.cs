using System;
using Talvirio.Api;
using Talvirio.Api.Requests;
using Talvirio.Api.Responses;

namespace Engine
{
    /// <summary>
    /// Keeps the player's identity on the tournament server and posts the runs of finished per-machine
    /// tournaments.
    /// </summary>
    public class TournamentManager
    {
        /// <summary>
        /// A run whose post fails is sent again, up to this many times in all.
        /// </summary>
        private const int MaxAttempts = 3;

        /// <summary>
        /// True once the player's identity is known.
        /// </summary>
        public bool Ready { get; private set; }
        public bool InializingUser { get; private set; }

        /// <summary>
        /// A machine's tournament is named after the machine being played.
        /// </summary>
        public static string GenerateTournamentName()
        {
            return UserManager.Instance.LastMachineSpunInSession;
        }

        /// <summary>
        /// Loads the player's identity from the tournament server, creating it there the first time.
        /// </summary>
        public void GetPlayer()
        {
            var user = UserManager.Instance.User;
            if (user == null || InializingUser)
            {
                return;
            }
            InializingUser = true;
            Action<ErrorResponse> failed = error => InializingUser = false;
            TalvirioCore.Api.GetTournamentPlayer(user.UserID, new TalvirioHandler(OnPlayer, error =>
            {
                if (error.Code != 404)
                {
                    failed(error);
                    return;
                }
                var request = new CreateTournamentPlayerRequest { TournamentPlayer = GetParams(user) };
                TalvirioCore.Api.CreateTournamentPlayer(request, new TalvirioHandler(OnPlayer, failed, failed));
            }, failed));
        }

        /// <summary>
        /// Posts the player's run of a finished tournament and drops it from the player's tournaments.
        /// </summary>
        public void CompleteTournament(string tournamentId, int attempt)
        {
            var user = UserManager.Instance.User;
            var tournament = user.GetTournamentForMachine(tournamentId);
            if (tournament == null)
            {
                return;
            }
            user.TournamentCollection.Tournaments.Remove(tournamentId);
            var request = new UpdateTournamentScoreRequest
            {
                TournamentPlayer = GetParams(user),
                Level = user.Level.LevelNum,
                FinalScore = tournament.UserCurrentScore,
                FinalSpend = tournament.UserCurrentSpend,
                FinalSpins = tournament.UserCurrentSpins,
            };
            PostRun(tournamentId, request, attempt);
        }

        private void PostRun(string tournamentId, UpdateTournamentScoreRequest request, int attempt)
        {
            Action<ErrorResponse> retry = error =>
            {
                if (attempt + 1 < MaxAttempts)
                {
                    PostRun(tournamentId, request, attempt + 1);
                }
            };
            TalvirioCore.Api.UpdateTournamentScore(tournamentId, request, new TalvirioHandler(response => { }, retry, retry));
        }

        private void OnPlayer(ITalvirioResponse response)
        {
            var result = response is GetTournamentPlayerResponse
                ? ((GetTournamentPlayerResponse)response).TournamentPlayer
                : ((CreateTournamentPlayerResponse)response).TournamentPlayer;
            UserManager.Instance.User.TournamentCollection.UserPlayer = new TournamentPlayer
            {
                ObjectId = result.ObjectId,
                Name = result.ScreenName,
                FacebookId = result.NetworkId
            };
            InializingUser = false;
            Ready = true;
        }

        private static TournamentPlayerParams GetParams(User user)
        {
            var facebookUser = FacebookManager.Instance.LocalUser;
            return new TournamentPlayerParams
            {
                ScreenName = facebookUser != null ? facebookUser.Name : "Player",
                GameUserId = user.UserID,
                NetworkId = facebookUser != null ? facebookUser.Id : null
            };
        }
    }
}
