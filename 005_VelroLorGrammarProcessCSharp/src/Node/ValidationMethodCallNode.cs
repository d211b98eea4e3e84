/*
 * Emits a single statement that passes the node's fully qualified name to
 * ValidationResult.RaiseErrors, indented at the context's current level.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ValidationMethodCallNode : Process.Node.ValidationMethodCallNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            var stringWriter = new StringWriter();
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            // For a qualified name "Rules.Age" the output is "ValidationResult.RaiseErrors(
            // Rules.Age );" followed by a newline.
            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ValidationResult.RaiseErrors( {0} );", this.QualifiedNameNode.FullyQualifiedName );
            return stringWriter.ToString();
        }
    }
}
