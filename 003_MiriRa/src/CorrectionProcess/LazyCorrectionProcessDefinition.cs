namespace MiriRa.CorrectionProcess
{
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Project;
    using Process;

    /// <summary>
    ///     Represents a lazy counterpart of the <see cref="CorrectionProcessDefinition" /> class.
    /// </summary>
    public class LazyCorrectionProcessDefinition : LazyProcessDefinition, ICorrectionProcessDefinition
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="LazyCorrectionProcessDefinition" />
        ///     class with the identifier of the process to lazy load.
        /// </summary>
        /// <param name="processId">The identifier of the process to lazy load.</param>
        public LazyCorrectionProcessDefinition(Identifier processId)
        : base(processId)
        {
        }

        /// <summary>
        /// Gets the correction type of the correction process.
        /// </summary>
        public CorrectionType CorrectionType => CorrectionProcessDefinition.CorrectionType;

        /// <summary>
        ///     Gets the forward <see cref="IProcessDefinition" /> to correct.
        /// </summary>
        public IProcessDefinition ForwardProcessDefinition => CorrectionProcessDefinition.ForwardProcessDefinition;

        /// <summary>
        ///     Gets the correction process definition associated with this instance.
        /// </summary>
        public ICorrectionProcessDefinition CorrectionProcessDefinition => (ICorrectionProcessDefinition)ProcessDefinition;

        /// <summary>
        ///     Validates the inner process definition.
        /// </summary>
        protected override void ValidateInnerProcessDefinition()
        {
            base.ValidateInnerProcessDefinition();

            // This check runs after the base validation and is about whether the loaded inner
            // definition is a correction process, which the casts in CorrectionType and
            // ForwardProcessDefinition depend on.
            Guard.State(!(InnerProcessDefinition is CorrectionProcessDefinition), $"The inner process definition must be a correction process.");
        }
    }
}
