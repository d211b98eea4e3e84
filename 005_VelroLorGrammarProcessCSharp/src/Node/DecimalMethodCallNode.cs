/*
 * Maps a decimal method name to a C# expression over the generated parameters. An unknown name
 * yields "Decimal." followed by the name.
 */
using System;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class DecimalMethodCallNode : Process.Node.DecimalMethodCallNode
	{
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			switch ( this.MethodName )
			{
				case "MaximumOf":
					return $"Math.Max( {FirstParameterValueNode.GenerateSource( sourceCodeContext )}, {SecondParameterValueNode.GenerateSource( sourceCodeContext )} )";

				case "MinimumOf":
					return $"Math.Min( {FirstParameterValueNode.GenerateSource( sourceCodeContext )}, {SecondParameterValueNode.GenerateSource( sourceCodeContext )} )";

				// Math.Pow and Math.Log take double arguments, so the operands are cast to double
				// and the result is converted back to decimal: 2 and 10 give 1024.
				case "PowerOf":
					return $"Convert.ToDecimal( Math.Pow( ( double ){FirstParameterValueNode.GenerateSource( sourceCodeContext )}, ( double ){SecondParameterValueNode.GenerateSource( sourceCodeContext )} ) )";

				case "ModulusOf":
					return $"{FirstParameterValueNode.GenerateSource( sourceCodeContext )} % {SecondParameterValueNode.GenerateSource( sourceCodeContext )}";

				// The first value is converted to decimal and the second gives the number of
				// digits. Math.Round on decimals rounds halves to even, so 2.345 to two digits
				// gives 2.34.
				case "Round":
					return $"Math.Round( Convert.ToDecimal( {FirstParameterValueNode.GenerateSource( sourceCodeContext )} ), {SecondParameterValueNode.GenerateSource( sourceCodeContext )} )";

				case "AbsoluteValueOf":
					return $"Math.Abs( {FirstParameterValueNode.GenerateSource( sourceCodeContext )} )";

				case "Ceiling":
					return $"Math.Ceiling( {FirstParameterValueNode.GenerateSource( sourceCodeContext )} )";

				case "Floor":
					return $"Math.Floor( {FirstParameterValueNode.GenerateSource( sourceCodeContext )} )";

				case "NaturalLog":
					return $"Convert.ToDecimal( Math.Log( ( double ){FirstParameterValueNode.GenerateSource( sourceCodeContext )} ) )";

				case "Truncate":
					return $"Math.Truncate( {FirstParameterValueNode.GenerateSource( sourceCodeContext )} )";

				default:
					return "Decimal." + MethodName;
			}
		}
	}
}
