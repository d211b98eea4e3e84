/*
 * Opens "( from ... select new T { F = new F {" and raises the indentation three times on the
 * passed context. Both braces and the parenthesis are left open for later output to close.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class DataBindingVariableAssignmentsNode : Process.Node.DataBindingVariableAssignmentsNode
	{
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			var source = new StringWriter();

			source.WriteLine( $"( from {SourceVariableAssignmentNode.GenerateSource( sourceCodeContext )}" );
			sourceCodeContext.IncreaseTab();

			source.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}select new {ListItemTypevarVariableAssignmentNode.GenerateSource( sourceCodeContext )} {{" );
			sourceCodeContext.IncreaseTab();

			// The field container identifier is generated twice, once as the property name and
			// once as the constructed type.
			source.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}{FieldContainervariVariableAssignmentNode.GenerateSource( sourceCodeContext )} = new {FieldContainervariVariableAssignmentNode.GenerateSource( sourceCodeContext )} {{" );
			sourceCodeContext.IncreaseTab();

			return source.ToString();
		}
	}
}
