/*
 * Generates a join lookup as a LINQ query over a private Create method, which builds a
 * ComplexQuery and runs ExecuteComplexQuery. The static GenerateJoinSearchCriteriaExpressionNodes
 * turns search criteria into SQL-like condition strings, and JoinQueryNode calls it as well.
 * Values that must be supplied at run time are stored in the static QueryParameters under the
 * static Count, and each one becomes an object parameterN of the Create method. GenerateSource
 * builds the Create method first, so the parameters are collected before the call's argument list
 * is written. Flush then resets the shared state for the next lookup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Process.CSharp.Writer;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class JoinDataLookupMethodCallNode : Process.Node.JoinDataLookupMethodCallNode
	{
		#region method GenerateJoinSearchCriteriaExpressionNodes

		/// <summary>
		/// Returns one condition per qualifying criterion, separated by a comma and newline. A
		/// criterion named DataGroup without a boolean method call is skipped, as is one with
		/// neither a variable name nor a method call. Each runtime value is added to
		/// QueryParameters under Count and Count then advances, so numbering depends on Count
		/// having been reset before a lookup starts.
		/// </summary>
		public static string GenerateJoinSearchCriteriaExpressionNodes( SourceCodeContext sourceCodeContext, List<Process.Node.SearchCriteriaExpressionNode> searchCriteriaExpressionNodes, string unquotedDataGroup )
		{
			var writer = new StringWriter();
			var newSourceCodeContext = sourceCodeContext.CreateCopy();
			// Becomes true once an entry has been written, so the separator goes before every
			// entry after the first.
			var isFirst = false;

			foreach ( var searchCriteriaExpressionNode in searchCriteriaExpressionNodes )
			{
				if ( ( ( searchCriteriaExpressionNode.VariableNameNode != null && searchCriteriaExpressionNode.VariableNameNode.Name != "DataGroup" ) || searchCriteriaExpressionNode.BooleanMethodCallNode != null ) )
				{
					if ( isFirst )
					{
						writer.WriteLine( "," );
					}

					var dataGroup = string.Empty;

					// Only the text after the last period is used as the column prefix.
					// "Data.Customer" gives LastIndexOf 4 and the prefix "Customer.". A name with
					// no period gives -1, so the whole name plus a period is used.
					if ( unquotedDataGroup != string.Empty )
					{
						var periodIndex = unquotedDataGroup.LastIndexOf( '.' );
						dataGroup = unquotedDataGroup.Substring( periodIndex + 1 ) + ".";
					}

					string booleanOperator;
					string variable;
					string variableValue;
					bool isText = false;

					if ( searchCriteriaExpressionNode.BooleanMethodCallNode != null ) // text comparison (like Contains, EndWith..)
					{
						// A case-insensitive comparison takes its operator and both operands from
						// the compare node and is always treated as text.
						if ( searchCriteriaExpressionNode.BooleanMethodCallNode.CaseInsensitiveCompareNode != null )
						{
							isText = true;

							booleanOperator = ComplexQueryWriter.PerformBooleanOperatorReplacement( searchCriteriaExpressionNode.BooleanMethodCallNode.CaseInsensitiveCompareNode.TextCompareOperation );
							variable = searchCriteriaExpressionNode.BooleanMethodCallNode.CaseInsensitiveCompareNode.FirstParameterString.GenerateSource( newSourceCodeContext );
							variableValue = searchCriteriaExpressionNode.BooleanMethodCallNode.CaseInsensitiveCompareNode.SecondParameterString.GenerateSource( newSourceCodeContext );
						}
						else
						{
							// IsMissing and IsNotMissing become null tests with no value. ".Id" is
							// folded into the name, so "Parent.Id" is written as "ParentId".
							if ( searchCriteriaExpressionNode.BooleanMethodCallNode.BooleanMethodName == "IsMissing" || searchCriteriaExpressionNode.BooleanMethodCallNode.BooleanMethodName == "IsNotMissing" )
							{
								booleanOperator = "IS NULL";
								if ( searchCriteriaExpressionNode.BooleanMethodCallNode.BooleanMethodName == "IsNotMissing" )
									booleanOperator = "IS NOT NULL";

								variable = searchCriteriaExpressionNode.BooleanMethodCallNode.QualifiedNameNode.FullyQualifiedName;
								variable = variable.Replace( ".Id", "Id" );
								variableValue = string.Empty;
							}
							else
							{
								// Any other method call without a case-insensitive compare stops
								// generation.
								throw new ApplicationException( "Unknown boolean method call." );
							}
						}
					}
					else
					{
						// Operators whose name starts with "Text" mark a text comparison, which is
						// quoted in the emitted condition.
						isText = searchCriteriaExpressionNode.BooleanOperator.StartsWith( "Text" );
						booleanOperator = ComplexQueryWriter.PerformBooleanOperatorReplacement( searchCriteriaExpressionNode.BooleanOperator );
						variable = searchCriteriaExpressionNode.VariableNameNode.GenerateSource( newSourceCodeContext );
						variableValue = searchCriteriaExpressionNode.VariableValueNode.GenerateSource( newSourceCodeContext );

						variable = variable.Replace( ".RawDecimal", string.Empty );
						variable = ComplexQueryWriter.RemoveUnnecessaryPeriods( variable );

						// Literal values swap double quotes for single quotes; other values only
						// go through period removal.
						if ( searchCriteriaExpressionNode.VariableValueNode != null && searchCriteriaExpressionNode.VariableValueNode.IsLiteral )
						{
							variableValue = variableValue.Replace( "\"", "'" );
						}
						else
						{
							variableValue = ComplexQueryWriter.RemoveUnnecessaryPeriods( variableValue );
						}
					}

					// The data group prefix is applied only to the left-hand column, never to the
					// value.
					variable = string.Format( "{0}{1}", dataGroup, variable );

					// A value with exactly one period, such as "Order.CustomerId", is written
					// inline. Any other non-empty value becomes a runtime parameter.
					if ( variableValue.Split( '.' ).Length != 2 )
					{
						// An empty value only comes from the null tests, giving for example
						// "Customer.ParentId IS NULL".
						if ( variableValue.IsEmpty() )
						{
							writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + " \"{0} {1}\" ", variable, booleanOperator, variableValue );
						}
						else if ( isText )
						{
							// LIKE wraps the value in % on both sides, StartsWith puts % only
							// after it, and EndsWith puts % only before it. Any other operator is
							// used as is. At run time single quotes in the value are doubled, and
							// the doubled braces leave {0} in the emitted code.
							if ( booleanOperator == "LIKE" )
							{
								writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "string.Format( \"{0} {1} '%{{0}}%'\", System.Convert.ToString( parameter{2} ).Replace( \"'\", \"''\" ) )", variable, booleanOperator, Count );
							}
							else if ( booleanOperator == "StartsWith" )
							{
								writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "string.Format( \"{0} LIKE '{{0}}%'\", System.Convert.ToString( parameter{1} ).Replace( \"'\", \"''\" ) )", variable, Count );
							}
							else if ( booleanOperator == "EndsWith" )
							{
								writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "string.Format( \"{0} LIKE '%{{0}}'\", System.Convert.ToString( parameter{1} ).Replace( \"'\", \"''\" ) )", variable, Count );
							}
							else
							{
								// With variable "Customer.Name", operator "=" and Count 3, this
								// emits string.Format( "Customer.Name = '{0}'",
								// System.Convert.ToString( parameter3 ).Replace( "'", "''" ) ).
								writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "string.Format( \"{0} {1} '{{0}}'\", System.Convert.ToString( parameter{2} ).Replace( \"'\", \"''\" ) )", variable, booleanOperator, Count );
							}

							// The key is the parameter number in the emitted code, and the value
							// is the source expression later passed as that argument.
							// Dictionary.Add throws if a key repeats.
							JoinDataLookupMethodCallNode.QueryParameters.Add( Count, variableValue );
							Count++;
						}
						else
						{
							// Non-text values are inserted unquoted, for example string.Format(
							// "Customer.Age > {0}", parameter4 ).
							writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "string.Format( \"{0} {1} {{0}}\", parameter{2} )", variable, booleanOperator, Count );
							JoinDataLookupMethodCallNode.QueryParameters.Add( Count, variableValue );
							Count++;
						}
					}
					else
					{
						variable = ComplexQueryWriter.RemoveUnnecessaryPeriods( variable );

						if ( searchCriteriaExpressionNode.VariableValueNode != null && searchCriteriaExpressionNode.VariableValueNode.IsLiteral )
						{
							variableValue = variableValue.Replace( "\"", "'" );
						}
						else
						{
							variableValue = ComplexQueryWriter.RemoveUnnecessaryPeriods( variableValue );
						}

						// A literal already carries its single quotes, so only other text values are wrapped.
						if ( isText && !( searchCriteriaExpressionNode.VariableValueNode != null && searchCriteriaExpressionNode.VariableValueNode.IsLiteral ) )
						{
							// The whole condition becomes one string literal, for example
							// "Customer.Name = 'Order.Name'".
							writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "\"{0} {1} '{2}'\"", variable, booleanOperator, variableValue );
						}
						else
						{
							writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "\"{0} {1} {2}\"", variable, booleanOperator, variableValue );
						}
					}

					isFirst = true;
				}
			}

			return writer.ToString();
		}
		#endregion

		#region method GenerateSource

		/// <summary>
		/// Sets ClassName from the variable being assigned, in Pascal case, and builds the Create
		/// method text before writing the query. For ClassName "Orders" and parameters {1: x, 2:
		/// y}, the result starts "( from localOrders in CreateOrders( x, y )" and continues with
		/// "select localOrders )".
		/// </summary>
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			var newSourceCodeContext = sourceCodeContext.CreateCopy();
			var writer = new StringWriter();
			ClassName = sourceCodeContext.NameOfVariableBeingAssignedValue.ToPascalCase();
			// Must run before the argument list is built, because generating the method fills
			// QueryParameters.
			CreateMethodText = WriteCreateMethod( sourceCodeContext );

			string htmlMethodAssignment = string.Format( "Create{0}(", ClassName );

			int count = 1;

			// Arguments are the stored value expressions in dictionary order, with a comma after
			// each one except the last.
			foreach ( var kvp in JoinDataLookupMethodCallNode.QueryParameters )
			{
				htmlMethodAssignment = string.Format( "{0} {1}", htmlMethodAssignment, kvp.Value );

				if ( count < JoinDataLookupMethodCallNode.QueryParameters.Count )
				{
					htmlMethodAssignment = string.Format( "{0},", htmlMethodAssignment );
				}

				count++;
			}

			htmlMethodAssignment = string.Format( "{0} )", htmlMethodAssignment );

			writer.WriteLine( "( from local{0} in {1}", ClassName, htmlMethodAssignment );
			writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "select local{0} )", ClassName );

			if ( OrderByNode != null && OrderByNode.SortAssignmentsNode != null )
			{
				// Sort columns are rewritten in place to refer to the range variable, so "Name"
				// becomes "localOrders.Name" on the node itself.
				foreach ( var sortAssignmentNode in OrderByNode.SortAssignmentsNode.SortAssignmentNodes )
				{
					sortAssignmentNode.SortColumnName = string.Format( "local{0}.{1}", ClassName, sortAssignmentNode.SortColumnName );
				}

				writer.Write( OrderByNode.GenerateSource( newSourceCodeContext ) );
			}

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

			// Clears the shared parameters and sets Count back to 1, so the next lookup numbers
			// its parameters from parameter1.
			Flush();

			// Registers this node, which now holds CreateMethodText, on ProcessDeclarationNode's
			// static list.
			ProcessDeclarationNode.JoinDataLookupMethodCallNodes.Add( this );

			return writer.ToString();
		}
		#endregion

		#region method WriteCreateMethod

		/// <summary>
		/// Builds "private IQueryable&lt;ClassName&gt; CreateClassName( object parameter1, ... ) {
		/// return ClassName.ExecuteComplexQuery( new ComplexQuery { ... } ); }". The query body
		/// goes to its own writer first, because generating its conditions and joins fills
		/// QueryParameters, whose keys then form the signature.
		/// </summary>
		private string WriteCreateMethod( SourceCodeContext sourceCodeContext )
		{
			var writer = new StringWriter();
			var newSourceCodeContext = sourceCodeContext.CreateCopy();

			// Indentation restarts at two tabs, whatever the caller's depth.
			newSourceCodeContext.ResetTab();
			newSourceCodeContext.IncreaseTab();
			newSourceCodeContext.IncreaseTab();

			writer.WriteLine( "new ComplexQuery {" );
			newSourceCodeContext.IncreaseTab();

			writer.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Detail = new ComplexQueryDetail {" );

			newSourceCodeContext.IncreaseTab();
			// The first criterion's value names the data group, so the criteria list must hold at
			// least one entry.
			writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + 
				"DataGroup = {0}", SearchCriteriaExpressionsNode.SearchCriteriaExpressionNodes[0].VariableValueNode.GenerateSource( newSourceCodeContext ) );

			// Further criteria become join where conditions;
			// GenerateJoinSearchCriteriaExpressionNodes drops the criterion named DataGroup.
			if ( SearchCriteriaExpressionsNode.SearchCriteriaExpressionNodes.Count > 1 )
			{
				writer.WriteLine( "," );
				writer.Write( WriteJoinWhereConditions( newSourceCodeContext ) );
			}
			else
			{
				writer.WriteLine();
			}

			newSourceCodeContext.DecreaseTab();

			writer.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}," );

			writer.Write( JoinQueriesNode.GenerateSource( newSourceCodeContext ) );

			writer.Write( ColumnsLookupMethodCallNode.GenerateSource( newSourceCodeContext ) );

			newSourceCodeContext.DecreaseTab();

			writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

			var methodWithSignatureWriter = new StringWriter();

			// The signature sits one tab outside the query initializer, and the return statement
			// sits one tab inside the signature.
			newSourceCodeContext.DecreaseTab();
			methodWithSignatureWriter.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "private IQueryable<{0}> Create{0}( ", ClassName );

			int count = 1;

			foreach ( var kvp in JoinDataLookupMethodCallNode.QueryParameters )
			{
				methodWithSignatureWriter.Write( "object parameter{0}", kvp.Key );

				if ( count < JoinDataLookupMethodCallNode.QueryParameters.Count )
				{
					methodWithSignatureWriter.Write( ", " );
				}

				count++;
			}

			methodWithSignatureWriter.WriteLine( " ) {" );
			newSourceCodeContext.IncreaseTab();
			// The body writer is passed as a format argument, so its whole text becomes the
			// ExecuteComplexQuery argument.
			methodWithSignatureWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}.ExecuteComplexQuery( {1} );", ClassName, writer );
			newSourceCodeContext.DecreaseTab();
			methodWithSignatureWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

			return methodWithSignatureWriter.ToString();
		}
		#endregion

		#region method WriteJoinWhereConditions

		/// <summary>
		/// Raises the given context's tab level and restores it before returning. It passes no data
		/// group, so columns get no prefix.
		/// </summary>
		private string WriteJoinWhereConditions( SourceCodeContext sourceCodeContext )
		{
			var writer = new StringWriter();

			writer.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "JoinWhereConditions = {" );
			sourceCodeContext.IncreaseTab();
			writer.WriteLine( GenerateJoinSearchCriteriaExpressionNodes( sourceCodeContext, SearchCriteriaExpressionsNode.SearchCriteriaExpressionNodes, string.Empty ) );
			sourceCodeContext.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

			return writer.ToString();
		}
		#endregion

		#region method Flush

		private void Flush()
		{
			QueryParameters = new Dictionary<int, string>();
			Count = 1;
		}
		#endregion
	}
}
