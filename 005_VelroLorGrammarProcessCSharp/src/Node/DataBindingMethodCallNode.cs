/*
 * Concatenates the variable assignments' output and the field map block's output, both generated
 * with one copied context, so indentation raised by the first carries into the second.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class DataBindingMethodCallNode : Process.Node.DataBindingMethodCallNode
	{
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			var source = new StringWriter();
			var childSourceCodeContext = sourceCodeContext.CreateCopy();

			source.Write( DataBindingVariableAssignmentsNode.GenerateSource( childSourceCodeContext ) );
			source.Write( FieldMapBlockNode.GenerateSource( childSourceCodeContext ) );

			return source.ToString();
		}
	}
}
