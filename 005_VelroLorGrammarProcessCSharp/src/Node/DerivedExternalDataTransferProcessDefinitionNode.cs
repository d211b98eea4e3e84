/*
 * Emits the C# for an external data-transfer process. It records the process name on the shared
 * SourceCodeContext, writes the process class, and then optionally adds gRPC and REST service
 * layers. Every writer receives the same context, so the name set first is visible to all later
 * writer calls. When both endpoints are flagged, ServiceProcessWriter.OutputClass runs once in
 * each branch.
 */
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Process.CSharp.Writer;


namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class DerivedExternalDataTransferProcessDefinitionNode : Process.Node.DerivedExternalDataTransferProcessDefinitionNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // Must run before any writer call, because each writer gets this context. Only the
            // specific part of the declaration's qualified name is stored.
            sourceCodeContext.ProcessName = DerivedProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName;

            // The process class is always written, whether or not an endpoint is exposed.
            DerivedExternalDataTransferProcessWriter.OutputProcessClass( sourceCodeContext, DerivedProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );

            // Expose a service endpoint, if that was specified
            if ( GrpcServiceEndpointNode.IsServiceEndpoint )
            {
                // A gRPC endpoint needs three outputs: the service class, its contract and the
                // service-side process class. Only the first of these receives the endpoint node.
                GrpcServiceWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, GrpcServiceEndpointNode );
                GrpcServiceContractWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode );
                ServiceProcessWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );
            }

            // Expose a service endpoint, if that was specified
            if ( RestServiceEndpointNode.IsServiceEndpoint )
            {
                // Unlike the gRPC writers, the REST controller also receives the input and output
                // nodes.
                RestServiceControllerWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, RestServiceEndpointNode, ProcessInputsNode, ProcessOutputsNode );
                ServiceProcessWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );
            }

            // Callers get null rather than source text, and no writer result is returned.
            return null;
        }
    }
}
