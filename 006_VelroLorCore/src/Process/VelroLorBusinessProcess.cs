namespace VelroLor.Core.Process
{
    using global::System.Transactions;

    /// <summary>
    /// This is intended to allow more or less routine transactions to be handled from within the currency settlement system.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Note that a process is used when it primarily accesses the persistence tier.
    /// </para>
    /// <para>
    /// Transaction types are used to process transaction-like operations, such as a settlement, that manipulate
    /// multiple databases but must be run as an all or nothing process.
    /// </para>
    /// </remarks>
    public abstract class VelroLorBusinessProcess : VelroLorProcess
    {
        #region Public Methods and Operators

        /// <summary>
        /// Starts the processing.
        /// </summary>
        /// <returns>
        /// The instance of itself.
        /// </returns>
        public sealed override VelroLorProcess StartProcessing()
        {
            // This is sealed, so derived processes cannot override it. It does no work and returns
            // the same instance.
            return this;
        }
        #endregion
    }
}
