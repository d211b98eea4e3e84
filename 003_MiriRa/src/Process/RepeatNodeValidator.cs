/*
 * Checks a RepeatNode for problems and returns every error it finds instead of stopping at the
 * first. A missing body is reported for any loop type. A 'for each' loop needs an enumeration
 * source that is a valid expression and a list, and then a target variable that can take the
 * list's item type. A while loop needs a condition that converts into a valid expression.
 * Exceptions are logged and rethrown.
 */
using MiriRa.TypeDefinition;
using System.Collections.Generic;
using MiriRa.Validation;

namespace MiriRa.Process
{
    using Renravel.Common;
    using MiriRa.Expression;

    public class RepeatNodeValidator : NodeValidatorBase
    {
        /// <summary>
        /// Validates the specified process node.
        /// </summary>
        /// <param name="processNode">
        /// The process node.
        /// </param>
        /// <returns>
        /// The validation results.
        /// </returns>
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                List<ValidationResult> results = new List<ValidationResult>();

                RepeatNode repeatNode = (RepeatNode)processNode;

                // This is the same start-node test the translator relies on, so a node that passes
                // here has a body it can translate.
                if (repeatNode.RetrieveStartNode() == null)
                {
                    results.Add(this.CreateError(processNode, "A repeat node must contain at least one node."));
                }

                if (repeatNode.LoopType == LoopType.ForeachLoop)
                {
                    if (repeatNode.EnumerationSource == null)
                    {
                        results.Add(this.CreateError(processNode, "An instance to repeat over is required for a 'for each'-type repeat node."));
                    }
                    else
                    {
                        // The source expression is validated even when it turns out not to be a
                        // list, so both kinds of error can appear together.
                        results.AddRange(this.ValidateExpression(repeatNode.EnumerationSource, processNode, false));

                        if (!repeatNode.EnumerationSource.DataType.IsList())
                        {
                            results.Add(
                                this.CreateError(
                                    processNode,
                                    $"Invalid repeat source '{repeatNode.EnumerationSource}'. It is of type '{repeatNode.EnumerationSource.DataType.QualifiedName}' but must be a list."));
                        }
                        else
                        {
                            // The assignment is checked only for list sources, because
                            // EffectiveDataType is expected to carry the item type that
                            // GetDataType yields in that case.
                            results.AddRange(this.ValidateAssignment(repeatNode.TargetVariable, repeatNode.EffectiveDataType, processNode, false));
                        }
                    }
                }
                else
                {
                    if (repeatNode.WhileCondition == null)
                    {
                        results.Add(
                            this.CreateError(processNode, "A condition is required for a 'while'-type repeat node."));
                    }
                    else
                    {
                        // The condition is converted with the node's own variable definitions and
                        // operating context so that it is validated as an expression.
                        IExpression expression = repeatNode.WhileCondition.ToExpression(
                            processNode.DiagramContextVariableDefinitions,
                            processNode.OperatingContext);
                        results.AddRange(this.ValidateExpression(expression, processNode, false));
                    }
                }

                return results;
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating repeat node " + processNode);
                throw;
            }
        }
    }
}
