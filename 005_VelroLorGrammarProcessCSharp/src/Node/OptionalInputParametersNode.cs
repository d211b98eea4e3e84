/*
 * Renders the optional input parameters as a parenthesized, comma-separated argument list, such as
 * "( a, b )". It returns an empty string when the parameter list is null, and "(  )" when the list
 * is empty.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class OptionalInputParametersNode : Process.Node.OptionalInputParametersNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            string inputText = string.Empty;
            if ( this.SimpleParameterValueNodes != null )
            {
                var source = new StringWriter();
                foreach ( Process.Node.SimpleParameterValueNode simpleParameterValueNode in this.SimpleParameterValueNodes )
                {
                    // The comma depends on what has been written so far, so a parameter that
                    // generates empty text as the first item causes the next one to get no comma
                    // before it.
                    if ( source.ToString().IsNotEmpty() )
                    {
                        source.Write( ", " );
                    }

                    source.Write( simpleParameterValueNode.GenerateSource( sourceCodeContext ) );
                }

                inputText = string.Format( "( {0} )", source );
            }

            return inputText;
        }
    }
}
