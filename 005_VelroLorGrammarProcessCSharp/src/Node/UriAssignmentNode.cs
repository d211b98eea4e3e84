/*
 * Writes a query assignment as the variable name, an equals sign and the generated query
 * parameter, with no encoding or spacing. For example, a and v give a=v.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using System.IO;

    public class UriAssignmentNode : Process.Node.UriAssignmentNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.Write(VariableName);
            stringWriter.Write("=");
            stringWriter.Write(QueryParameterNode.GenerateSource(innerSourceCodeContext));

            return stringWriter.ToString();
        }
    }
}
