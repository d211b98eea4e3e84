/*
 * Renders a qualified name by returning its fully qualified form unchanged. The context is
 * ignored.
 */
using System.CodeDom.Compiler;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class QualifiedNameNode : VelroLor.Grammar.View.Node.QualifiedNameNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return this.FullyQualifiedName;
        }
    }
}
