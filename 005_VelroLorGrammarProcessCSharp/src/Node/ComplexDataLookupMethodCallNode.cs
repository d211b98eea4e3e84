/*
 * Generates C# source for a complex data lookup in two stages. GenerateSource first writes a "new
 * ComplexQuery { ... }" object initializer as text. GenerateLinqExpression then wraps that text in
 * a LINQ query over ExecuteComplexQuery on the entity, adding ordering, a result limit and a final
 * FirstOrDefault, First or ToList. GenerateSource does its indenting on a context from CreateCopy
 * and hands that same context to GenerateLinqExpression, which clears its IsDataLookup flag.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Process.CSharp.Writer;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class ComplexDataLookupMethodCallNode : Process.Node.ComplexDataLookupMethodCallNode
	{
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			var source = new StringWriter();

			var childSourceCodeContext = sourceCodeContext.CreateCopy();

			source.WriteLine( "new ComplexQuery {" );
			childSourceCodeContext.IncreaseTab();

			// The entity name comes from the first search criteria expression's value, with its
			// quotes removed, so at least one criterion must exist.
			var entityName = SearchCriteriaExpressionsNode.
				SearchCriteriaExpressionNodes[ 0 ].
				VariableValueNode.
				GenerateSource( childSourceCodeContext ).
				RemoveQuotes();

			string queryableQuery;

			// A plain name becomes a nested ComplexQueryDetail whose Queryable comes from
			// ComplexQueryWriter. A dotted name becomes a direct call: "Sales.Orders" gives
			// "Detail = Model.Sales.QueryAllOrders()".
			if ( !entityName.Contains( "." ) )
			{
				source.WriteLine( $"{"".PadLeft( childSourceCodeContext.CurrentIndentationAmount )}Detail = new ComplexQueryDetail {{" );
				childSourceCodeContext.IncreaseTab();

				queryableQuery = ComplexQueryWriter.GenerateQueryableQuery( childSourceCodeContext, this, false );

				source.WriteLine( $"{"".PadLeft( childSourceCodeContext.CurrentIndentationAmount )}Queryable = {queryableQuery}" );
				childSourceCodeContext.DecreaseTab();

				// The closing brace of Detail is written without a newline, so a following comma
				// can stay on the same line.
				source.Write( $"{"".PadLeft( childSourceCodeContext.CurrentIndentationAmount )}}}" );
			}
			else
			{
				var qualifiedDate = entityName.Split( '.' );

				// Only one dot is allowed: "A.B.C" splits into three parts and throws.
				if ( qualifiedDate.Length > 2 )
					throw new ApplicationException( "Exceeded maximum number of levels within the Data Group name." );

				queryableQuery = $"Detail = Model.{qualifiedDate[ 0 ]}.QueryAll{qualifiedDate[ 1 ]}()";

				source.Write( $"{"".PadLeft( childSourceCodeContext.CurrentIndentationAmount )}{queryableQuery}" );
			}

			// Each following initializer member is preceded by a comma and newline. With no exist
			// and no not-exist queries, two newlines are written instead.
			if ( ExistQueriesNode.ExistQueryLookupMethodCallNodes.Count > 0 )
			{
				source.WriteLine( "," );
				source.Write( ExistQueriesNode.GenerateSource( childSourceCodeContext ) );
			}
			else if ( NotExistQueriesNode.NotExistQueryLookupMethodCallNodes.Count == 0 )
			{
				source.WriteLine();
			}

			if ( NotExistQueriesNode.NotExistQueryLookupMethodCallNodes.Count > 0 )
			{
				source.WriteLine( "," );
				source.WriteLine( NotExistQueriesNode.GenerateSource( childSourceCodeContext ) );
			}
			else
			{
				source.WriteLine();
			}

			// When paging, the paging values and sort columns go into the initializer, and
			// GenerateLinqExpression then skips its own orderby clause and dynamic ordering.
			if ( IsPagingLookUp )
			{
				source.WriteLine( "," );
				source.WriteLine( $"PageNumber = {PagingParametersNode.PageNumberParameterValueNode.GenerateSource( childSourceCodeContext )}" );
				source.WriteLine( "," );
				source.WriteLine( $"PageSize = {PagingParametersNode.PageSizeParameterValueNode.GenerateSource( childSourceCodeContext )}" );

				if ( OrderByNode.SortAssignmentsNode != null )
				{
					source.WriteLine( "," );
					source.WriteLine( "OrderByColumns = {" );

					// Despite its name, the flag becomes true after the first entry, so a comma
					// separates entries: Name Asc, Date Desc gives "Name ASC", ",", "Date DESC".
					var first = false;

					foreach ( var sortAssignment in OrderByNode.SortAssignmentsNode.SortAssignmentNodes )
					{
						var direction = "ASC";

						// Any direction containing "Desc" maps to DESC; every other value maps to
						// ASC.
						if ( sortAssignment.SortDirection.Contains( "Desc" ) )
							direction = "DESC";

						if ( first )
							source.WriteLine( "," );
						else
							first = true;

						source.WriteLine( $"\"{sortAssignment.SortColumnName} {direction}\"" );
					}

					source.WriteLine( "}" );
				}
			}

			// The tab is decreased before the closing brace so that the brace lines up with "new
			// ComplexQuery {".
			childSourceCodeContext.DecreaseTab();
			source.WriteLine( $"{"".PadLeft( childSourceCodeContext.CurrentIndentationAmount )}}}" );
			source.WriteLine();

			return GenerateLinqExpression( childSourceCodeContext, entityName, childSourceCodeContext.NameOfVariableBeingAssignedValue, source.ToString() );
		}

		private string GenerateLinqExpression( SourceCodeContext sourceCodeContext, string entityBeingReturned, string nameOfResultsVariable, string complexQuery )
		{
			var source = new StringWriter();

			var childSourceCodeContext = sourceCodeContext.CreateCopy();

			// The range variable name is the results variable with "Outputs." and "Inputs."
			// removed, then passed through ToCamelCase.
			var iterationIdentifierName =
				nameOfResultsVariable
					.Remove( "Outputs." )
					.Remove( "Inputs." )
					.ToCamelCase();

			var data = $"{entityBeingReturned}.ExecuteComplexQuery( {complexQuery} )";

			source.WriteLine( $"( from {iterationIdentifierName} in {data}" );

			// The sort column names are rewritten in place on the nodes, prefixed with the range
			// variable, before OrderByNode renders them.
			if ( !IsPagingLookUp && OrderByNode != null && OrderByNode.SortAssignmentsNode != null )
			{
				foreach ( var sortAssignment in OrderByNode.SortAssignmentsNode.SortAssignmentNodes )
					sortAssignment.SortColumnName = $"{iterationIdentifierName}.{sortAssignment.SortColumnName}";

				source.Write( OrderByNode.GenerateSource( childSourceCodeContext ) );
			}

			source.Write( $"{"".PadLeft( childSourceCodeContext.CurrentIndentationAmount )}select {iterationIdentifierName} )" );

			if ( !IsPagingLookUp )
				source.Write( DynamicOrderByNode.GenerateSource( childSourceCodeContext ) );

			if ( MaximumNumberOfResultsNode != null )
				source.Write( MaximumNumberOfResultsNode.GenerateSource( childSourceCodeContext ) );

			// "Lookup" yields a single item or the default, "LookupFirstItem" yields the first
			// item and throws when there is none, and any other value yields a list.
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

			sourceCodeContext.IsDataLookup = false;

			return source.ToString();
		}
	}
}
