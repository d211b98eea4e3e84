/*
 * Generates a counted for loop whose body comes from the block body node, indented one tab deeper
 * on a copied context.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ForBlockNode : Process.Node.ForBlockNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var cSharpStringWriter = new System.IO.StringWriter();
            var childSourceCodeContext = sourceCodeContext.CreateCopy();
            // CurrentIteration starts at 1 and runs up to and including the generated count, so a
            // count of 3 gives iterations 1, 2 and 3. The body can refer to CurrentIteration by
            // that fixed name.
            cSharpStringWriter.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "for ( var CurrentIteration = 1; CurrentIteration <= {0}; CurrentIteration++ ) {{", SimpleParameterValueNode.GenerateSource(childSourceCodeContext));
            childSourceCodeContext.IncreaseTab();
            cSharpStringWriter.Write(BlockBodyNode.GenerateSource(childSourceCodeContext));
            childSourceCodeContext.DecreaseTab();
            cSharpStringWriter.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "}");

            return cSharpStringWriter.ToString();
        }
    }
}
