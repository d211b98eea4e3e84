/*
 * Translates a random-value method call into a RandomGenerator call, passing the parameter node's
 * generated source as the only argument. Text maps to GenerateString and Integer maps to
 * GenerateInteger, with an exact, case-sensitive match.
 */
using System;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class RandomMethodCallNode : VelroLor.Grammar.Process.Node.RandomMethodCallNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            switch ( this.MethodName )
            {
                case "Text":
                    return "RandomGenerator.GenerateString( " + this.ParameterValueNode.GenerateSource( sourceCodeContext ) + " )";
                case "Integer":
                    return "RandomGenerator.GenerateInteger( " + this.ParameterValueNode.GenerateSource( sourceCodeContext ) + " )";
                default:
                    // Any other name, including different capitalisation, stops generation with an
                    // exception that names the method.
                    throw new ApplicationException( "Invalid method name: " + this.MethodName );
            }
        }

    }
}
