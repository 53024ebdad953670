using Talvirio.Api;
using Talvirio.Api.Responses;
namespace Talvirio.Plugins.Transactions
{
    /// <summary>
    /// This transaction saves the first instance of a user game pairing
    /// to the backend.
    /// </summary>
    public class InitCustomerTransaction : TalvirioCreditsTransaction
    {
        /// <summary>
        /// Only initialized with a customer
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="gameId"></param>
        /// <param name="credits"></param>
        public InitCustomerTransaction(string userId, string gameId, double credits, float time = -1.0f)
            : base(userId, gameId, credits, null, time)
        {
        }

        /// <summary>
        /// Calls into the Talvirio Api to init user
        /// </summary>
        /// <param name="action"></param>
        public override void Commit(TransactionAction action)
        {
            // The base must run first so Action is in place before the request can answer.
            base.Commit(action);
            // No token is sent; the base constructor stores null for it.
            TalvirioCore.Api.InitCustomer(USER_ID, GAME_ID, CREDITS, new TalvirioHandler(OnTransactionSuccess, OnTransactionFailure, OnTimeoutFailure), TIME);
        }
    }
}
