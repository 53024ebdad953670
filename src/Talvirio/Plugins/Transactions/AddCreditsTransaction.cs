using Talvirio.Api;
using Talvirio.Api.Responses;
namespace Talvirio.Plugins.Transactions
{
    /// <summary>
    /// This transaction will add credits to the host server
    /// rather than setting credits which may create inconsistency.
    /// </summary>
    public class AddCreditsTransaction : TalvirioCreditsTransaction
    {
        /// <summary>
        /// The number of credits to add to the server (negative can be supplied here)
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="gameId"></param>
        /// <param name="credits"></param>
        /// <param name="token"></param>
        public AddCreditsTransaction(string userId, string gameId, double credits, string token, float time = -1.0f)
            : base(userId, gameId, credits, token, time)
        {
        }
        /// <summary>
        /// Create handler, send off to TalvirioCore
        /// </summary>
        /// <param name="action"></param>
        public override void Commit(TransactionAction action)
        {
            base.Commit(action);
            // Credits here are a change, not a balance, and may be negative; no timeout handler is
            // passed, unlike SetCredits.
            TalvirioCore.Api.AddCredits(USER_ID, GAME_ID, CREDITS, TOKEN,
                new TalvirioHandler(OnTransactionSuccess, OnTransactionFailure, null), TIME);
        }

        /// <summary>
        /// Need to deep copy to add to committed transaction result
        /// </summary>
        /// <returns></returns>
        public override BaseTransaction DeepCopy()
        {
            // Copies every field except Action, which stays null until the copy is committed.
            return new AddCreditsTransaction(this.USER_ID, this.GAME_ID, this.CREDITS, this.TOKEN, TIME);
        }
    }
}
