/*
 * Generates a gRPC data-transfer process. It sets the process name on the shared context, writes
 * the process class with DerivedGrpcDataTransferProcessWriter, and then adds whichever of the gRPC
 * and REST service layers the endpoint nodes request. The context is passed to every writer, so
 * the name assignment has to come first. The returned string is empty, and only the writer calls
 * produce output.
 */
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Process.CSharp.Writer;


namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class DerivedGrpcDataTransferProcessDefinitionNode : Process.Node.DerivedGrpcDataTransferProcessDefinitionNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // This is set before any writer call, because the writers read it from the shared
            // context.
            sourceCodeContext.ProcessName = DerivedProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName;

            DerivedGrpcDataTransferProcessWriter.OutputProcessClass( sourceCodeContext, DerivedProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );

            // Expose a service endpoint, if that was specified
            if ( GrpcServiceEndpointNode.IsServiceEndpoint )
            {
                // The gRPC service class, its contract and the service process class are emitted
                // together. Only the service class receives the endpoint node.
                GrpcServiceWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, GrpcServiceEndpointNode );
                GrpcServiceContractWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode );
                ServiceProcessWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );
            }

            // Expose a service endpoint, if that was specified
            if ( RestServiceEndpointNode.IsServiceEndpoint )
            {
                RestServiceControllerWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, RestServiceEndpointNode, ProcessInputsNode, ProcessOutputsNode );
                // This is identical to the call in the gRPC branch, so it runs twice when both
                // endpoints are flagged.
                ServiceProcessWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );
            }

            // An empty string is returned, and the writers' results are not passed back.
            return System.String.Empty;
        }
    }
}
