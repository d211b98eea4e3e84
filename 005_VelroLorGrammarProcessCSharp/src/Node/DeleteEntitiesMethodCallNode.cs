/*
 * Emits one indented statement that adds the entity's FullyQualifiedName, as it stands rather than
 * through GenerateSource, to Outputs.DeletedEntities. The copied context is used only for its
 * indentation.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class DeleteEntitiesMethodCallNode : Process.Node.DeleteEntitiesMethodCallNode
	{
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			var copy = sourceCodeContext.CreateCopy();
			var source = new StringWriter();

			source.WriteLine( $"{"".PadLeft( copy.CurrentIndentationAmount )}Outputs.DeletedEntities.Add( {EntityQualifiedNameNode.FullyQualifiedName} );" );

			return source.ToString();
		}
	}
}
