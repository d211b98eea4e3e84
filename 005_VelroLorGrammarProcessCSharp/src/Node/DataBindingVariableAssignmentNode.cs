/*
 * Renders one data binding variable as a LINQ "from" source or as a bare identifier.
 */
using System.Linq;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class DataBindingVariableAssignmentNode : Process.Node.DataBindingVariableAssignmentNode
	{
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			// A data lookup binds "currentX in <lookup query>", where X is the DataGroup
			// criterion's value without quotes. Single throws unless exactly one criterion is
			// named DataGroup.
			if ( DataLookupMethodCallNode != null )
			{
				var dataLookupParameterValueNode = DataLookupMethodCallNode.
					SearchCriteriaExpressionsNode.
					SearchCriteriaExpressionNodes.
					Single( expressionNode => expressionNode.VariableNameNode.Name == "DataGroup" );

				var dataGroupName = dataLookupParameterValueNode.VariableValueNode.GenerateSource( sourceCodeContext ).RemoveQuotes();

				return $"current{dataGroupName} in {DataLookupMethodCallNode.GenerateSource( sourceCodeContext )}";
			}

			// A source variable binds "currentX in X" over itself; other variables render as the
			// bare identifier, which is used as a type name in "select new".
			if ( IsSourceVariableAssignment )
				return $"current{Identifier} in {Identifier}";

			return Identifier;
		}
	}
}
