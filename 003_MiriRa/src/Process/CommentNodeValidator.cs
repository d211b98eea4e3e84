/*
 * Checks a comment node and reports a to-do validation result when the node is flagged as a to-do,
 * quoting its text. Unflagged comments produce an empty list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Renravel.Common;
using MiriRa.Validation;

namespace MiriRa.Process
{
    public class CommentNodeValidator : NodeValidatorBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                var results = new List<ValidationResult>();
                // The cast throws for any other node type, and the catch below logs that and
                // rethrows it.
                var node = (CommentNode)processNode;

                // With comment "rename step" and IsTodo true, the message is "To-do: 'rename
                // step'.".
                if (node.IsTodo)
                {
                    results.Add(ValidationResult.CreateToDo(processNode.DiagramContext.ProcessDefinition, processNode, $"To-do: '{node.Comment}'."));
                }    

                return results;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"validating comment node {processNode}");
                throw;
            }
        }
    }
}
