namespace Talvirio.Plugins.Transactions
{
    /// <summary>
    /// Credits are set on the server, there is no logic needed to adding credits.
    /// </summary>
    public class NoOpCreditTransaction : BaseTransaction
    {

        /// <summary>
        /// Commit is not overridden, so committing only stores the action and makes no backend
        /// call.
        /// </summary>
        public NoOpCreditTransaction()
        {
        }
        
        /// <summary>
        /// Need to deep copy to add to committed transaction result
        /// </summary>
        /// <returns></returns>
        public override BaseTransaction DeepCopy()
        {
            // There is no state to copy.
            return new NoOpCreditTransaction();
        }
    }
}
