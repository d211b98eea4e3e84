/*
 * Translates an integer method call into C#. AbsoluteValueOf becomes Math.Abs over the first
 * parameter, and any other name becomes a member of Integer written without arguments.
 */
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class IntegerMethodCallNode : Process.Node.IntegerMethodCallNode
	{
		#region method GenerateSource

		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			if ( MethodName == "AbsoluteValueOf" )
			{
				return "Math.Abs( " + FirstParameterValueNode.GenerateSource( sourceCodeContext ) + " )";
			}

			return "Integer." + MethodName;
		}
		#endregion
	}
}
