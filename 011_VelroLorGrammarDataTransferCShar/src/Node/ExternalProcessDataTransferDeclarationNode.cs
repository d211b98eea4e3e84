/*
 * Adds nothing; the external process declaration keeps all base behaviour unchanged.
 */
namespace VelroLor.Grammar.DataTransfer.CSharp.Node
{
	public class ExternalProcessDataTransferDeclarationNode : DataTransfer.Node.ExternalProcessDataTransferDeclarationNode
	{
	}
}
