/*
 * Produces the chain of order-by calls for a dynamic query, or an empty string when no sort
 * assignments were parsed.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class DynamicOrderByNode : Process.Node.DynamicOrderByNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            if ( DynamicSortAssignmentsNode == null ) return System.String.Empty;
            return DynamicSortAssignmentsNode.GenerateSource( sourceCodeContext );
        }
    }
}
