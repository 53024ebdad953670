using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talvirio.Api;
using Engine.Utilities;
using UnityEngine;
namespace Talvirio.Plugins.Transactions
{
    /// <summary>
    /// The following is an abstract class that allows for custom implementations
    /// of transaction managers.  Used to abstract the transaction commit logic
    /// from the calling client.
    /// </summary>
    public abstract class AbstractTransactionManager
    {
        /// <summary>
        /// True from the start of BlockingCommit until OnSuccess or OnFail runs; while it is set,
        /// Add, Clear and further commits are ignored.
        /// </summary>
        bool BlockingCommitMutex;
        /// <summary>
        /// Constructor that takes in the number of transactions that should be stored locally.
        /// </summary>
        /// <param name="max"></param>
        public AbstractTransactionManager(int max = int.MaxValue)
        {
            // Defaults to an effectively uncapped queue; derived managers may replace it.
            ActiveTransactions = new TransactionMaxLimitQueue(max);
            BlockingCommitMutex = false;
        }

        /// <summary>
        /// Returns the complete list of transactions in the transaction queue that are to be committed.
        /// </summary>
        public TransactionMaxLimitQueue ActiveTransactions { get; set; }

        /////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Methods
        /// <summary>
        /// Returns a new TransactionCommitResult object.
        /// </summary>
        TransactionAction GetEmptyCommitResult(TransactionManagerCallback callback = null)
        {
            var result = new TransactionAction(callback);
            // Any transaction result reaching these callbacks releases the lock and finishes the
            // action.
            result.SetManagerCallbacks(OnSuccess, OnFail);
            return result;
        }
        /// <summary>
        /// Uses unity to start a coroutine that commits the transactions.
        /// The callback(optional) is called when all the transactions have
        /// been processed.
        /// </summary>
        /// <param name="callback"></param>
        public void AsyncCommit(TransactionManagerCallback callback = null)
        {
            // AsyncCommit neither takes the lock nor records a snapshot, so TransactionsQueud
            // stays null for async commits.
            var transactionCommitResult = GetEmptyCommitResult(callback);

            // While a blocking commit is running this returns without starting anything, and the
            // callback is never called.
            if (!BlockingCommitMutex)
            {
                UnityRunner.Instance.StartCoroutine(AsyncCommitEx(transactionCommitResult));
            }
        }

        /// <summary>
        /// Blocks until the transaction manager is done. Calls callback when complete.
        /// </summary>
        /// <param name="callback"></param>
        public void BlockingCommit(TransactionManagerCallback callback = null)
        {
            // We want to lock the manager so that the transactions doesn't get modified
            // while the manager is trying to commit
            if(!BlockingCommitMutex && !ActiveTransactions.isEmpty())
            {
                // The lock is taken before the coroutine starts, so transactions added during the
                // commit are dropped rather than queued.
                BlockingCommitMutex = true;

                var transactionCommitResult = GetEmptyCommitResult(callback);
                transactionCommitResult.WriteTransactionsQueued(ActiveTransactions);
                UnityRunner.Instance.StartCoroutine(BlockingCommitEx(transactionCommitResult));
            }
        }
        
        /// <summary>
        /// The actual routine that will run the commit for the manager.
        /// Should be implemented by derived
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        protected virtual IEnumerator AsyncCommitEx(TransactionAction result)
        {
            // The base has no commit logic; every derived manager must override both commit
            // routines.
            throw new NotImplementedException("You must implement AsynxCommitEx in the base class.");
        }

        /// <summary>
        /// The actual routing that will run the commit for the manager in a blocking
        /// style.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        protected virtual IEnumerator BlockingCommitEx(TransactionAction result)
        {
            throw new NotImplementedException("You must implement BlockingCommitEx in the base class.");
        }

        /// <summary>
        /// Method to add a transaction to the manager's list of transactions to be processed.
        /// </summary>
        public void Add(BaseTransaction transaction)
        {
            // Transactions added while locked are discarded without notice.
            if (!BlockingCommitMutex)
            {
                // Add it to the queue
                ActiveTransactions.Enqueue(transaction);
            }
        }

        /// <summary>
        /// Method to clear all transactions that are in the active transaction list.
        /// </summary>
        public void Clear()
        {
            // Clear is ignored while locked, which is why OnSuccess releases the lock before
            // calling it.
            if (!BlockingCommitMutex)
            {
                ActiveTransactions.Clear();
            }
        }

        /// <summary>
        /// Everytime the commit finishes, this is called eventually.  It 
        /// will call the TransactionCommitResult.Finish() callback, passing
        /// in the result so that the callback may look to see if it was successful 
        /// and take action accordingly.
        /// </summary>
        /// <param name="result"></param>
        void OnFinished(TransactionAction result)
        {
            result.Finish();
        }

        /// <summary>
        /// Called when the transaction manager successfully handles transactions server side.
        /// Do Not call Callback here.  This is called every transaction.  The Callback should
        /// only use in the derived version.
        /// </summary>
        /// <param name="result"></param>
        protected void OnSuccess(TransactionAction result)
        {
            // Once we successfully commit, we want to clear the queue so that if the same manager
            // is used for a second commit, we don't call the same transactions over and over.
            BlockingCommitMutex = false;
            Clear();
            result.Success = true;
            OnFinished(result);

        }

        /// <summary>
        /// Called when the transaction manager fails to handle transactions server side.
        /// Do Not call Callback here.  This is called every transaction.  The Callback should
        /// only use in the derived version.
        /// </summary>
        /// <param name="result"></param>
        protected void OnFail(TransactionAction result)
        {
            // Even if we fail, we want to prevent duplicate transactions
            BlockingCommitMutex = false;
            // Unlike OnSuccess, the queue is left as it is, so a later commit sends the same
            // transactions again.
            result.Success = false;
            Debug.LogError("Transaction Manager failed commit");

            OnFinished(result);
        }
    }

    /// <summary>
    /// The following class will only commit the last transaction in the transaction list.
    /// </summary>
    public class LastCommitTransactionManager : AbstractTransactionManager
    {
        public LastCommitTransactionManager() : base()
        {
            // Set the transactions to just be one large queue
            ActiveTransactions = new TransactionMaxLimitQueue(10);
        }
        /// <summary>
        /// This is the method that will be called when the transactions are asyncronously committed.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        protected override IEnumerator AsyncCommitEx(TransactionAction result)
        {
            yield return LastTransactionCommit(result);
        }

        /// <summary>
        /// This is the method that will be called when the transactions are blocking committed.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        protected override IEnumerator BlockingCommitEx(TransactionAction result)
        {
            yield return LastTransactionCommit(result);
        }

        /// <summary>
        /// Essentially, only commit the last transaction in the queue.  The previous transactions will
        /// not be sent to the backend.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        IEnumerator LastTransactionCommit(TransactionAction result)
        {
            // Grab the last transaction in the queue to call.
            var lastTransaction = ActiveTransactions.Queue.LastOrDefault();
            // With an empty queue nothing is committed and no success or failure callback ever
            // runs.
            if (lastTransaction != null)
            {
                // Run transaction commit, which in turn calls the correct callback
                lastTransaction.Commit(result);
            }
            // Returns straight after issuing the request; the result arrives later through the
            // transaction's handlers.
            yield return null;
        }
    }
}
