/*
 * Wraps the parameter name in braces, so id becomes {id}. This is the placeholder form used inside
 * the URI template.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using System.IO;

    public class UriParameterNode : Process.Node.UriParameterNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();

            stringWriter.Write("{");
            stringWriter.Write(ParameterName);
            stringWriter.Write("}");

            return stringWriter.ToString();
        }
    }
}
