/*
 * Resolves a parameter value to C# text by checking its possible forms in a fixed order.
 */
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ParameterValueNode : Process.Node.ParameterValueNode
    {
        /// <summary>
        /// An empty parameter gives an empty string, and a qualified name gives its fully qualified
        /// name. After that, the first non-null method call node, in the order below, generates the
        /// text. If more than one is set, the earlier one wins and the rest are ignored. When none
        /// apply, the raw StringValue is returned unchanged.
        /// </summary>
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            if (this.IsEmptyParameter)
            {
                return string.Empty;
            }

            if (this.QualifiedNameNode != null)
            {
                return this.QualifiedNameNode.FullyQualifiedName;
            }

            if (this.DateMethodCallNode != null)
            {
                return this.DateMethodCallNode.GenerateSource(sourceCodeContext);
            }

            if (this.DateMathMethodCallNode != null)
            {
                return this.DateMathMethodCallNode.GenerateSource(sourceCodeContext);
            }

            if (this.DecimalMethodCallNode != null)
            {
                return this.DecimalMethodCallNode.GenerateSource(sourceCodeContext);
            }

            if (this.IntegerMethodCallNode != null)
            {
                return this.IntegerMethodCallNode.GenerateSource(sourceCodeContext);
            }

            if (this.ListMethodCallNode != null)
            {
                return this.ListMethodCallNode.GenerateSource(sourceCodeContext);
            }

            if (this.TextMethodCallNode != null)
            {
                return this.TextMethodCallNode.GenerateSource(sourceCodeContext);
            }

            if (this.ConvertMethodCallNode != null)
            {
                return this.ConvertMethodCallNode.GenerateSource( sourceCodeContext );
            }

            if ( this.CalendarMathMethodCallNode != null )
            {
                return this.CalendarMathMethodCallNode.GenerateSource( sourceCodeContext );
            }

            if ( this.RandomMethodCallNode != null )
            {
                return this.RandomMethodCallNode.GenerateSource( sourceCodeContext );
            }
            

            return this.StringValue;
        }
    }
}
