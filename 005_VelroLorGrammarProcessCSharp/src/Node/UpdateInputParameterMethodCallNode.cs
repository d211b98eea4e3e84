/*
 * Writes one statement, indented to the context's current amount and ending with a newline, that
 * calls UpdateInputParameter on the event's fully qualified name. The two arguments are the
 * generated parameter name and the generated parameter value.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using System.IO;
    using VelroLor.Grammar.Common.CodeContext;
    using Node;

    public class UpdateInputParameterMethodCallNode : Process.Node.UpdateInputParameterMethodCallNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();
            var stringWriter = new StringWriter();

            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "{0}.UpdateInputParameter( {1}, {2} );", EventQualifiedNameNode.FullyQualifiedName, ParameterNameSimpleParameterValueNode.GenerateSource(sourceCodeContext), ParameterValueSimpleParameterValueNode.GenerateSource(sourceCodeContext));

            return stringWriter.ToString();
        }
    }
}
