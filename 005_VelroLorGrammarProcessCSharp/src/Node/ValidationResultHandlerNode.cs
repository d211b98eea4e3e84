/*
 * Returns the handler body's generated source, or an empty string when the handler has no body.
 */
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ValidationResultHandlerNode : Process.Node.ValidationResultHandlerNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            if ( ValidationResultHandlerBlockBodyNode != null )
            {
                return ValidationResultHandlerBlockBodyNode.GenerateSource( sourceCodeContext );
            }

            return string.Empty;
        }
    }
}
