/*
 * Lets nested code share one transaction per string id. The first scope for an id builds the
 * transaction through the factory and owns it, and later scopes with that id reuse it while it
 * stays registered. The map is static, so sharing spans every thread. Only the owner commits, may
 * swap in a new transaction, and on disposal disposes it and unregisters the id.
 */
using System;
using System.Collections.Concurrent;

namespace EvneVex.Utility
{
    public class TransactionScope : IDisposable
    {
        public TransactionScope(string id, Func<ITransaction> transactionFactory)
        {
            // A null or empty id throws ArgumentException, and a null factory fails before the
            // lock, so nothing is registered.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Invalid transaction manager ID: " + id + ".", nameof(id));
            }

            this.Id = id;
            this.TransactionFactory = transactionFactory ?? throw new ArgumentNullException(nameof(transactionFactory));

            // The lookup and the insert run under one lock, so only one scope per id creates and
            // owns the transaction.
            ITransaction transaction;
            lock (TransactionScope.MapIdToCurrentTransaction)
            {
                if (!TransactionScope.MapIdToCurrentTransaction.TryGetValue(id, out transaction))
                {
                    transaction = this.TransactionFactory();
                    TransactionScope.MapIdToCurrentTransaction[this.Id] = transaction;
                    this.IsTransactionOwner = true;
                }
            }
            this.Transaction = transaction;
        }

        private string Id { get; }

        public ITransaction Transaction { get; private set; }

        private Func<ITransaction> TransactionFactory { get; }

        public bool IsTransactionOwner { get; protected set; }

        public virtual void CommitIfOwner()
        {
            if (this.IsTransactionOwner)
            {
                this.Commit();
            }
        }

        public virtual void CommitAndCreateNewTransaction()
        {
            if (!this.IsTransactionOwner)
            {
                throw new System.InvalidOperationException("Attempted call to CommitAndCreateNewTransaction from non-owner transaction scope.");
            }
            this.Commit();

            this.Transaction?.Dispose();

            this.Transaction = this.TransactionFactory();
            // Updates the map so scopes created later for this id get the new transaction.
            TransactionScope.MapIdToCurrentTransaction[this.Id] = this.Transaction;
            this.IsTransactionOwner = true;
        }

        private void Commit()
        {
            // Skips aborted transactions, so CommitIfOwner after Abort does nothing.
            if ((this.Transaction != null) && !this.Transaction.Aborted)
            {
                this.Transaction.Commit();
            }
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            // IsDisposed makes repeat calls do nothing; subclasses override DisposeCore rather
            // than Dispose.
            if (!this.IsDisposed)
            {
                this.DisposeCore();
                this.IsDisposed = true;
            }
        }

        protected virtual void DisposeCore()
        {
            if (this.IsTransactionOwner)
            {
                try
                {
                    this.Transaction?.Dispose();
                }
                finally
                {
                    // Runs in finally so the id is unregistered even when disposing the
                    // transaction throws.
                    TransactionScope.MapIdToCurrentTransaction.TryRemove(this.Id, out ITransaction transaction);
                }
            }
        }

        private static ConcurrentDictionary<string, ITransaction> MapIdToCurrentTransaction { get; } = new ConcurrentDictionary<string, ITransaction>();
    }
}
