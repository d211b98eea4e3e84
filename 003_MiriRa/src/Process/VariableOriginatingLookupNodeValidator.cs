using Renravel.Common;
using MiriRa.Validation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.Process
{
    /// <summary>
    /// Represents a base type for <see cref="IProcessNodeValidator"/> instances that
    /// validate their source <see cref="TLookupNode"/>, returning their results in a collection.
    /// </summary>
    /// <typeparam name="TLookupNode">The type of node this validator will validate.</typeparam>
    public abstract class VariableOriginatingLookupNodeValidator<TLookupNode> : LookupNodeValidator<TLookupNode> where TLookupNode : VariableOriginatingLookupNode
    {
        /// <summary>
        /// Perform process node-specific validation, returning the resulting <see cref="ValidationResult"/> instance.
        /// </summary>
        /// <param name="processNode">The source <see cref="IProcessNode"/> that is to be validated.</param>
        /// <returns>An <see cref="IEnumerable{T}"/> of type <see cref="ValidationResult"/>.</returns>
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                // The cast throws if the node is not a TLookupNode. The exception is logged and
                // rethrown below.
                var source = (TLookupNode)processNode;
                // The base results are materialized into a list so the variable checks can be
                // appended to it.
                var results = base.Validate(processNode).ToList();

                // Determine whether a target variable was supplied
                if (string.IsNullOrEmpty(Convert.ToString(source.TargetVariable)))
                    results.Add(CreateError(processNode, "No variable specified for result of lookup."));
                else
                {
                    // Assignment compatibility is checked against EffectiveDataType, the same type
                    // used when the variable was registered on the node.
                    results.AddRange(ValidateAssignment(source.TargetVariable, source.EffectiveDataType, source, false));
                }

                return results;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating node [{0}]", processNode);
                throw;
            }
        }
    }
}
