/*
 * Adds nothing to the base input parameters node for C# generation.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class InputParametersNode : Process.Node.InputParametersNode
	{
	}
}
