using Talvirio.Api;
using Talvirio.Api.Responses;
namespace Talvirio.Plugins.Transactions
{
    /// <summary>
    /// This transaction sets the credits barring a few restrictions related
    /// to how we treat host side credit manipulations.
    /// </summary>
    public class SetCreditsTransaction : TalvirioCreditsTransaction
    {
        /// <summary>
        /// The credits is an absolute value, meaning - the final credits in the user 
        /// server side account.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="gameId"></param>
        /// <param name="credits"></param>
        /// <param name="token"></param>
        public SetCreditsTransaction(string userId, string gameId, double credits, string token, float time = -1.0f)
            : base(userId, gameId, credits, token, time)
        {
        }
        /// <summary>
        /// Calls into the TalvirioCore, to set users credits.
        /// </summary>
        /// <param name="action"></param>
        public override void Commit(TransactionAction action)
        {
            // Sets Action before the request goes out, so the response handlers have somewhere to
            // write.
            base.Commit(action);
            // CREDITS is the absolute final balance, so sending only the latest one is enough; a
            // timeout is recorded as a failure.
            TalvirioCore.Api.SetCredits(USER_ID, GAME_ID, CREDITS, TOKEN, 
                new TalvirioHandler(OnTransactionSuccess, OnTransactionFailure, OnTimeoutFailure), TIME);
        }

        /// <summary>
        /// DeepCopy override for correct behavior
        /// </summary>
        /// <returns></returns>
        public override BaseTransaction DeepCopy()
        {
            // All five fields are copied; Action is not, so the copy starts with none until it is
            // committed.
            return new SetCreditsTransaction(this.USER_ID, this.GAME_ID, this.CREDITS, this.TOKEN, TIME);
        }
    }
}
