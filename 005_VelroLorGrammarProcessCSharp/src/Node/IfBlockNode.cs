/*
 * Generates an if statement whose condition and body come from child nodes on a copied context,
 * followed by optional else-if and else parts.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using Irony.Interpreter.Ast;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class IfBlockNode : Process.Node.IfBlockNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var cSharpStringWriter = new System.IO.StringWriter();
            var childSourceCodeContext = sourceCodeContext.CreateCopy();
            // The condition text has the process name replacements applied after it is generated,
            // so names inside it are rewritten the same way as in other statements.
            var ifTest = string.Format("if( {0} ){{", BooleanValueNode.GenerateSource(childSourceCodeContext));
            ifTest = SyntaxReplacer.PerformProcessNameReplacement(ifTest, childSourceCodeContext.ProcessNameReplacementList);
            cSharpStringWriter.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "{0}", ifTest);
            childSourceCodeContext.IncreaseTab();
            cSharpStringWriter.Write(BlockBodyNode.GenerateSource(childSourceCodeContext));
            childSourceCodeContext.DecreaseTab();
            ifTest = "}";
            cSharpStringWriter.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "{0}", ifTest);
            // Else-if and else parts are emitted only when their nodes have children. Each is
            // given the same context as the if, so it sits at the same indentation.
            if (ElseIfBlocksNode.ChildNodes.Count > 0)
            {
                cSharpStringWriter.Write(ElseIfBlocksNode.GenerateSource(childSourceCodeContext));
            }
            if (ElseBlockNode.ChildNodes.Count > 0)
            {
                // The else part uses WriteLine, so an extra line break follows its text, unlike
                // the else-if part.
                cSharpStringWriter.WriteLine(ElseBlockNode.GenerateSource(childSourceCodeContext));
            }

            return cSharpStringWriter.ToString();
        }
    }
}
