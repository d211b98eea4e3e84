/*
 * Generates no text for paging parameters. GenerateSource always returns an empty string and
 * ignores the context.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class PagingParametersNode : Process.Node.PagingParametersNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var source = new StringWriter();
            return source.ToString();
        }
    }
}
