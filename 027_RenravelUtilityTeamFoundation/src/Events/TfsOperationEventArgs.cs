using System;

namespace Renravel.Utility.TeamFoundation.Events
{
    /// <summary>
    /// Represents event arguments for a TFS operation.
    /// </summary>
    public class TfsOperationEventArgs : EventArgs
    {
        private string operationType;

        private int operationId;

        /// <summary>
        /// Gets the type of the operation.
        /// </summary>
        public string OperationType
        {
            get { return this.operationType; }
            private set { this.operationType = value; }
        }

        /// <summary>
        /// Gets the operation id.
        /// </summary>
        public int OperationId
        {
            get { return this.operationId; }
            private set { this.operationId = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TfsOperationEventArgs"/> class.
        /// </summary>
        /// <param name="operationType">Type of the operation.</param>
        /// <param name="operationId">The operation id.</param>
        public TfsOperationEventArgs(string operationType, int operationId)
        {
            this.OperationType = operationType;
            this.OperationId = operationId;
        }

        /// <summary>
        /// Gives a readable form for logs, e.g. "OperationType: Get, OperationId: 3".
        /// </summary>
        public override string ToString()
        {
            return string.Format("OperationType: {0}, OperationId: {1}", this.OperationType, this.OperationId);
        }
    }
}
