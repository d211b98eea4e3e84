/*
 * Emits one else-if block with the condition inline and the body indented one step deeper.
 */
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ElseIfBlockNode : Process.Node.ElseIfBlockNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            System.IO.StringWriter elseIfBlockWriter = new System.IO.StringWriter();
            SourceCodeContext scc = sourceCodeContext.CreateCopy();

            // The condition is generated at the outer indentation. Condition "x > 1" gives "else
            // if( x > 1 ){".
            string e = string.Format( "else if( {0} ){{", BooleanValueNode.GenerateSource( scc ) );
            elseIfBlockWriter.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "{0}", e );

            // Raising the tab on the copy affects only the body. The caller's context is
            // unchanged.
            scc.IncreaseTab();
            elseIfBlockWriter.Write( BlockBodyNode.GenerateSource( scc ) );
            scc.DecreaseTab();

            e = "}";
            // The closing brace ends with a newline, so consecutive else-if blocks start on
            // separate lines.
            elseIfBlockWriter.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "{0}", e );

            return elseIfBlockWriter.ToString();
        }
    }
}
