/*
 * Emits an "orderby" clause line, at the current indentation, from the generated sort assignments.
 * It returns an empty string when there are no sort assignments.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class OrderByNode : Process.Node.OrderByNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var source = new StringWriter();
            if (this.SortAssignmentsNode != null)
            {
                source.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "orderby {0}",
                                  this.SortAssignmentsNode.GenerateSource( sourceCodeContext ) );
            }

            return source.ToString();
        }
    }
}
