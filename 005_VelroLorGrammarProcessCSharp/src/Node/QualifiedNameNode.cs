/*
 * Generates a qualified name for C# by returning the base node's FullyQualifiedName unchanged; the
 * context argument is not used.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class QualifiedNameNode : VelroLor.Grammar.Process.Node.QualifiedNameNode
    {

        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            return base.FullyQualifiedName;
        }
    }
}
