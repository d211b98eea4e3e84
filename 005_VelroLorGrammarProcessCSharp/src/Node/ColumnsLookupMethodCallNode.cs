/*
 * Wraps the generated column list in a ColumnList = { ... } block, indenting the columns one step
 * deeper than the braces.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ColumnsLookupMethodCallNode : global::VelroLor.Grammar.Process.Node.ColumnsLookupMethodCallNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var ColumnsLookupMethodCallSource = new StringWriter();
            // Indentation changes happen on a copy of the context, so the caller's indentation is
            // unchanged afterwards. The closing brace is written after DecreaseTab so it lines up
            // with the opening line.
            var columnsLookupSourceCodeContext = sourceCodeContext.CreateCopy();
            ColumnsLookupMethodCallSource.WriteLine("".PadLeft(columnsLookupSourceCodeContext.CurrentIndentationAmount) + "ColumnList = {");
            columnsLookupSourceCodeContext.IncreaseTab();
            ColumnsLookupMethodCallSource.Write("{0}",
                ColumnsNode.GenerateSource(columnsLookupSourceCodeContext));
            columnsLookupSourceCodeContext.DecreaseTab();
            ColumnsLookupMethodCallSource.WriteLine("".PadLeft(columnsLookupSourceCodeContext.CurrentIndentationAmount) + "}");

            return ColumnsLookupMethodCallSource.ToString();
        }
    }
}
