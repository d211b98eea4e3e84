/*
 * Writes an ExistQueries object-initializer block that holds the generated text of each lookup
 * node, separated by commas. Both braces sit at the current indentation. Every lookup receives the
 * same copied context, and the closing brace ends without a line break.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Process.Node;
using Irony.Interpreter.Ast;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ExistQueriesNode : Process.Node.ExistQueriesNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var cSharpStringWriter = new System.IO.StringWriter();
            var childSourceCodeContext = sourceCodeContext.CreateCopy();
            cSharpStringWriter.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "ExistQueries = {");
            // Despite its name, first becomes true after the first item has been written, and from
            // then on it means a comma is due. Items A, B, C therefore produce A, line break, B,
            // line break, C, with no trailing comma.
            var first = false;
            foreach (Process.Node.ExistQueryLookupMethodCallNode existQueryLookupMethodCallNode in ExistQueryLookupMethodCallNodes)
            {
                if (first)
                {
                    cSharpStringWriter.WriteLine(",");
                }
                else
                {
                    first = true;
                }
                cSharpStringWriter.Write(existQueryLookupMethodCallNode.GenerateSource(childSourceCodeContext));
            }
            // Ends the last item's line. With no lookup nodes, the block is just the opening line,
            // an empty line and the closing brace.
            cSharpStringWriter.WriteLine();
            cSharpStringWriter.Write("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "}");

            return cSharpStringWriter.ToString();
        }
    }
}
