/*
 * Writes each initializer value on its own indented line, with a comma after every value except
 * the last.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.View.Node;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class NewListInstancesNode : VelroLor.Grammar.View.Node.NewListInstancesNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var sb = new StringWriter();

            // Last() throws on an empty sequence; NewListInstanceNode calls this only after Any()
            // returns true.
            var lastValue = InitializerValueNodes.Last();

            foreach(var node in InitializerValueNodes)
            {
                // Each node is compared to the last one with Equals, and only a match is left
                // without a comma.
                var comma = node.Equals(lastValue) ? "" : ",";

                sb.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                             node.GenerateSource(sourceCodeContext) + comma);
            }

            return sb.ToString();
        }
    }
}
