using System;
using Talvirio.Api.Responses;
using UnityEngine;
using Talvirio.Api;

namespace Talvirio.Plugins.Transactions
{
    /// <summary>
    /// Base class for transactions.  Co-dependant with the transaction manager.
    /// The transaction manager uses the action object to report status back to
    /// the transaction so the transaction can do all of its work in one place.
    /// </summary>
    public class BaseTransaction : ITransaction<BaseTransaction>
    {
        // Stuff shared by all derived transactions
        protected TransactionAction Action;

        /// <summary>
        /// Base class for transactions.
        /// </summary>
        public BaseTransaction()
        {
        }

        /// <summary>
        /// We must implement commit as this is the method that actually commits
        /// the transaction to whatever server we happen to be committing to.
        /// </summary>
        /// <param name="action">Callbacks are set so that the transaction can report back</param>
        public virtual void Commit(TransactionAction action)
        {
            // Action must be set before any request is sent, because the success and failure
            // handlers write to it.
            SetActionObject(action);
        }

        /// <summary>
        /// We also must implement rollback.  Rollback callbacks set so that rollback
        /// can report back how it did.
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        public void Rollback(TransactionManagerCallback onSuccess, TransactionManagerCallback onFailure)
        {
            // not yet implemented
            throw new NotImplementedException("We currently do not support Rollback Yet.");
        }

        /// <summary>
        /// A DeepCopy is an easy way to store a local version of the same transaction.
        /// Mainly used by TransactionResults object.
        /// </summary>
        /// <returns></returns>
        public virtual BaseTransaction DeepCopy()
        {
            // The base copy carries no state, so subclasses with fields override this.
            return new BaseTransaction();
        }

        /// <summary>
        /// To ensure that we have an action object we in this method
        /// </summary>
        /// <param name="action"></param>
        public virtual void SetActionObject(TransactionAction action)
        {
            // If the action is null, create a new one
            Action = action ?? new TransactionAction();
        }

        protected void OnTransactionSuccess(ITalvirioResponse obj)
        {
            // Only the transaction is recorded; the response object is not kept.
            Action.WriteTransactionCommited(this);
        }

        /// <summary>
        /// Helper Method to store the transaction as failed
        /// </summary>
        /// <param name="obj"></param>
        protected void OnTransactionFailure(ErrorResponse obj)
        {
            // Error is set before the failed write so the failure callback can read it.
            Action.Error = obj;
            Action.WriteTransactionFailed(this);
        }

        /// <summary>
        /// Similarly, store as failed
        /// </summary>
        /// <param name="obj"></param>
        protected void OnTimeoutFailure(ErrorResponse obj)
        {
            // A timeout is recorded exactly like any other failure.
            Action.Error = obj;
            Action.WriteTransactionFailed(this);
        }
    }
}
