/*
 * Adds no members; the body node behaves exactly as its base.
 */
namespace VelroLor.Grammar.DataTransfer.CSharp.Node
{
	public class DataTransferBodyNode : DataTransfer.Node.DataTransferBodyNode
	{
	}
}
