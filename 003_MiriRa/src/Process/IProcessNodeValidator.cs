using System.Collections.Generic;
using Renravel.Common.Attribute;
using MiriRa.Validation;

namespace MiriRa.Process
{
    /// <summary>
    ///     Provides methods to run nodes against a series of test criterias, validating the node.
    /// </summary>
    [UsedImplicitly]
    public interface IProcessNodeValidator
    {
        #region Methods

        /// <summary>
        ///     Validates the given node.
        /// </summary>
        /// <param name="processNode">The process node containing the input values.</param>
        /// <returns>Returns a collection of validations for the given node.</returns>
        IEnumerable<ValidationResult> Validate(IProcessNode processNode);

        #endregion
    }
}
