/*
 * Drives output for an external data transfer process. It records the process name and the
 * external flag on the shared context, then has the process writer output the class. It adds gRPC
 * service classes and REST controller classes when the matching endpoint is declared. All output
 * goes through the writers, and the method returns an empty string.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Process.CSharp.Writer;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ExternalDataTransferProcessDefinitionNode : Process.Node.ExternalDataTransferProcessDefinitionNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // Both values are set before any writer is called, because every writer receives this
            // same context.
            sourceCodeContext.ProcessName = ProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName;
            sourceCodeContext.IsExternalProcess = true;
            ExternalDataTransferProcessWriter.OutputProcessClass(sourceCodeContext, this);

            // When both endpoints are declared, ServiceProcessWriter.OutputClass runs once in each
            // branch.
            if (GrpcServiceEndpointNode.IsServiceEndpoint)
            {
                GrpcServiceWriter.OutputClass(sourceCodeContext, ProcessDeclarationNode, GrpcServiceEndpointNode);
                GrpcServiceContractWriter.OutputClass(sourceCodeContext, ProcessDeclarationNode);
                ServiceProcessWriter.OutputClass(sourceCodeContext, ProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode);
            }

            if (RestServiceEndpointNode.IsServiceEndpoint)
            {
                RestServiceControllerWriter.OutputClass(sourceCodeContext, ProcessDeclarationNode, RestServiceEndpointNode, ProcessInputsNode, ProcessOutputsNode);
                ServiceProcessWriter.OutputClass(sourceCodeContext, ProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode);
            }

            return string.Empty;
        }
    }
}
