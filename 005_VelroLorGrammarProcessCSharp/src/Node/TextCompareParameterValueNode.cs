/*
 * Chooses the C# text for a compare parameter from the first source that is present. The order is
 * a non-empty literal string, then a qualified name, then a typeof node, then a text method call.
 * If none is set, it returns an empty string.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using Common.Extensions;
    using Node;

    public class TextCompareParameterValueNode : Process.Node.TextCompareParameterValueNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            if (StringValue.IsNotEmpty())
            {
                return StringValue;
            }

            if (QualifiedNameNode != null)
            {
                return QualifiedNameNode.FullyQualifiedName;
            }

            if (TypeOfNode != null)
            {
                return TypeOfNode.GenerateSource(sourceCodeContext);
            }

            if (TextMethodCallNode != null)
            {
                return TextMethodCallNode.GenerateSource(sourceCodeContext);
            }

            return string.Empty;
        }
    }
}
