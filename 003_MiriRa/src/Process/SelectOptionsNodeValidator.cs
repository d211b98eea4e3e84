/*
 * Validates select options nodes by running the base lookup validation and then adding one error
 * for each missing setting: source type, select field variable and display property. Any exception
 * is logged with the node and rethrown. The placeholder name and the variable type supplied to the
 * base come from the source type. The lookup source check accepts every node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;

namespace MiriRa.Process
{
    public class SelectOptionsNodeValidator : LookupNodeValidator<SelectOptionsNode>
    {
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                // Base results come first in the list, and the node-specific errors are appended
                // after them.
                var validationResults = base.Validate(processNode).ToList();

                // A node of another type fails this cast; the catch block logs that failure and
                // rethrows it.
                SelectOptionsNode selectOptionsNode = (SelectOptionsNode)processNode;
                if (selectOptionsNode.SourceTypeDefinition == null)
                {
                    validationResults.Add(CreateError(processNode, "No source has been specified."));
                }
                if (selectOptionsNode.SelectFieldVariable == null)
                {
                    validationResults.Add(CreateError(processNode, "No select has been specified."));
                }
                if (selectOptionsNode.DisplayProperty == null)
                {
                    validationResults.Add(CreateError(processNode, "No display property has been specified."));
                }
                return validationResults;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating select options node " + processNode);
                throw;
            }
        }

        protected override string GetVariablePlaceholder(SelectOptionsNode lookupNode)
        {
            // For a source type named Customer the placeholder is "zzzCustomerzzz".
            return "zzz" + lookupNode.SourceTypeDefinition.Name + "zzz";
        }

        protected override ITypeDefinition GetVariableType(SelectOptionsNode lookupNode)
        {
            return lookupNode.SourceTypeDefinition;
        }

        protected override bool ValidateLookupSource(SelectOptionsNode lookupNode, List<ValidationResult> validationResults)
        {
            // Adds no results and accepts any lookup source.
            return true;
        }
    }
}
