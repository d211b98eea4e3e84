/*
 * Writes a single-line call, variable.method( "expression" ), with the expression name placed
 * inside double quotes and nothing escaped.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using System.IO;

    public class TestMethodCallNode : Process.Node.TestMethodCallNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();

            stringWriter.Write("{0}.{1}( \"{2}\" )", TestVariableName, TestMethod, ExpressionName);

            return stringWriter.ToString();
        }
    }
}
