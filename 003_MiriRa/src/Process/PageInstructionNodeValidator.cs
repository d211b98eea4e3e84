/*
 * Collects the variables a page instruction node reads: it takes the text of each of the node's
 * parameter, value, notification and view expressions and looks that text up among the diagram's
 * variable definitions. It never reports a validation result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;

namespace MiriRa.Process
{
    public class PageInstructionNodeValidator:NodeValidatorBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                var node = (PageInstructionNode)processNode;

                // Each UI parameter's value expression comes first, then six single expressions of
                // the node. An expression that is null still takes a slot in the list.
                var variables = new List<IExpression>(node.UiParametersCollection.AsNullSafe().Select(parameter => parameter.ValueExpression));
                variables.Add(node.UiParametersExpression);
                variables.Add(node.ValueExpression);
                variables.Add(node.NotificationTitle);
                variables.Add(node.NotificationMessage);
                variables.Add(node.NotificationDuration);
                variables.Add(node.ViewElementsExpression);

                // The text of each expression is used as a member name. Only lookups that return a
                // definition are added to ReadVariables, so an expression that is not a bare
                // variable name adds nothing.
                foreach (var varible in variables.Select(Convert.ToString))
                {
                    var variableDefinition = (IVariableDefinition)processNode.DiagramContext.VariableDefinitions.Searcher.FindMember(varible);
                    if (variableDefinition != null)
                    {
                        ReadVariables.Add(variableDefinition);
                    }
                }

                return Enumerable.Empty<ValidationResult>();
            }
            catch (Exception exception)
            {
                // A failed cast, for a node that is not a PageInstructionNode, or a failed lookup
                // is logged with the node and rethrown unchanged.
                ExceptionLogger.LogException(exception,"validating page instruction node "+processNode);
                throw;
            }
        }
    }
}
