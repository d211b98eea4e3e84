/*
 * Generates source for a qualified name by returning its FullyQualifiedName unchanged.
 */
namespace VelroLor.Grammar.Display.Html.Node
{
	public class QualifiedNameNode : VelroLor.Grammar.Display.Node.QualifiedNameNode
	{
		public override string GenerateSource(SourceCodeContext sourceCodeContext)
		{
			return this.FullyQualifiedName;
		}
	}
}
