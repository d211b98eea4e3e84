/*
 * Produces three textual forms of a nullable comparison. GenerateSource writes a C# condition that
 * passes when the second operand is null and otherwise applies the comparison operator. RetreiveIl
 * and GenerateSourceStringValue instead write a call
 * "NullableCompareType.NullableCompareOperationIl( first, second )". The first returns that call
 * as plain text, and the second wraps it in a string.Format so the call text is assembled when the
 * generated code runs.
 */
using System;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class NullableCompareMethodCallNode : Process.Node.NullableCompareMethodCallNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            var itemText = string.Empty;
            if ( this.ItemName.IsNotEmpty() )
            {
                itemText = this.ItemName + ".";
            }

            var firstParameter = this.FirstParameterString.GenerateSource( sourceCodeContext );
            // Outside complex properties a trailing ".Id" is folded into the name. String.Replace
            // changes every ".Id" occurrence, so "Customer.Id" becomes "CustomerId".
            if ( !SearchCriteriaExpressionsNode.IsComplexProperty( firstParameter ) )
            {
                if ( firstParameter.EndsWith( ".Id" ) )
                {
                    firstParameter = firstParameter.Replace( ".Id", "Id" );
                }
            }

            // Only this stripped copy is used for the null checks. The compared value at the end
            // is generated again and keeps its ".Id".
            var secondParameter = this.SecondParameterString.GenerateSource( sourceCodeContext );
            if ( secondParameter.EndsWith( ".Id" ) )
            {
                secondParameter = secondParameter.Replace( ".Id", string.Empty );
            }

            // With item "item", first "Customer.Id", second "criteria.Customer.Id" and operator
            // "==", this yields "( criteria.Customer == null || ( criteria.Customer != null &&
            // item.CustomerId == criteria.Customer.Id ) )".
            return string.Format( "( {0} == null || ( {0} != null && {1}{2} {3} {4} ) )",
                                  secondParameter,
                                  itemText,
                                  firstParameter,
                                  this.NullableCompareOperation,
                                  this.SecondParameterString.GenerateSource( sourceCodeContext ) );
        }

        public override string RetreiveIl( SourceCodeContext sourceCodeContext )
        {
            // A literal second operand has its double quotes backslash-escaped so the call text
            // can be placed inside a string literal.
            if ( this.SecondParameterString.IsLiteral )
            {
                return string.Format( "{0}.{1}( {2}, {3} )",
                                      this.NullableCompareType,
                                      this.NullableCompareOperationIl,
                                      this.FirstParameterString.GenerateSource( sourceCodeContext ),
                                      this.SecondParameterString.GenerateSource( sourceCodeContext ).Replace("\"", "\\\""));
            }

            return string.Format( "{0}.{1}( {2}, {3} )",
                                  this.NullableCompareType,
                                  this.NullableCompareOperationIl,
                                  this.FirstParameterString.GenerateSource( sourceCodeContext ),
                                  this.SecondParameterString.GenerateSource( sourceCodeContext ) );
        }

        public override string GenerateSourceStringValue( SourceCodeContext sourceCodeContext )
        {
            // The doubled braces leave "{0}" and "{1}" in the emitted format string, which the
            // generated string.Format fills with the two operand expressions.
            return string.Format( "string.Format( \"{0}.{1}( {{0}}, {{1}} )\", {2}, {3} )",
                this.NullableCompareType,
                this.NullableCompareOperationIl,
                this.FirstParameterString.GenerateSource( sourceCodeContext ),
                this.SecondParameterString.GenerateSource( sourceCodeContext ) );
        }
    }
}
