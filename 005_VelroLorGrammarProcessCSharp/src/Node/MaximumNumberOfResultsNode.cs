/*
 * Turns an optional result limit into a ".Take( n )" suffix for a query expression. It returns an
 * empty string when no limit value is present, leaving the query unlimited.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class MaximumNumberOfResultsNode : Process.Node.MaximumNumberOfResultsNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var source = new StringWriter();
            if (this.SimpleParameterValueNode != null)
            {
                source.Write(".Take( {0} )", this.SimpleParameterValueNode.GenerateSource(sourceCodeContext));
            }

            return source.ToString();
        }
    }
}
