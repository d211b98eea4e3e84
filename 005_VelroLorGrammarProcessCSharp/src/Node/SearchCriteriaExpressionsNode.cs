/*
 * Builds the where clause of a query from a list of search criteria. The first criterion only
 * supplies the view name: its value is generated, unquoted, parsed as a qualified name, and the
 * Name part is camel-cased. That name prefixes every later condition. Each later criterion becomes
 * one line. The second line starts with where, every line but the last ends with &&, and lines
 * after the second get six extra spaces.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Process.CSharp.Node {
  public class SearchCriteriaExpressionsNode : VelroLor.Grammar.Process.Node.SearchCriteriaExpressionsNode {

    public override string GenerateSource( SourceCodeContext sourceCodeContext ) {

      var count = 1;

      var viewName = string.Empty;

      var sourceWriter = new System.IO.StringWriter();

      foreach ( var searchCriteriaExpressionNode in SearchCriteriaExpressionNodes ) {

        if ( count == 1 ) {

          // For example, a Name part of OrderView gives the prefix orderView.
          viewName = new QualifiedName( searchCriteriaExpressionNode.VariableValueNode.GenerateSource( sourceCodeContext ).RemoveQuotes() ).Name.ToCamelCase();

        }
        else {

          string viewCriteria;

          if ( searchCriteriaExpressionNode.BooleanMethodCallNode == null ) {

            var value = searchCriteriaExpressionNode.VariableValueNode.GenerateSource( sourceCodeContext );

            var variableValue = new QualifiedName( value );

            var booleanOperator = searchCriteriaExpressionNode.BooleanOperator;

            switch ( booleanOperator ) {

              // IsA and IsNotA compare GetTypeName() against the model-specific qualified name.
              // The comparison is made on the view itself, or on one of its members when a
              // variable name is given.
              case "IsA":
              case "IsNotA":

                if ( booleanOperator == "IsA" )
                  if ( searchCriteriaExpressionNode.VariableNameNode != null )
                    viewCriteria = string.Format( "{0}.{1}.GetTypeName() == \"{2}\"", viewName, searchCriteriaExpressionNode.VariableNameNode.FullyQualifiedName, variableValue.ModelSpecificQualifiedName );
                  else
                    viewCriteria = string.Format( "{0}.GetTypeName() == \"{1}\"", viewName, variableValue.ModelSpecificQualifiedName );
                else
                  if ( searchCriteriaExpressionNode.VariableNameNode != null )
                  viewCriteria = string.Format( "{0}.{1}.GetTypeName() != \"{2}\"", viewName, searchCriteriaExpressionNode.VariableNameNode.FullyQualifiedName, variableValue.ModelSpecificQualifiedName );
                else
                  viewCriteria = string.Format( "{0}.GetTypeName() != \"{1}\"", viewName, variableValue.ModelSpecificQualifiedName );

                break;

              // The member is coalesced to string.Empty, so a null value is tested as an empty
              // string instead of causing a null dereference.
              case "NullSafeContains":

                viewCriteria = string.Format( "( {0}.{1} ?? string.Empty ).Contains( {2} )", viewName, searchCriteriaExpressionNode.VariableNameNode.FullyQualifiedName, value );

                break;

              default:

                // If the mapped operator begins with a letter it is emitted as a method call,
                // v.Col.Op( value ); otherwise it is emitted infix, v.Col Op value.
                var operatorSource = SyntaxReplacer.PerformBooleanOperatorReplacement( searchCriteriaExpressionNode.BooleanOperator );

                var columnName = searchCriteriaExpressionNode.VariableNameNode.FullyQualifiedName;

                // For the eventRegistration view's IsComplete column, a YesNoQuestion value has
                // every .Id removed from its text.
                if ( viewName.Contains( "eventRegistration" ) && columnName == "IsComplete" && value.Contains( "YesNoQuestion" ) ) {
                  value = value.Replace( ".Id", string.Empty );
                }

                // A one-dot path ending in .Id is flattened, so Customer.Id becomes CustomerId. A
                // path such as Customer.Address.Id counts as complex and is left unchanged.
                if ( !IsComplexProperty( columnName ) && columnName.EndsWith( ".Id" ) ) {
                  columnName = columnName.Replace( ".Id", "Id" );
                }

                if ( char.IsLetter( operatorSource[0] ) ) {
                  viewCriteria = string.Format( "{0}.{1}.{2}( {3} )", viewName, columnName, operatorSource, value );
                }
                else {
                  viewCriteria = string.Format( "{0}.{1} {2} {3}", viewName, columnName, operatorSource, value );
                }

                break;

            }

          }
          else if ( !searchCriteriaExpressionNode.BooleanMethodCallNode.IsCompareNode ) {
            // Non-compare method-call criteria are appended to the view name, and every .Id in the
            // result becomes Id.
            viewCriteria = string.Format( "{0}.{1}", viewName, searchCriteriaExpressionNode.BooleanMethodCallNode.GenerateSource( sourceCodeContext ) );
            viewCriteria = viewCriteria.Replace( ".Id", "Id" );
          }
          else {
            // Compare nodes build their own text from ItemName. These assignments change the child
            // nodes themselves, so the values remain set after this call.
            if ( searchCriteriaExpressionNode.BooleanOperator == "IsA" && searchCriteriaExpressionNode.BooleanMethodCallNode.CaseInsensitiveCompareNode != null ) {
              searchCriteriaExpressionNode.BooleanMethodCallNode.CaseInsensitiveCompareNode.IsACompare = true;
            }
            searchCriteriaExpressionNode.BooleanMethodCallNode.ItemName = viewName;
            viewCriteria = searchCriteriaExpressionNode.BooleanMethodCallNode.GenerateSource( sourceCodeContext );
          }

          // Example with four criteria: count 2 gives "where a &&", count 3 gives six spaces then
          // "b &&", and count 4 gives six spaces then "c".
          if ( count == 2 ) {
            viewCriteria = string.Format( "where {0}", viewCriteria );
          }

          if ( count != 1 && count != SearchCriteriaExpressionNodes.Count ) {
            viewCriteria = string.Format( "{0} &&", viewCriteria );
          }

          if ( count > 2 ) {
            viewCriteria = "      " + viewCriteria;
          }

          // Every occurrence of the text GetValueOrDefault gains (), turning a bare member name
          // into a call.
          viewCriteria = viewCriteria.Replace( "GetValueOrDefault", "GetValueOrDefault()" );

          sourceWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + viewCriteria );
        }

        count = count + 1;

      }

      sourceWriter.Flush();

      return sourceWriter.ToString();
    }

    /// <summary>
    /// Decides whether a property path is left unflattened. Paths with two or more dots are
    /// complex. One-dot paths are complex unless they end in .Id, .SequenceValue or .RawDecimal.
    /// Undotted names are complex only when they equal EventRegistration. For example, Order.Id
    /// gives false and Order.Total gives true.
    /// </summary>
    internal static bool IsComplexProperty( string fullyQualifiedPropertyName ) {
      if ( fullyQualifiedPropertyName.Contains( "." ) )
        if ( fullyQualifiedPropertyName.Split( '.' ).Length > 2 ) {
          return true;
        }
        else {
          return !fullyQualifiedPropertyName.EndsWith( ".Id" ) && !fullyQualifiedPropertyName.EndsWith( ".SequenceValue" ) &&
                 !fullyQualifiedPropertyName.EndsWith( ".RawDecimal" );
        }
      else if ( fullyQualifiedPropertyName == "EventRegistration" ) {
        return true;
      }
      else {
        return false;
      }

    }

  }

}
