using System.Collections.Generic;
using MiriRa.Entity;

namespace MiriRa.Process
{
    /// <summary>
    ///     Provides access to the reverse instruction node.
    /// </summary>
    public interface IReverseInstructionNode : IInstructionNode
    {
        #region Properties

        /// <summary>
        ///     Gets and sets the entity property to exlude in the reversal
        /// </summary>
        IEnumerable<IEntityDefinition> ExcludedEntities { get; set; }

        #endregion
    }
}
