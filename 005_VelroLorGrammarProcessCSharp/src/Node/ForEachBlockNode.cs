/*
 * Generates a foreach loop over a list together with a 1-based index counter. The counter is
 * declared or reset before the loop and incremented at the end of each pass. Placeholders anywhere
 * in the output are then replaced with the counter and list names. A name set on the context
 * records which counter names have already been declared, so a later loop with the same item name
 * reuses the variable instead of redeclaring it.
 */
using VelroLor.Grammar.Common;
using System.Linq;
using VelroLor.Grammar.Common.Extensions;
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ForEachBlockNode : Process.Node.ForEachBlockNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var cSharpStringWriter = new System.IO.StringWriter();
            var childSourceCodeContext = sourceCodeContext.CreateCopy();
            // The counter is named after the loop item; for an item named order it becomes
            // orderLoopIndex.
            var indexVariableName = string.Format("{0}LoopIndex", ItemQualifiedNameNode.FullyQualifiedName);

            // Uses the original context rather than the copy, so the declared-name record persists
            // for the caller.
            WriteLoopVariableInitialization(sourceCodeContext, cSharpStringWriter, indexVariableName);

            // ToList() iterates over a new list, so changes to the source list inside the body do
            // not affect this loop.
            string foreachLine = string.Format("foreach( var {0} in {1}.ToList() ){{", ItemQualifiedNameNode.FullyQualifiedName, ListQualifiedNameNode.FullyQualifiedName);
            foreachLine = SyntaxReplacer.PerformProcessNameReplacement(foreachLine, childSourceCodeContext.ProcessNameReplacementList);
            cSharpStringWriter.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "{0}", foreachLine);
            childSourceCodeContext.IncreaseTab();
            cSharpStringWriter.WriteLine(BlockBodyNode.GenerateSource(childSourceCodeContext));
            // The increment is placed after the body, so the counter equals the current item's
            // 1-based position while the body runs.
            cSharpStringWriter.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "{0}++;", indexVariableName);
            foreachLine = "}";
            childSourceCodeContext.DecreaseTab();
            cSharpStringWriter.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "{0}", foreachLine);

            // Replacement covers the whole output, including body text. $$ListCount$$ becomes the
            // list's qualified name.
            return cSharpStringWriter.ToString()
                .Replace("$$LoopIndex$$", indexVariableName)
                .Replace("$$ListCount$$", ListQualifiedNameNode.FullyQualifiedName);
        }

        private static void WriteLoopVariableInitialization(SourceCodeContext sourceCodeContext, StringWriter stringWriter, string loopIndexVariableName)
        {
            stringWriter.Write("".PadLeft(sourceCodeContext.CurrentIndentationAmount));
            // The keyword var is written only the first time a name is seen in the set. Later
            // loops with the same name emit a plain reassignment to 1.
            if (!sourceCodeContext.LoopVariableNameSet.Contains(loopIndexVariableName))
            {
                stringWriter.Write("var ");

                sourceCodeContext.LoopVariableNameSet.Add(loopIndexVariableName);
            }
            stringWriter.WriteLine("{0} = 1;", loopIndexVariableName);
        }
    }
}
