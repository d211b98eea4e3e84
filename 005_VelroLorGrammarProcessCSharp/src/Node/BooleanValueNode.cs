/*
 * Renders a single boolean value from the first set child, checked in this order: boolean
 * expression, test method call, boolean method call, then qualified name. The source and
 * string-value forms pass their text through SyntaxReplacer.PerformProcessNameReplacement using
 * the context's ProcessNameReplacementList; the IL form does not. If no child is set, each form
 * starts from empty text.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class BooleanValueNode : global::VelroLor.Grammar.Process.Node.BooleanValueNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var Source = new StringWriter();
            if (BooleanExpressionNode != null)
            {
                Source.Write(BooleanExpressionNode.GenerateSource(sourceCodeContext));
            }
            else if (TestMethodCallNode != null)
            {
                Source.Write(TestMethodCallNode.GenerateSource(sourceCodeContext));
            }
            else if (BooleanMethodCallNode != null)
            {
                Source.Write(BooleanMethodCallNode.GenerateSource(sourceCodeContext));
            }
            else if (QualifiedNameNode != null)
            {
                Source.Write(QualifiedNameNode.FullyQualifiedName);
            }
            // Replacement runs on the finished text, so it applies to whichever child produced it,
            // including a bare qualified name.
            return SyntaxReplacer.PerformProcessNameReplacement(Source.ToString(), sourceCodeContext.ProcessNameReplacementList);
        }

        /// <summary>
        /// A test call renders as its own IL text, the same text its string value quotes.
        /// </summary>
        public override string RetreiveIl(SourceCodeContext sourceCodeContext)
        {
            var Source = new StringWriter();
            if (BooleanExpressionNode != null)
            {
                Source.Write(BooleanExpressionNode.RetreiveIl(sourceCodeContext));
            }
            else if (TestMethodCallNode != null)
            {
                // The test call is assembled from its variable, method and expression names rather
                // than from the child's own generator.
                Source.Write("{0}.{1}( {2} )", TestMethodCallNode.TestVariableName, TestMethodCallNode.TestMethod, TestMethodCallNode.ExpressionName);
            }
            else if (BooleanMethodCallNode != null)
            {
                Source.Write(BooleanMethodCallNode.RetreiveIl(sourceCodeContext));
            }
            else if (QualifiedNameNode != null)
            {
                Source.Write(QualifiedNameNode.FullyQualifiedName);
            }
            return Source.ToString();
        }

        /// <summary>
        /// Follows the same child order as GenerateSource, so both forms describe the same child.
        /// </summary>
        public override string GenerateSourceStringValue(SourceCodeContext sourceCodeContext)
        {
            var Source = new StringWriter();
            if (BooleanExpressionNode != null)
            {
                Source.Write(BooleanExpressionNode.GenerateSourceStringValue(sourceCodeContext));
            }
            else if (TestMethodCallNode != null)
            {
                // A test call has no operand values, so its string value is its own IL text.
                Source.Write("\"{0}.{1}( {2} )\"", TestMethodCallNode.TestVariableName, TestMethodCallNode.TestMethod, TestMethodCallNode.ExpressionName);
            }
            else if (BooleanMethodCallNode != null)
            {
                Source.Write(BooleanMethodCallNode.GenerateSourceStringValue(sourceCodeContext));
            }
            else if (QualifiedNameNode != null)
            {
                // A bare qualified name is written as it stands and is not wrapped in a
                // string.Format call like the other string values.
                Source.Write(QualifiedNameNode.FullyQualifiedName);
            }
            return SyntaxReplacer.PerformProcessNameReplacement(Source.ToString(), sourceCodeContext.ProcessNameReplacementList);
        }
    }
}
