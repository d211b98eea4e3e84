/*
 * Concatenates the OrderBy calls of every sort assignment in parse order, so several sorts come
 * out as one chained suffix.
 */
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class DynamicSortAssignmentsNode : Process.Node.DynamicSortAssignmentsNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            System.IO.StringWriter sourceWriter = new System.IO.StringWriter();

            // There is no separator, because each item already begins with ".OrderBy".
            foreach ( var node in DynamicSortAssignmentNodes )
            {
                sourceWriter.Write( node.GenerateSource( sourceCodeContext ) );
            }

            return sourceWriter.ToString();
        }
    }
}
