/*
 * Builds an expression that creates an entity through the entity factory. The expression takes one
 * of two forms, selected by the DynamicCreateMethod string.
 */
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class DynamicCreateMethodCallNode : Process.Node.DynamicCreateMethodCallNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            System.IO.StringWriter sourceWriter = new System.IO.StringWriter();

            // The match is exact and case-sensitive, and any other value falls through to the Cast
            // form.
            if ( DynamicCreateMethod == "DynamicCreateInstance" )
            {
                // For example, with BaseTypeName "Order" and factory text F, this line becomes "(
                // Order ) F;" followed by a newline. The property assignments come after it.
                sourceWriter.WriteLine( "( {0} ) {1};", BaseTypeName, EntityFactoryMethodCallNode.GenerateSource( sourceCodeContext ) );
                sourceWriter.Write( DynamicPropertiesBlockNode.GenerateSource( sourceCodeContext ) );
            }
            else
            {
                // This writes "F.Cast<Order>()" with no semicolon and no property assignments.
                sourceWriter.Write( "{0}.Cast<{1}>()", EntityFactoryMethodCallNode.GenerateSource( sourceCodeContext ), BaseTypeName );
            }

            return sourceWriter.ToString();
        }
    }
}
