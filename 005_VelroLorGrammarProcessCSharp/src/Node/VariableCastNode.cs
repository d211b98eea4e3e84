/*
 * Produces the cast prefix placed before an assignment's value, or an empty string when the node
 * has no qualified name.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class VariableCastNode : Process.Node.VariableCastNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            StringWriter stringWriter = new StringWriter();

            if ( QualifiedNameNode != null )
            {
                if ( IsList == true )
                {
                    // For "Customer" this writes "( List<Customer> ) " when IsList is set, and "(
                    // Customer ) " otherwise. The trailing space separates the cast from the
                    // value.
                    stringWriter.Write( "( List<{0}> ) ", QualifiedNameNode.FullyQualifiedName );
                }
                else
                {
                    stringWriter.Write( "( {0} ) ", QualifiedNameNode.FullyQualifiedName );
                }
            }

            return stringWriter.ToString();
        }
    }
}
