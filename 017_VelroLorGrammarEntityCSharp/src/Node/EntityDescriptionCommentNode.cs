/*
 * Renders Description as a five-line XML summary doc comment, indented by CurrentIndentationAmount
 * spaces. A null Description yields an empty string.
 */
using System.IO;

namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class EntityDescriptionCommentNode : VelroLor.Grammar.Entity.Node.EntityDescriptionCommentNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var result = new StringWriter();
	    
            // Only null skips the block; an empty Description still produces all five lines.
            if( Description != null )
            {
                result.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <Summary>" );
                result.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
                result.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0}", Description );
                result.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
                result.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </Summary>" );
            }

            return result.ToString();
        }
    }
}
