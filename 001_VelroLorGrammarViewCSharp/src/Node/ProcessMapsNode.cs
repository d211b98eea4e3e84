/*
 * Concatenates the rendered source of each child process map node in list order. An empty list
 * yields an empty string.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class ProcessMapsNode : VelroLor.Grammar.View.Node.ProcessMapsNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();
            foreach (var processMapNode in this.ProcessMapNodes)
            {
                // Every child gets the same context object, so any indentation it changes carries
                // over to the next child.
                stringWriter.Write(processMapNode.GenerateSource(sourceCodeContext));
            }
            return stringWriter.ToString();
        }
    }
}
