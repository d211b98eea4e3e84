/*
 * Emits an else block with its body indented one step deeper than the braces.
 */
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ElseBlockNode : Process.Node.ElseBlockNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            System.IO.StringWriter elseBlockWriter = new System.IO.StringWriter();
            // The tab changes below are made on a copy, so the caller's indentation stays the
            // same.
            SourceCodeContext scc = sourceCodeContext.CreateCopy();

            string e = "else{";

            elseBlockWriter.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "{0}", e );

            // The tab is raised only while the body is generated, and lowered again before the
            // closing brace.
            scc.IncreaseTab();
            elseBlockWriter.Write( BlockBodyNode.GenerateSource( scc ) );
            scc.DecreaseTab();

            e = "}";
            // The closing brace has no trailing newline, unlike the closing brace of the else-if
            // block.
            elseBlockWriter.Write( "".PadLeft( scc.CurrentIndentationAmount ) + "{0}", e );

            return elseBlockWriter.ToString();
        }
    }
}
