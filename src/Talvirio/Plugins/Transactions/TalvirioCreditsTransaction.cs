using System;
using Talvirio.Api;
using Talvirio.Api.Responses;
namespace Talvirio.Plugins.Transactions
{
    /// <summary>
    /// Base classs for transactions that have to do with credits
    /// </summary>
    public class TalvirioCreditsTransaction : BaseTransaction
    {
        // common talvirio values
        protected string USER_ID;
        protected string GAME_ID;
        protected double CREDITS;
        protected string TOKEN;
        protected float TIME;

        /// <summary>
        /// Base Credit transaction
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="gameId"></param>
        /// <param name="credits"></param>
        /// <param name="token"></param>
        /// <param name="time"></param>
        public TalvirioCreditsTransaction(string userId, string gameId, double credits, string token, float time = -1.0f)
        {
            // These values are only read when Commit builds the API call.
            USER_ID = userId;
            GAME_ID = gameId;
            CREDITS = credits;
            TOKEN = token;
            // -1 is the default when no time is given, and is passed through to the API unchanged.
            TIME = time;

            // Action stays null until Commit sets it, so the handlers may only fire after Commit.
            Action = null;
        }
    }
}
