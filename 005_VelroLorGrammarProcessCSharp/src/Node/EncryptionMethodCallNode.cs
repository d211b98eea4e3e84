/*
 * Maps an encryption method name to a call on Encryption with the generated argument.
 */
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class EncryptionMethodCallNode : Process.Node.EncryptionMethodCallNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            System.IO.StringWriter sourceWriter = new System.IO.StringWriter();

            // The argument is generated before the switch runs, so it is evaluated even for an
            // unknown method name.
            string v = ParameterValueNode.GenerateSource( sourceCodeContext );

            // The match is exact and case-sensitive. For example, Method "Decode" with argument
            // "x" gives "Encryption.Decode( x )".
            switch ( Method )
            {
                case "Encode":
                    sourceWriter.Write( "Encryption.Encode( " + v + " )" );
                    break;
                case "Decode":
                    sourceWriter.Write( "Encryption.Decode( " + v + " )" );
                    break;
                case "EncodeIdentity":
                    sourceWriter.Write( "Encryption.EncodeIdentity( " + v + " )" );
                    break;
                case "DecodeIdentity":
                    sourceWriter.Write( "Encryption.DecodeIdentity( " + v + " )" );
                    break;
                // For any other name, the literal text "InvalidMethod" is written in place of a
                // call.
                default:
                    sourceWriter.Write( "InvalidMethod" );
                    break;
            }

            return sourceWriter.ToString();
        }
    }
}
