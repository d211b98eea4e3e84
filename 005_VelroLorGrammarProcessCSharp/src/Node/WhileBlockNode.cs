/*
 * Emits a while loop whose body is indented one step further than its header, with the closing
 * brace back at the header's level.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class WhileBlockNode : Process.Node.WhileBlockNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            var stringWriter = new StringWriter();
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            // The condition is generated with the caller's context. The doubled brace produces the
            // literal "{" that opens the loop.
            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "while ({0}) {{", BooleanValueNode.GenerateSource( sourceCodeContext ) );
            newSourceCodeContext.IncreaseTab();

            stringWriter.Write( BlockBodyNode.GenerateSource( newSourceCodeContext ) );

            newSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

            return stringWriter.ToString();
        }
    }
}
