/*
 * Generates output for a data transfer definition by handing each declaration it holds to a
 * protocol-specific writer rather than returning text. REST, SOAP, gRPC and external process
 * declarations are checked independently in that order, so every non-null one is written. After a
 * class is written, a service model class file is also written when the context's service model
 * list has an entry whose fully qualified name equals the declaration's.
 */
using VelroLor.Grammar.DataTransfer.Node;
using VelroLor.Grammar.DataTransfer.CSharp.Writer;

namespace VelroLor.Grammar.DataTransfer.CSharp.Node
{
	public class DataTransferDefinitionNode : DataTransfer.Node.DataTransferDefinitionNode
	{
		public override string GenerateSource(SourceCodeContext sourceCodeContext)
		{
			// Each of the four blocks follows the same two steps: the class first, then the
			// optional service model file.
			if (RestServiceDataTransferDeclarationNode != null)
			{
				RestServiceDataTransferWriter.OutputClass(sourceCodeContext, RestServiceDataTransferDeclarationNode);
				string dataTransferQualifiedName = RestServiceDataTransferDeclarationNode.DataTransferQualifiedNameNode.FullyQualifiedName;
				// Skips the service model file when the list is null; the name match uses ordinal,
				// case-sensitive string equality.
				if (sourceCodeContext.ServiceContext.ServiceModels != null && sourceCodeContext.ServiceContext.ServiceModels.Exists(serviceModel => serviceModel.FullyQualifiedName == dataTransferQualifiedName))
				{
					ServiceModelWriter.OutputServiceModelClassFile(sourceCodeContext, RestServiceDataTransferDeclarationNode);
				}
			}
			if (SoapServiceDataTransferDeclarationNode != null)
			{
				SoapServiceDataTransferWriter.OutputClass(sourceCodeContext, SoapServiceDataTransferDeclarationNode);
				string dataTransferQualifiedName = SoapServiceDataTransferDeclarationNode.DataTransferQualifiedNameNode.FullyQualifiedName;
				if (sourceCodeContext.ServiceContext.ServiceModels != null && sourceCodeContext.ServiceContext.ServiceModels.Exists(serviceModel => serviceModel.FullyQualifiedName == dataTransferQualifiedName))
				{
					ServiceModelWriter.OutputServiceModelClassFile(sourceCodeContext, SoapServiceDataTransferDeclarationNode);
				}
			}
			if (GrpcServiceDataTransferDeclarationNode != null)
			{
				GrpcServiceDataTransferWriter.OutputClass(sourceCodeContext, GrpcServiceDataTransferDeclarationNode);
				string dataTransferQualifiedName = GrpcServiceDataTransferDeclarationNode.DataTransferQualifiedNameNode.FullyQualifiedName;
				if (sourceCodeContext.ServiceContext.ServiceModels != null && sourceCodeContext.ServiceContext.ServiceModels.Exists(serviceModel => serviceModel.FullyQualifiedName == dataTransferQualifiedName))
				{
					ServiceModelWriter.OutputServiceModelClassFile(sourceCodeContext, GrpcServiceDataTransferDeclarationNode);
				}
			}
			if (ExternalProcessDataTransferDeclarationNode != null)
			{
				ExternalProcessDataTransferWriter.OutputClass(sourceCodeContext, ExternalProcessDataTransferDeclarationNode);
				string dataTransferQualifiedName = ExternalProcessDataTransferDeclarationNode.DataTransferQualifiedNameNode.FullyQualifiedName;
				if (sourceCodeContext.ServiceContext.ServiceModels != null && sourceCodeContext.ServiceContext.ServiceModels.Exists(serviceModel => serviceModel.FullyQualifiedName == dataTransferQualifiedName))
				{
					ServiceModelWriter.OutputServiceModelClassFile(sourceCodeContext, ExternalProcessDataTransferDeclarationNode);
				}
			}
			// Returns an empty string because all output goes through the writers, so a caller
			// concatenating results gets nothing from this node.
			return string.Empty;
		}
	}
}
