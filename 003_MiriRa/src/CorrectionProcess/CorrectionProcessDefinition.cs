namespace MiriRa.CorrectionProcess
{
    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Process;

    /// <summary>
    ///     Represents a correction process definition.
    /// </summary>
    public class CorrectionProcessDefinition : ProcessDefinition, ICorrectionProcessDefinition
    {
        /// <summary>
        ///     Defines the correction type of the correction process.
        /// </summary>
        private readonly CorrectionType _correctionType;

        /// <summary>
        ///     The <see cref="IProcessDefinition" /> to correct.
        /// </summary>
        private readonly IProcessDefinition _forwardProcessDefinition;

        /// <summary>
        ///     A correction of <paramref name="forwardProcessDefinition" />, kept in the same library and owner.
        /// </summary>
        public CorrectionProcessDefinition(Identifier identifier, IProcessDefinition forwardProcessDefinition, CorrectionType correctionType)
            : base(forwardProcessDefinition.Name, identifier, forwardProcessDefinition.LibraryDefinition.LibraryDco, forwardProcessDefinition.Owner)
        {
            _forwardProcessDefinition = forwardProcessDefinition;
            _correctionType = correctionType;
        }

        /// <summary>
        ///     Gets the base process definition.
        /// </summary>
        public override IProcessDefinition BaseProcessDefinition => null;

        /// <summary>
        ///     Gets the name of the process definition.
        /// </summary>
        public override string Name => ForwardProcessDefinition.Name;

        /// <summary>
        ///     Gets the namespace information for this instance.
        /// </summary>
        public override TypeDefinition.NamespaceInfo Namespace => ForwardProcessDefinition.Namespace;

        /// <summary>
        ///     Gets the correction type of the correction process.
        /// </summary>
        public CorrectionType CorrectionType => _correctionType;

        /// <summary>
        ///     Gets the forward <see cref="IProcessDefinition" /> to correct.
        /// </summary>
        public IProcessDefinition ForwardProcessDefinition => _forwardProcessDefinition;

        /// <summary>
        ///     Refreshes the inherited variables from the base.
        /// </summary>
        public override void RefreshInheritedVariables()
        {
            try
            {
                // Only a Redo correction copies its input/output variables from the forward
                // process. Other correction types keep the variables they already have.
                if (CorrectionType == CorrectionType.Redo)
                {
                    ResetInputOutputVariables(ForwardProcessDefinition.RetrieveInputOutputVariables());
                }
            }
            catch (System.Exception ex)
            {
                // The exception is logged with this process for context and then rethrown
                // unchanged.
                ExceptionLogger.LogException(ex, "refreshing inherited variables for process [{0}]", this);
                throw;
            }
        }
    }
}
