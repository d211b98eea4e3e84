/*
 * Emits one using-alias line for an imported name, binding the short Name to the qualified name
 * chosen by the statement type.
 */
using System.CodeDom.Compiler;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class UsesStatementNode : VelroLor.Grammar.View.Node.UsesStatementNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();
            // Names whose namespace equals the view's own namespace get no alias, and the method
            // returns an empty string. The comparison is ordinal.
            if (this.QualifiedNameNode.Namespace != sourceCodeContext.ViewNamespace)
            {
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using {0} = {1};", this.QualifiedNameNode.Name, this.QualifiedNameNode.GetTypeSpecificQualifiedName(this.UsesStatementType));
            }
            return stringWriter.ToString();
        }
    }
}
