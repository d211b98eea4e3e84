/*
 * Emits an EventViewElement.BuildResults call taking the event's fully qualified name and, when
 * input assignments exist, the process-inputs text built by
 * InputAssignmentsNode.BuildProcessInputsText. The result is an expression without semicolon or
 * line end.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class LoadResultsMethodCallNode : Process.Node.LoadResultsMethodCallNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var codeContext = sourceCodeContext.CreateCopy();
            var text = new StringWriter();

            text.Write("EventViewElement.BuildResults( {0}", this.EventQualifiedNameNode.FullyQualifiedName);
            if (this.InputAssignmentsNode != null)
            {
                text.Write(", {0}", CSharp.Node.InputAssignmentsNode.BuildProcessInputsText(codeContext, this.InputAssignmentsNode));
            }
            text.Write( " )" );

            return text.ToString();
        }
    }
}
