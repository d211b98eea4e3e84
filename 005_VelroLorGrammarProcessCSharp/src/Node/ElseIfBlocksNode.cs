/*
 * Joins the else-if blocks in parse order, giving each one the caller's context unchanged.
 */
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ElseIfBlocksNode : Process.Node.ElseIfBlocksNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            System.IO.StringWriter sourceWriter = new System.IO.StringWriter();

            foreach ( var node in ElseIfBlockNodeList )
            {
                // No separator is added, because each block already ends its closing brace with a
                // newline.
                sourceWriter.Write( node.GenerateSource( sourceCodeContext ) );
            }

            return sourceWriter.ToString();
        }
    }
}
