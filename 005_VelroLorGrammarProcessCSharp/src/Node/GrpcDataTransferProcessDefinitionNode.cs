/*
 * Drives output for a gRPC data transfer process. It records the process name on the shared
 * context and has the gRPC process writer output the class. It then adds gRPC service classes and
 * REST controller classes for each endpoint that is declared. It returns an empty string because
 * all output goes through the writers.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Process.CSharp.Writer;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class GrpcDataTransferProcessDefinitionNode : Process.Node.GrpcDataTransferProcessDefinitionNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // Set before any writer runs, because they all receive this context.
            sourceCodeContext.ProcessName = ProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName;
            GrpcDataTransferProcessWriter.OutputProcessClass(sourceCodeContext, this);

            // When both endpoints are declared, ServiceProcessWriter.OutputClass is called in each
            // branch, so it runs twice.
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
