/*
 * Emits one LINQ-style OrderBy call that formats the sort column and sort direction into a single
 * string at run time.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class DynamicSortAssignmentNode : Process.Node.DynamicSortAssignmentNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // The doubled braces survive as {0} and {1}. A column "col" and a direction "dir" give
            // ".OrderBy( string.Format( "{0} {1}", col, dir ) )".
            return string.Format( ".OrderBy( string.Format( \"{{0}} {{1}}\", {0}, {1} ) )", SortColumnQualifiedNameNode.FullyQualifiedName, SortDirectionQualifiedNameNode.FullyQualifiedName );
        }
    }
}
