/*
 * Turns a list lookup into a LINQ query expression. The first criterion's value, unquoted, is the
 * source, and the camel-cased Name of its qualified name is the range variable. After that come
 * ordering, where clauses, select, dynamic ordering, an optional result limit and a final operator
 * chosen by LookupMethod.
 */
using System.IO;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class ListLookupMethodCallNode : Process.Node.ListLookupMethodCallNode
	{
		#region method GenerateSource

		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			var writer = new StringWriter();
			var newSourceCodeContext = sourceCodeContext.CreateCopy();

			string beginCriteria = SearchCriteriaExpressionsNode.SearchCriteriaExpressionNodes[ 0 ].VariableValueNode.GenerateSource( newSourceCodeContext ).RemoveQuotes();
			var qualifiedName = new QualifiedName( beginCriteria );

			string iteratorName = qualifiedName.Name.ToCamelCase();

			// When criteria or ordering refer to complex properties, or criteria use an IsA
			// operation, the source is wrapped in ToList() so the query runs over a list.
			if ( SearchCriteriaExpressionsNode.ContainsComplexPropertyReference || SearchCriteriaExpressionsNode.ContainsIsAOperation || ( OrderByNode != null && OrderByNode.ContainsComplexPropertyReference ) )
			{
				beginCriteria = string.Format( "{0}.ToList()", beginCriteria );
			}

			newSourceCodeContext.IncreaseTab();

			writer.WriteLine( "( from {0} in {1}", iteratorName, beginCriteria );

			if ( OrderByNode != null && OrderByNode.SortAssignmentsNode != null )
			{
				foreach ( var sortAssignmentNode in OrderByNode.SortAssignmentsNode.SortAssignmentNodes )
				{
					// Sort columns are rewritten in place to refer to the range variable, so
					// "Name" becomes "customer.Name" for iterator "customer".
					sortAssignmentNode.SortColumnName = string.Format( "{0}.{1}", iteratorName, sortAssignmentNode.SortColumnName );
				}

				writer.Write( OrderByNode.GenerateSource( newSourceCodeContext ) );
			}
			writer.Write( SearchCriteriaExpressionsNode.GenerateSource( newSourceCodeContext ) );
			writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "select {0} )", iteratorName );
			writer.Write( DynamicOrderByNode.GenerateSource( newSourceCodeContext ) );

			if ( MaximumNumberOfResultsNode != null )
			{
				writer.Write( MaximumNumberOfResultsNode.GenerateSource( newSourceCodeContext ) );
			}

			// Lookup yields the first match or default, LookupFirstItem yields the first match,
			// and any other method yields a list.
			switch ( LookupMethod )
			{
				case "Lookup":
					{
						writer.Write( ".FirstOrDefault()" );
						break;
					}
				case "LookupFirstItem":
					{
						writer.Write( ".First()" );
						break;
					}
				default:
					{
						writer.Write( ".ToList()" );
						break;
					}
			}

			return writer.ToString();
		}
		#endregion
	}
}
