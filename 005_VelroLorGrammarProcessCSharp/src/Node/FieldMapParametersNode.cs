/*
 * Joins the text of each field map parameter with commas. It then lowers the context's tab level
 * and closes the expression with "} ).ToList()".
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class FieldMapParametersNode : Process.Node.FieldMapParametersNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var cSharpStringWriter = new System.IO.StringWriter();
            int index = 0;
            foreach (Process.Node.FieldMapParameterNode param in FieldMapParameterNodes)
            {
                cSharpStringWriter.Write(param.GenerateSource(sourceCodeContext));

                // A comma follows every item except the last; with three items, only indices 0 and
                // 1 get one.
                if (index < FieldMapParameterNodes.Count - 1)
                {
                    cSharpStringWriter.WriteLine(",");
                }
                index++;
            }

            // This acts on the passed context, so it stays one tab shallower after return. The
            // closing text is written at that lowered level.
            sourceCodeContext.DecreaseTab();
            cSharpStringWriter.Write("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "} ).ToList()");

            return cSharpStringWriter.ToString();
        }
    }
}
