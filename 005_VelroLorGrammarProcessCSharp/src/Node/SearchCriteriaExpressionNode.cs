/*
 * Renders one search criterion as an indented line of C#. The line is either a method-call
 * condition or a simple variable, operator and value expression.
 */
using System.IO;
using System.Runtime.InteropServices;
using VelroLor.Grammar.Common;

namespace VelroLor.Grammar.Process.CSharp.Node {

  public class SearchCriteriaExpressionNode : VelroLor.Grammar.Process.Node.SearchCriteriaExpressionNode {

    public override string GenerateSource( SourceCodeContext sourceCodeContext ) {

      string output;

      if ( BooleanMethodCallNode == null ) {

        if ( BooleanOperator == "In" ) {
          output = GenerateSimpleCase( sourceCodeContext );
        }
        else {
          output = GenerateSimpleCase( sourceCodeContext );
        }

      }
      else {
        output = BooleanMethodCallNode.GenerateSource( sourceCodeContext );
      }

      // Reads VariableAssignment from the context, which must therefore be set. A comma follows
      // unless this is the last assignment.
      if ( !sourceCodeContext.VariableAssignment.IsLastAssignment ) {
        output = string.Format( "{0},", output );
      }

      var sourceWriter = new System.IO.StringWriter();

      sourceWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}", output );

      return sourceWriter.ToString();

    }

    private string GenerateSimpleCase( SourceCodeContext sourceCodeContext ) {

      // The operator keyword is mapped to its C# form first. Nullable-indicator replacement and
      // then process-name replacement run over the whole assembled expression.
      var booleanOperator = SyntaxReplacer.PerformBooleanOperatorReplacement( BooleanOperator );

      var source = string.Format( "{0} {1} {2}", VariableNameNode.GenerateSource( sourceCodeContext ), booleanOperator, VariableValueNode );

      source = SyntaxReplacer.PerformNullableIndicatorReplacements( source );

      source = SyntaxReplacer.PerformProcessNameReplacement( source, sourceCodeContext.ProcessNameReplacementList );

      return source;

    }
  }

}
