/*
 * Produces the single XML doc comment line for a process: the description text after "/// ", or a
 * fixed default line when the description is empty, with no indentation or line break added.
 */
using VelroLor.Grammar.Process.Node;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ProcessDescriptionCommentNode : VelroLor.Grammar.Process.Node.ProcessDescriptionCommentNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {

            if ( this.Description.IsEmpty() )
            {
                return "/// Entry point for Business Logic Processing";
            }
            else
            {
                return string.Format( "/// {0}", this.Description );
            }
        }
    }
}
