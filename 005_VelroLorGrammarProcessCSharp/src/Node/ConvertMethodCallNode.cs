/*
 * Maps a conversion method name to a C# expression that wraps the parameter's generated source. An
 * unrecognised name throws ApplicationException.
 */
using System;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class ConvertMethodCallNode : Process.Node.ConvertMethodCallNode
	{
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			switch ( MethodName )
			{
				case "ToText":
					return $"{ParameterValueNode.GenerateSource( sourceCodeContext )}.ConvertToString()";

				case "ToCurrency":
					return $"Currency.Convert( {ParameterValueNode.GenerateSource( sourceCodeContext )} )";

				case "ToInteger":
					return $"Convert.ToInt32( {ParameterValueNode.GenerateSource( sourceCodeContext )} )";

				case "ToDate":
					return $"Convert.ToDateTime( {ParameterValueNode.GenerateSource( sourceCodeContext )} )";

				case "ToDecimal":
					return $"Convert.ToDecimal( {ParameterValueNode.GenerateSource( sourceCodeContext )} )";

				// The text is encoded as UTF-8 bytes before Base64 conversion, so the generated
				// code needs System.Text's Encoding in scope.
				case "ToBase64Text":
					return $"Convert.ToBase64String( Encoding.UTF8.GetBytes( {ParameterValueNode.GenerateSource( sourceCodeContext )} ) )";

				default:
					throw new ApplicationException( "Invalid method name: " + MethodName );
			}
		}
	}
}
