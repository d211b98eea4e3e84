/*
 * Writes a "NotExistQueries = {" block whose entries are the generated lookup calls, separated by
 * a comma and a line end. The closing brace is written without a line end, leaving whatever
 * follows to the caller.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class NotExistQueriesNode : Process.Node.NotExistQueriesNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var source = new StringWriter();
            var notExistQueriesSourceCodeContext = sourceCodeContext.CreateCopy();

            source.WriteLine("".PadLeft(notExistQueriesSourceCodeContext.CurrentIndentationAmount) + "NotExistQueries = {");

            // Despite its name, this flag becomes true after the first entry, so a comma is
            // written before every entry except the first and no trailing comma appears.
            bool isFirst = false;
            foreach (Process.Node.NotExistQueryLookupMethodCallNode notExistQueryLookupMethodCallNode in this.NotExistQueryLookupMethodCallNodes)
            {
                if (isFirst)
                {
                    source.WriteLine(",");
                }
                else
                {
                    isFirst = true;
                }

                source.Write(notExistQueryLookupMethodCallNode.GenerateSource(notExistQueriesSourceCodeContext));
            }

            source.WriteLine();
            source.Write("".PadLeft(notExistQueriesSourceCodeContext.CurrentIndentationAmount) + "}");

            return source.ToString();
        }
    }
}
