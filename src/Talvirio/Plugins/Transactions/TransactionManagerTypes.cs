using System;
using Talvirio.Api.Responses;
using Talvirio.Api;
using Talvirio.Plugins;
using Engine.Utilities;
using UnityEngine;
namespace Talvirio.Plugins.Transactions
{
    /// <summary>
    /// Specialty queue to contain transactions.  Has a max number defined.
    /// </summary>
    public class TransactionMaxLimitQueue : MaxLimitQueue<BaseTransaction>
    {
        /// <summary>
        /// Holds up to 1000 transactions unless another cap is given.
        /// </summary>
        public TransactionMaxLimitQueue(int max = 1000) : base(max) { }
    }

    /// <summary>
    /// Helper class to make sure that this special transaction queue can be deep copied.
    /// </summary>
    public static class TransactionQueueEx
    {
        /// <summary>
        /// Make a deep copy of a MaxLimitQueue
        /// </summary>
        /// <param name="queue"></param>
        /// <returns></returns>
        public static TransactionMaxLimitQueue DeepCopy(TransactionMaxLimitQueue queue)
        {
            // Need to clone
            var clonedQueue = new TransactionMaxLimitQueue();
            // The parameterless constructor always caps at 1000, so the source's Limit is copied
            // over to keep the same cap.
            clonedQueue.Limit = queue.Limit;
            // Each entry is copied through its own DeepCopy, so the copy is only as full as each
            // subclass's override; the base one returns a bare BaseTransaction.
            queue.LimitedQueue.ForEach(t => clonedQueue.LimitedQueue.Add(t.DeepCopy()));
            return clonedQueue;
        }
    }
    /// <summary>
    /// Action object to be passed into the Transaction, contains the 
    /// results of transaction processing
    /// </summary>
    public class TransactionAction
    {
        /// <summary>
        /// This ctor sets the final callback that will be called
        /// when the manager is done.
        /// </summary>
        /// <param name="finshedCallback"></param>
        public TransactionAction(TransactionManagerCallback finshedCallback = null)
        {
            // May be null, in which case Finish does nothing.
            this.OnFinshed = finshedCallback;
            // Both result queues start empty, while TransactionsQueud stays null until
            // WriteTransactionsQueued is called.
            this.TransactionsCommitted = new TransactionMaxLimitQueue();
            this.TransactionsFailed = new TransactionMaxLimitQueue();
        }

        /// <summary>
        /// Returns true if all transactions succeeded.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Stores the attempted transaction queue at time of commit.
        /// </summary>
        public TransactionMaxLimitQueue TransactionsQueud { get; protected set; }

        /// <summary>
        /// Stores the transactions that have committed.
        /// </summary>
        public TransactionMaxLimitQueue TransactionsCommitted { get; protected set; }

        /// <summary>
        /// Stores the transactions that failed.
        /// </summary>
        public TransactionMaxLimitQueue TransactionsFailed { get; protected set; }

        /// <summary>
        /// Callback for when a transaction finishes quering the server and updates the
        /// TransactionsCommitted queue.  Allows calling callback in middle of commiting
        /// transaction manager operations.
        /// </summary>
        TransactionManagerCallback ManagerSuccessCallback { get; set; }

        /// <summary>
        /// Same as the ManagerSuccessCallback but for failure.
        /// </summary>
        TransactionManagerCallback ManagerFailureCallback { get; set; }

        /// <summary>
        /// Set by the manager.  Final callback to call after managers committed.
        /// Useful for when the callback link needs to trickle back up to the 
        /// caller.
        /// </summary>
        TransactionManagerCallback OnFinshed { get; set; }

        /// <summary>
        /// Stores the TalvirioResponse.Error object in the case of a transaction failure
        /// </summary>
        public ErrorResponse Error { get; set; }

        /////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Metods
        /// <summary>
        /// Sets the success and failure callbacks for this manager operation.
        /// This method can only be called by the TransactionManager that is calling commit.
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        public void SetManagerCallbacks(TransactionManagerCallback onSuccess = null,
                                        TransactionManagerCallback onFailure = null)
        {
            // The manager passes its OnSuccess and OnFail here, so the first transaction to report
            // back finishes the whole action.
            ManagerSuccessCallback = onSuccess;
            ManagerFailureCallback = onFailure;
        }
        public void Finish()
        {
            if (OnFinshed != null)
            {
                OnFinshed(this);
            }
        }
        public void WriteTransactionsQueued(TransactionMaxLimitQueue transactions)
        {
            // A copy is stored so that later Add or Clear calls on the manager's queue do not
            // alter the record of what was attempted.
            TransactionsQueud = TransactionQueueEx.DeepCopy(transactions);
        }
        public void WriteTransactionCommited(BaseTransaction transaction)
        {
            // The transaction itself is stored here, not a copy.
            TransactionsCommitted.LimitedQueue.Add(transaction);

            // Call Manager Success
            if(ManagerSuccessCallback != null)
            {
                ManagerSuccessCallback(this);
            }
        }
        public void WriteTransactionFailed(BaseTransaction transaction)
        {
            // Callers set Error before this, so the failure callback can read it.
            TransactionsFailed.LimitedQueue.Add(transaction);
            if (ManagerFailureCallback != null)
            {
                ManagerFailureCallback(this);
            }
        }


    }

}
