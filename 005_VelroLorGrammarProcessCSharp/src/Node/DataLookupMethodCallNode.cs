/*
 * Generates a LINQ query over the entity's QueryAll() from the search criteria, ordering, dynamic
 * ordering and result limit, ending in FirstOrDefault, First or ToList. The child nodes render
 * through a copied context that carries the IsDataLookup flag.
 */
using System.IO;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class DataLookupMethodCallNode : Process.Node.DataLookupMethodCallNode
	{
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			var source = new StringWriter();
			var childSourceCodeContext = sourceCodeContext.CreateCopy();

			// The flag is set on the copy only, so the child nodes generate their output in
			// data-lookup mode.
			childSourceCodeContext.IsDataLookup = true;

			var entityBeingQueried = SearchCriteriaExpressionsNode.
				SearchCriteriaExpressionNodes[ 0 ].
				VariableValueNode.
				GenerateSource( childSourceCodeContext ).
				RemoveQuotes();

			// The range variable is the camel-cased Name of a QualifiedName built from the entity
			// text.
			var camelCasedEntityBeingQueried = new QualifiedName( entityBeingQueried ).Name.ToCamelCase();
			entityBeingQueried = $"{entityBeingQueried}.QueryAll()";

			// When the criteria or ordering reference complex properties, ToList is appended to
			// QueryAll(), and the child nodes are generated with IsDataLookup cleared.
			if ( SearchCriteriaExpressionsNode.ContainsComplexPropertyReference || ( OrderByNode != null && OrderByNode.ContainsComplexPropertyReference ) )
			{
				entityBeingQueried = $"{entityBeingQueried}.ToList()";
				childSourceCodeContext.IsDataLookup = false;
			}

			childSourceCodeContext.IncreaseTab();

			source.WriteLine( $"( from {camelCasedEntityBeingQueried} in {entityBeingQueried}" );

			// Sort column names are prefixed in place with the range variable, for example
			// "customer.Name", before the ordering is rendered.
			if ( OrderByNode != null && OrderByNode.SortAssignmentsNode != null )
			{
				foreach ( var sortAssignment in OrderByNode.SortAssignmentsNode.SortAssignmentNodes )
					sortAssignment.SortColumnName = $"{camelCasedEntityBeingQueried}.{sortAssignment.SortColumnName}";

				source.Write( OrderByNode.GenerateSource( childSourceCodeContext ) );
			}

			source.Write( SearchCriteriaExpressionsNode.GenerateSource( childSourceCodeContext ) );

			source.Write( $"{"".PadLeft( childSourceCodeContext.CurrentIndentationAmount )}select {camelCasedEntityBeingQueried} )" );

			// Dynamic ordering is appended after the closing parenthesis of the query expression,
			// and it is always called here.
			source.Write( DynamicOrderByNode.GenerateSource( childSourceCodeContext ) );

			if ( MaximumNumberOfResultsNode != null )
				source.Write( MaximumNumberOfResultsNode.GenerateSource( childSourceCodeContext ) );

			switch ( LookupMethod )
			{
				case "Lookup":
					source.Write( ".FirstOrDefault()" );
					break;

				case "LookupFirstItem":
					source.Write( ".First()" );
					break;

				default:
					source.Write( ".ToList()" );
					break;
			}

			// This clears the flag on the caller's context, not on the copy.
			sourceCodeContext.IsDataLookup = false;

			return source.ToString();
		}
	}
}
