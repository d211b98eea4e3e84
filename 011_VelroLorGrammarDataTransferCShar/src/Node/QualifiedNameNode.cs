/*
 * Generates the fully qualified name verbatim, with no indentation or newline added.
 */
namespace VelroLor.Grammar.DataTransfer.CSharp.Node
{
    public class QualifiedNameNode : DataTransfer.Node.QualifiedNameNode
    {
		public override string GenerateSource(SourceCodeContext sourceCodeContext)
		{
			return FullyQualifiedName;
		}
    }
}
