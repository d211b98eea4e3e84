/*
 * Generates the C# for one process line by writing the shape comment's output first and the
 * statement's output after it, with no separator added between them.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ProcessLineNode : VelroLor.Grammar.Process.Node.ProcessLineNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            StringWriter returnValue = new StringWriter();

            // Miscellaneous
            returnValue.Write( base.ShapeCommentNode.GenerateSource( sourceCodeContext ) );
            returnValue.Write( base.ProcessStatementNode.GenerateSource( sourceCodeContext ) );

            return returnValue.ToString();
        }

    }
}
