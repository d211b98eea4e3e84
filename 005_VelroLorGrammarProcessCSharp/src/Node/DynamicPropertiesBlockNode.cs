/*
 * Produces the property assignments of a dynamic create, or an empty string when none were parsed.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class DynamicPropertiesBlockNode : Process.Node.DynamicPropertiesBlockNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            if ( DynamicPropertiesNode == null ) return System.String.Empty;
            return DynamicPropertiesNode.GenerateSource( sourceCodeContext );
        }
    }
}
