/*
 * Emits a call expression as text: an entity named Customer with PropetyName Email gives
 * Customer.GetPropertyChanges( "Email" ), with the property name placed in quotes.
 */
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class PropertyChangesMethodCallNode : VelroLor.Grammar.Process.Node.PropertyChangesMethodCallNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            return string.Format( "{0}.GetPropertyChanges( \"{1}\" )", this.EntityName.Name, this.PropetyName );
        }
    }
}
