/*
 * Emits one join entry as a new ComplexQuery initializer. The first search criterion's value,
 * stripped of quotes, becomes the DataGroup. All criteria become CrossJoinQueryCriteriaExpressions
 * through JoinDataLookupMethodCallNode's shared generator, which also records runtime parameters.
 * Nesting is tracked by copying the context and raising or lowering its tab level around each
 * brace.
 */
using System.IO;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Process.CSharp.Writer;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class JoinQueryNode : Process.Node.JoinQueryNode
	{
		#region method GenerateSource

		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			var writer = new StringWriter();
			var newSourceCodeContext = sourceCodeContext.CreateCopy();

			newSourceCodeContext.IncreaseTab();

			writer.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "new ComplexQuery {" );
			newSourceCodeContext.IncreaseTab();

			writer.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Detail = new ComplexQueryDetail {" );

			newSourceCodeContext.IncreaseTab();
			// The unquoted name is written back inside quotes and also handed on, so the shared
			// generator prefixes each column with its last segment. For example, "Sales.Order"
			// gives "Order.".
			var dataGroup = SearchCriteriaExpressionsNode.SearchCriteriaExpressionNodes[ 0 ].VariableValueNode.GenerateSource( sourceCodeContext ).RemoveQuotes();

			writer.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "DataGroup = \"{0}\"", dataGroup );

			newSourceCodeContext.DecreaseTab();

			writer.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}," );

			writer.Write( GenerateCrossJoinQueryExpression( newSourceCodeContext, dataGroup ) );

			newSourceCodeContext.DecreaseTab();

			writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

			return writer.ToString();
		}
		#endregion

		#region method GenerateCrossJoinQueryExpression

		/// <summary>
		/// Conditions are written one tab deeper than the opening line, and the block closes with
		/// "}" and a newline.
		/// </summary>
		private string GenerateCrossJoinQueryExpression( SourceCodeContext sourceCodeContext, string unquotedDataGroup )
		{
			var writer = new StringWriter();
			var newSourceCodeContext = sourceCodeContext.CreateCopy();

			writer.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "CrossJoinQueryCriteriaExpressions = {" );
			newSourceCodeContext.IncreaseTab();

			writer.Write( JoinDataLookupMethodCallNode.GenerateJoinSearchCriteriaExpressionNodes( newSourceCodeContext, SearchCriteriaExpressionsNode.SearchCriteriaExpressionNodes, unquotedDataGroup ) );

			newSourceCodeContext.DecreaseTab();
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

			return writer.ToString();
		}
		#endregion
	}
}
